/*
 * One report row per tender type and card type for a merchant, carrying a transaction count, sale,
 * refund and total amounts, and a count of unknown tenders. The row computes nothing itself.
 */
namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;

	/// <summary>
	/// This class represents a payments by tender type report.
	/// </summary>
	[DataContract]
    public class PaymentsByTenderType
    {
        [DataMember]
        public int MerchantId { get; set; }
        [DataMember]
        public string Merchant { get; set; }
        [DataMember]
        public string CurrencyAbbreviation { get; set; }
        [DataMember]
        public string CurrencySymbol { get; set; }
        [DataMember]
        public int TenderTypeId { get; set; }
        [DataMember]
        public string CardType { get; set; }
        [DataMember]
        public int TransactionCount { get; set; }
        /// <summary>
        /// [DataMember] sets no Name here, so the serialized member names keep the lowercase cal
        /// prefix exactly as written.
        /// </summary>
        [DataMember]
        public decimal calSalesAmount { get; set; }
        [DataMember]
        public decimal calRefundAmount { get; set; }
        /// <summary>
        /// Stored as given; no relation to calSalesAmount or calRefundAmount is enforced here.
        /// </summary>
        [DataMember]
        public decimal calTotalAmount { get; set; }
        [DataMember]
        public int UnknownTenderCount { get; set; }
    }
}
