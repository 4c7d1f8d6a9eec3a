namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;

	/// <summary>
	/// This class represents a SaleDiscount.
	/// </summary>
	[DataContract]
    public class SaleDiscount
    {
        /// <summary>
        /// Gets or sets the Sale Discount ID
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the Merchant ID
        /// </summary>
        [DataMember]
        public int MerchantId { get; set; }

        /// <summary>
        /// Gets or sets the Sale Number
        /// </summary>
        [DataMember]
        public int SaleNumber { get; set; }

        /// <summary>
        /// Gets or sets the Discount ID
        /// </summary>
        [DataMember]
        public int DiscountId { get; set; }

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Amount
        /// </summary>
        [DataMember]
        public decimal Amount { get; set; }

        /// <summary>
        /// Gets or sets if IsDollarAmount
        /// </summary>
        [DataMember]
        public bool IsDollar { get; set; }

        /// <summary>
        /// Gets or sets the discount notes
        /// </summary>
        [DataMember]
        public string Notes { get; set; }
    }
}
