/*
 * Builds the request string for billing an invoice. The shared header comes first, then the
 * Invoice, TranId, PrimaryAmount and ProductDescriptor1 pairs, and last the EndRequest trailer.
 */
using System.Net;
using System.Text;
using System.Runtime.Serialization;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class BillingInvoiceCall : UtgCall
    {
        [DataMember]
        public decimal PrimaryAmount { get; set; }

        [DataMember]
        public string ProductDescriptor1 { get; set; }

        public override string ToString()
        {
            var utgString = new StringBuilder();

            utgString.Append(BeginRequest());
            // Invoice is an int, so UrlEncode leaves its digits unchanged. An unset Invoice still
            // goes out as "0".
            utgString.Append(Extensions.ToUtgString(WebUtility.UrlEncode(Invoice.ToString()), "&Invoice="));
            utgString.Append(Extensions.ToUtgString(TranId.ToString(), "&TranId="));
            // PrimaryAmount is a decimal, so this uses a non-string ToUtgString overload.
            utgString.Append(Extensions.ToUtgString(PrimaryAmount, "&PrimaryAmount="));
            utgString.Append(Extensions.ToUtgString(ProductDescriptor1, "&ProductDescriptor1="));

            utgString.Append(EndRequest());

            return utgString.ToString();
        }
    }
}
