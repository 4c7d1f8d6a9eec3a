/*
 * Holds the fields common to gateway replies, meant to be filled from a UtgXmlResponse. Its own
 * Parse has an empty body, so a reply filled only through it keeps every field at its default:
 * null strings and 0 integers. BalanceInquiryReply declares a non-virtual Parse with the same
 * signature, which hides this one, so the method that runs depends on the static type of the
 * reference.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class UtgReply
    {
        /// <summary>
        /// Held as a string rather than a bool. BalanceInquiryReply compares the raw value with "N"
        /// and may set this to "Y".
        /// </summary>
        [DataMember]
        public string ErrorIndicator { get; set; }

        [DataMember]
        public string PrimaryErrorCode { get; set; }

        [DataMember]
        public string SecondaryErrorCode { get; set; }

        [DataMember]
        public string ApiFormat { get; set; }

        [DataMember]
        public string ApiOptions { get; set; }

        [DataMember]
        public string ApiSignature { get; set; }

        [DataMember]
        public string Authorization { get; set; }

        [DataMember]
        public string AuthSource { get; set; }

        [DataMember]
        public string AvsResult { get; set; }

        [DataMember]
        public string AvsStreetVerified { get; set; }

        [DataMember]
        public string AvsZipVerified { get; set; }

        [DataMember]
        public string CardNumber { get; set; }

        [DataMember]
        public string CardPresent { get; set; }

        [DataMember]
        public string Cvv2Code { get; set; }

        [DataMember]
        public string Cvv2Result { get; set; }

        [DataMember]
        public string Cvv2Valid { get; set; }

        [DataMember]
        public string Date { get; set; }

        [DataMember]
        public string ExpirationDate { get; set; }

        [DataMember]
        public string FunctionRequestCode { get; set; }

        /// <summary>
        /// Filled with int.Parse when the element is present, so 0 here means the element was
        /// absent. MerchantId and TranId work the same way.
        /// </summary>
        [DataMember]
        public int Invoice { get; set; }

        [DataMember]
        public string LongError { get; set; }

        [DataMember]
        public int MerchantId { get; set; }

        [DataMember]
        public string ReceiptTextColumns { get; set; }

        /// <summary>
        /// BalanceInquiryReply.Parse does not set this or MerchantReceiptText. It stores receipt
        /// text in its own ReceiptText property.
        /// </summary>
        [DataMember]
        public string CustomerReceiptText { get; set; }

        [DataMember]
        public string MerchantReceiptText { get; set; }

        [DataMember]
        public string RequestorReference { get; set; }

        [DataMember]
        public string SaleFlag { get; set; }

        [DataMember]
        public string ShortError { get; set; }

        [DataMember]
        public string Time { get; set; }

        [DataMember]
        public string TrackInformation { get; set; }

        [DataMember]
        public int TranId { get; set; }

        [DataMember]
        public string UniqueId { get; set; }

        [DataMember]
        public string ValidAvs { get; set; }

        /// <summary>
        /// Empty: calling it through a UtgReply reference copies nothing from the XML.
        /// </summary>
        public void Parse(UtgXmlResponse xml)
        {
        }
    }
}
