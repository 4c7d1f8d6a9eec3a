/*
 * Builds the request string for a balance inquiry by placing the two P2Pe fields between the
 * shared header from BeginRequest and the trailer from EndRequest. The block is always appended
 * through ToUtgNonEncodedString.
 */
using System.Text;
using System.Runtime.Serialization;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class BalanceInquiryCall : UtgCall
    {
        [DataMember]
        public string P2PeDeviceType { get; set; }

        [DataMember]
        public string P2PeBlock { get; set; }
        public override string ToString()
        {
            var utgString = new StringBuilder();

            utgString.Append(BeginRequest());
            utgString.Append(Extensions.ToUtgString(P2PeDeviceType, "&P2PeDeviceType="));
            // Only device type "02" has its block run through Extensions.UnEncode first. Any other
            // value, including null, sends the block as given.
            if (P2PeDeviceType != null && P2PeDeviceType == "02")
            {
                utgString.Append(Extensions.ToUtgNonEncodedString(Extensions.UnEncode(P2PeBlock), "&P2PeBlock="));
            }
            else
            { 
                utgString.Append(Extensions.ToUtgNonEncodedString(P2PeBlock, "&P2PeBlock="));
            }

            utgString.Append(EndRequest());

            return utgString.ToString();
        }
    }
}
