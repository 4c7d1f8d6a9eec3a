/*
 * Builds the request that sends a block of signature or photo data tied to an earlier token. After
 * the BeginRequest header it appends the token, device type, block numbering, block and photo
 * type, and Invoice through ToUtgString, then appends PhotoData, and ends with EndRequest.
 */
using System.Runtime.Serialization;
using System.Text;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class SendSignatureCaptureCall : UtgCall
    {
        [DataMember]
        [FieldMask("4*4")]
        public string OriginalToken { get; set; }

        [DataMember]
        public string DeviceType { get; set; }

        [DataMember]
        public string BlockNumber { get; set; }

        [DataMember]
        public string TotalBlocks { get; set; }

        [DataMember]
        public string Block { get; set; }

        [DataMember]
        public string PhotoType { get; set; }

        [DataMember]
        public string PhotoData { get; set; }

        /// <summary>
        /// Writes BlockNumber and TotalBlocks unchanged, so the caller must set them for each block
        /// it sends.
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();

            s.Append(this.BeginRequest());

            s.Append(OriginalToken.ToUtgString("&OriginalToken="));
            s.Append(DeviceType.ToUtgString("&DeviceType="));
            s.Append(BlockNumber.ToUtgString("&BlockNumber="));
            s.Append(TotalBlocks.ToUtgString("&TotalBlocks="));
            s.Append(Block.ToUtgString("&Block="));
            s.Append(PhotoType.ToUtgString("&PhotoType="));
            s.Append(Invoice.ToUtgString("&Invoice="));

            // PhotoData is URL-encoded here with WebUtility.UrlEncode and is then passed to
            // ToUtgNonEncodedString rather than ToUtgString, like the other fields are. It is
            // appended last, just before EndRequest.
            s.Append(System.Net.WebUtility.UrlEncode(PhotoData).ToUtgNonEncodedString("&PhotoData="));

            s.Append(this.EndRequest());

            return s.ToString();
        }
    }
}
