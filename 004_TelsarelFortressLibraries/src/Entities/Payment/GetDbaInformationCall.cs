/*
 * Builds the query string for a DBA information request: the UtgCall prefix from BeginRequest, the
 * Invoice and TranId parameters, then EndRequest's suffix.
 */
using Newtonsoft.Json;
using System.Linq;
using System.Net;
using System.Text;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class GetDbaInformationCall : UtgCall
    {
        #region Methods ...

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(BeginRequest());
            // Invoice text is URL-encoded here and again inside ToUtgString.
            stringBuilder.Append(WebUtility.UrlEncode(Invoice.ToString()).ToUtgString("&Invoice="));
            stringBuilder.Append(TranId.ToString().ToUtgString("&TranId="));
            stringBuilder.Append(EndRequest());

            return stringBuilder.ToString();
        }

        #endregion
    }
}
