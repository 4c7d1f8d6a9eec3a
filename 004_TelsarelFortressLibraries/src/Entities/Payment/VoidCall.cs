/*
 * Builds a void request that carries only Notes on top of the shared header, and overrides
 * BeginRequest to build that header itself. ToString calls this.BeginRequest, so virtual dispatch
 * picks this override. It then adds Notes and closes with EndRequest. The header uses either an
 * access token or the merchant ID, API serial number and API password, never both.
 */
using System.Runtime.Serialization;
using System.Text;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class VoidCall : UtgCall
    {
        [DataMember]
        public string Notes { get; set; }

        /// <summary>
        /// The body holds a single pair, Notes. Everything else about the transaction comes from
        /// the BeginRequest header below.
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();

            s.Append(this.BeginRequest());

            s.Append(Notes.ToUtgString("&Notes="));

            s.Append(this.EndRequest());

            return s.ToString();
        }

        /// <summary>
        /// Opens with "stx=" without a leading '&amp;', because it is the first pair. Every later
        /// pair starts with '&amp;'. The order and keys here make up the whole header of a void
        /// request.
        /// </summary>
        public override string BeginRequest()
        {
            StringBuilder s = new StringBuilder();

            s.Append(Stx.ToUtgString("stx="));
            // A non-blank AccessToken replaces all three credential fields, and it is URL-encoded
            // first. A null, empty or whitespace token falls back to MerchantId, APISerialNumber
            // and APIPassword.
            if (!string.IsNullOrWhiteSpace(this.AccessToken))
            {
                s.Append(System.Net.WebUtility.UrlEncode(AccessToken).ToUtgString("&AccessToken="));
            }
            else
            {
                s.Append(MerchantId.ToUtgString("&MerchantId="));
                s.Append(ApiSerialNumber.ToUtgString("&APISerialNumber="));
                s.Append(ApiPassword.ToUtgString("&APIPassword="));
            }
            s.Append(ApiFormat.ToUtgString("&APIFormat="));
            s.Append(ApiOptions.ToUtgString("&APIOptions="));
            s.Append(ApiSignature.ToUtgNonEncodedString("&APISignature="));
            s.Append(ContentType.ToUtgString("&ContentType="));
            s.Append(FunctionRequestCode.ToUtgString("&FunctionRequestCode="));
            s.Append(Date.ToUtgString("&Date="));
            s.Append(Time.ToUtgString("&Time="));
            s.Append(CardNumber.ToUtgString("&CardNumber="));
            s.Append(CustomerReference.ToUtgString("&CustomerReference="));
            s.Append(ExpirationDate.ToUtgString("&ExpirationDate="));
            // Invoice is turned into text and then URL-encoded before ToUtgString. Unlike most
            // fields here it is not passed in directly.
            s.Append(System.Net.WebUtility.UrlEncode((Invoice).ToString()).ToUtgString("&Invoice="));
            s.Append(ReceiptTextColumns.ToUtgString("&ReceiptTextColumns="));
            s.Append(RequestorReference.ToUtgString("&RequestorReference="));
            s.Append(TerminalId.ToUtgString("&TerminalId="));
            s.Append(TrackInformation.ToUtgString("&TrackInformation="));
            s.Append(UniqueId.ToUtgString("&UniqueId="));
            s.Append(Vendor.ToUtgString("&Vendor="));

            return s.ToString();
        }
    }
}
