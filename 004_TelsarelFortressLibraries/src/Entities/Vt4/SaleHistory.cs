using System;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;

	/// <summary>
	/// This class represents a SaleHistory entity.
	/// </summary>
	[DataContract]
    public class SaleHistory
    {
        /// <summary>
        /// Gets or sets the merchant ID
        /// </summary>
        [DataMember]
        public int MerchantId { get; set; }

        /// <summary>
        /// Gets or sets the sale number
        /// </summary>
        [DataMember]
        public int SaleNumber { get; set; }

        /// <summary>
        /// Gets or sets the sale date and time
        /// </summary>
        [DataMember]
        public DateTime? SaleDateTime { get; set; }

        /// <summary>
        /// Gets or sets the sale application ID
        /// </summary>
        [DataMember]
        public int SaleApplicationId { get; set; }

		/// <summary>
		/// Gets or sets the status ID.
		/// </summary>
		[DataMember]
		public int StatusId { get; set; }

		/// <summary>
		/// Gets or sets the sale application name
		/// </summary>
		[DataMember]
        public string SaleApplication { get; set; }

        /// <summary>
        /// Gets or sets the sale subtotal
        /// </summary>
        [DataMember]
        public decimal SubTotal { get; set; }

        /// <summary>
        /// Gets or sets the sale tax
        /// </summary>
        [DataMember]
        public decimal Tax { get; set; }

        /// <summary>
        /// Gets or sets the sale tip
        /// </summary>
        [DataMember]
        public decimal Tip { get; set; }

        /// <summary>
        /// Gets or sets the sale discount total
        /// </summary>
        [DataMember]
        public decimal DiscountTotal { get; set; }

        /// <summary>
        /// Gets or sets the isRefund flag
        /// </summary>
        [DataMember]
        public bool? IsRefund { get; set; }

        /// <summary>
        /// Gets or sets the refunded sale number
        /// </summary>
        [DataMember]
        public int RefundedSaleNumber { get; set; }

        /// <summary>
        /// Gets or sets the tender type ID
        /// </summary>
        [DataMember]
        public int TenderType { get; set; }

		/// <summary>
		/// Gets or sets Notes
		/// </summary>
		[DataMember]
		public string Notes { get; set; }

		/// <summary>
		/// Gets or sets the sale type ID
		/// </summary>
		[DataMember]
		public int SaleTypeId { get; set; }

		/// <summary>
		/// Gets or sets the sale discount
		/// </summary>
		[DataMember]
		public SaleDiscount SaleDiscount { get; set; }
    }
}
