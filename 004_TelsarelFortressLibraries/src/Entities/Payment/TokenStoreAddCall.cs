/*
 * Builds a request that stores card details as a token of type MetaTokenType. After BeginRequest
 * it appends the customer, CVV2 and address fields, then the P2PE device type and block, then
 * MetaTokenType, and closes with EndRequest. The P2PE block follows the same device-type rule as
 * the sale call.
 */
using System.Runtime.Serialization;
using System.Text;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class TokenStoreAddCall : UtgCall
    {
        [DataMember]
        public string CustomerName { get; set; }

        [DataMember]
        public string Cvv2Code { get; set; }

        [DataMember]
        public string Cvv2Indicator { get; set; }

        [DataMember]
        public string StreetAddress { get; set; }

        [DataMember]
        public string ZipCode { get; set; }

        [DataMember]
        public string P2PeDeviceType { get; set; }

        [DataMember]
        public string P2PeBlock { get; set; }

        [DataMember]
        public string MetaTokenType { get; set; }

        /// <summary>
        /// Field order is fixed: customer and address fields, then P2PE fields, then MetaTokenType.
        /// The P2PE device type is written before the block that depends on it.
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();

            s.Append(this.BeginRequest());

            s.Append(CustomerName.ToUtgString("&CustomerName="));
            s.Append(Cvv2Code.ToUtgString("&CVV2Code="));
            s.Append(Cvv2Indicator.ToUtgString("&CVV2Indicator="));
            s.Append(StreetAddress.ToUtgString("&StreetAddress="));
            s.Append(ZipCode.ToUtgString("&ZipCode="));

            s.Append(P2PeDeviceType.ToUtgString("&P2PeDeviceType="));

            // Only the device type "02" sends P2PeBlock through UnEncode. Any other value,
            // including null, sends the stored block through ToUtgNonEncodedString unchanged.
            if (P2PeDeviceType != null && P2PeDeviceType == "02")
            {
                s.Append(P2PeBlock.UnEncode().ToUtgNonEncodedString("&P2PeBlock="));
            }
            else
            {
                s.Append(P2PeBlock.ToUtgNonEncodedString("&P2PeBlock="));
            }

            // MetaTokenType is echoed back in TokenStoreAddReply, together with the MetaToken that
            // is created.
            s.Append(MetaTokenType.ToUtgString("&MetaTokenType="));

            s.Append(this.EndRequest());

            return s.ToString();
        }
    }
}
