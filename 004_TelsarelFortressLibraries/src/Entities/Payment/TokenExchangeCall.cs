/*
 * Builds a token-exchange request that sends a client GUID and an auth token between the usual
 * BeginRequest header and EndRequest. Both values are URL-encoded with WebUtility.UrlEncode before
 * they go through ToUtgString.
 */
using System.Runtime.Serialization;
using System.Text;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class TokenExchangeCall : UtgCall
    {
        [DataMember]
        [FieldMask("4*4")]
        public string ClientGuid { get; set; }

        [DataMember]
        [FieldMask("4*4")]
        public string AuthToken { get; set; }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();

            s.Append(this.BeginRequest());

            s.Append(Vendor.ToUtgString("&TranId="));
            // ClientGuid and AuthToken share the same FieldMask("4*4") attribute as other token
            // fields in these classes.
            s.Append(System.Net.WebUtility.UrlEncode(ClientGuid).ToUtgString("&ClientGUID="));
            s.Append(System.Net.WebUtility.UrlEncode(AuthToken).ToUtgString("&AuthToken="));
            s.Append(this.EndRequest());

            return s.ToString();
        }
    }
}
