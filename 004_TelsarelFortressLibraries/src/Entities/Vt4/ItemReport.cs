/*
 * Flat report row that joins one sold item with its sale, merchant, shelf category, currency,
 * profile and tax values, serialized as a data contract. It holds values only and derives none of
 * them.
 */
using System;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;

	/// <summary>
	/// This class represents an item report
	/// </summary>
	[DataContract]
    public class ItemReport
    {
        [DataMember]
        public int MerchantId { get; set; }
        [DataMember]
        public string Merchant { get; set; }
        [DataMember]
        public string TransactionType { get; set; }
        [DataMember]
        public int SaleNumber { get; set; }
        /// <summary>
        /// A plain int with no null state, so it reads 0 when it is not set.
        /// </summary>
        [DataMember]
        public int RefundedSaleNumber { get; set; }
        /// <summary>
        /// DateTimeOffset keeps the UTC offset together with the time, unlike the DateTime fields
        /// used on the other entities here.
        /// </summary>
        [DataMember]
        public DateTimeOffset SaleDateTime { get; set; }
        [DataMember]
        public string ItemDescription { get; set; }
        [DataMember]
        public decimal UnitPrice { get; set; }
        [DataMember]
        public int Quantity { get; set; }
        /// <summary>
        /// Stored exactly as given; nothing here computes it from UnitPrice and Quantity.
        /// </summary>
        [DataMember]
        public decimal Total { get; set; }
        [DataMember]
        public decimal ExclusiveTaxRate { get; set; }
        [DataMember]
        public string ShelfCategoryName { get; set; }
        [DataMember]
        public string CurrencyAbbreviation { get; set; }
        [DataMember]
        public string ProfileName { get; set; }
        [DataMember]
        public string ProfileDescription { get; set; }
        [DataMember]
        public int SaleItemId { get; set; }
        [DataMember]
        public string RateName { get; set; }
        [DataMember]
        public decimal TaxRate { get; set; }
        /// <summary>
        /// Only a flag; this class does not apply it to TaxRate or TaxAmount.
        /// </summary>
        [DataMember]
        public bool IsInclusive { get; set; }
        [DataMember]
        public decimal TaxAmount { get; set; }
    }
}
