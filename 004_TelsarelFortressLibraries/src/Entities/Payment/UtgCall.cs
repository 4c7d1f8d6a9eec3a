/*
 * Base type for gateway requests that holds the fields every call shares. It builds a query-style
 * string in three steps: BeginRequest writes "stx=" followed by "&Name=value" pairs, a subclass's
 * ToString appends its own pairs, and EndRequest closes with Verbose and etx. Subclasses must call
 * these in that order so the etx pair stays last. The base ToString and ToRequestString return
 * empty strings and build nothing themselves.
 */
using System.Text;
using System.Net;
using System.Runtime.Serialization;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class UtgCall
    {
        [DataMember]
        public string Stx { get; set; }

        [DataMember]
        [FieldMask("4*4", '0')]
        public string AccessToken { get; set; }

        [DataMember]
        public string ApiFormat { get; set; }

        [DataMember]
        public string ApiOptions { get; set; }

        [DataMember]
        [FieldMask("*", '*')]
        public string ApiPassword { get; set; }

        [DataMember]
        public string ApiSerialNumber { get; set; }

        [DataMember]
        public string ApiSignature { get; set; }

        [DataMember]
        public string CardNumber { get; set; }

        [DataMember]
        public string ContentType { get; set; }

        [DataMember]
        public string CustomerReference { get; set; }

        [DataMember]
        public string Date { get; set; }

        [DataMember]
        public string ExpirationDate { get; set; }

        /// <summary>
        /// Virtual so a subclass can supply its own code. BeginRequest reads it through the
        /// property, so an override reaches the request string.
        /// </summary>
        [DataMember]
        public virtual string FunctionRequestCode { get; set; }

        [DataMember]
        public int Invoice { get; set; }

        [DataMember]
        public int MerchantId { get; set; }

        [DataMember]
        public string ReceiptTextColumns { get; set; }

        [DataMember]
        public string RequestorReference { get; set; }

        [DataMember]
        public string SaleFlag { get; set; }

        [DataMember]
        public string TerminalId { get; set; }

        [DataMember]
        public string Time { get; set; }

        [DataMember]
        public string TrackInformation { get; set; }

        [DataMember]
        public int TranId { get; set; }

        [DataMember]
        public string UniqueId { get; set; }

        [DataMember]
        public string Vendor { get; set; }

        [DataMember]
        public string Verbose { get; set; }

        [DataMember]
        public string Etx { get; set; }

        /// <summary>
        /// Appends pairs in a fixed order and always starts with stx, so the result begins "stx="
        /// and every later pair begins with "&amp;". The credential block is chosen by AccessToken.
        /// The method is virtual so a request type can replace the whole header.
        /// </summary>
        public virtual string BeginRequest()
        {
            var utgString = new StringBuilder();

            utgString.Append(Stx.ToUtgString("stx="));
            // A non-blank AccessToken is URL-encoded and sent in place of the credentials. In that
            // case MerchantId, APISerialNumber and APIPassword are not written at all. A null,
            // empty or whitespace token falls back to those three fields.
            if (!string.IsNullOrWhiteSpace(AccessToken))
            {
                utgString.Append(WebUtility.UrlEncode(AccessToken).ToUtgString("&AccessToken="));
            }
            else
            {
                utgString.Append(MerchantId.ToUtgString("&MerchantId="));
                utgString.Append(ApiSerialNumber.ToUtgString("&APISerialNumber="));
                utgString.Append(ApiPassword.ToUtgString("&APIPassword="));
            }

            utgString.Append(ApiFormat.ToUtgString("&APIFormat="));
            utgString.Append(ApiOptions.ToUtgString("&APIOptions="));
            // APISignature is the only header field written with the non-encoded variant.
            utgString.Append(ApiSignature.ToUtgNonEncodedString("&APISignature="));
            utgString.Append(ContentType.ToUtgString("&ContentType="));
            utgString.Append(FunctionRequestCode.ToUtgString("&FunctionRequestCode="));

            utgString.Append(Date.ToUtgString("&Date="));
            utgString.Append(Time.ToUtgString("&Time="));

            utgString.Append(CardNumber.ToUtgString("&CardNumber="));
            utgString.Append(CustomerReference.ToUtgString("&CustomerReference="));
            utgString.Append(ExpirationDate.ToUtgString("&ExpirationDate="));

            utgString.Append(ReceiptTextColumns.ToUtgString("&ReceiptTextColumns="));

            utgString.Append(RequestorReference.ToUtgString("&RequestorReference="));

            utgString.Append(SaleFlag.ToUtgString("&SaleFlag="));

            utgString.Append(TerminalId.ToUtgString("&TerminalId="));

            utgString.Append(TrackInformation.ToUtgString("&TrackInformation="));

            utgString.Append(UniqueId.ToUtgString("&UniqueId="));
            utgString.Append(Vendor.ToUtgString("&Vendor="));

            return utgString.ToString();
        }

        /// <summary>
        /// Appends Verbose and then the etx pair. It must come after all other pairs for the string
        /// to end with etx.
        /// </summary>
        public string EndRequest()
        {
            var utgString = new StringBuilder();

            utgString.Append(Verbose.ToUtgString("&Verbose="));
            utgString.Append(Etx.ToUtgString("&etx="));

            return utgString.ToString();
        }

        /// <summary>
        /// Returns an empty string. The shown request types override it to build their own strings
        /// from BeginRequest and EndRequest.
        /// </summary>
        public override string ToString()
        {
            return "";
        }

        /// <summary>
        /// Returns an empty string, and neither shown subclass overrides it.
        /// </summary>
        public virtual string ToRequestString()
        {
            return "";
        }
    }
}
