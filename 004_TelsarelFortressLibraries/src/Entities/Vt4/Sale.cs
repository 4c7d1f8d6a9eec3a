using System;
using System.Collections.Generic;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;
	using Telsarel.Libraries.Logging;

	/// <summary>
	/// This class represents a Sale entity.
	/// </summary>
	[DataContract]
    public class Sale
    {
        /// <summary>
        /// Gets or sets the Access Token
        /// </summary>
        [DataMember]
        [FieldMask("4*4", '0')]
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the Merchant ID
        /// </summary>
        [DataMember]
        public int MerchantId { get; set; }

        /// <summary>
        /// Gets or sets the sale number
        /// </summary>
        [DataMember]
        public int SaleNumber { get; set; }

		/// <summary>
		/// Gets or sets the status ID.
		/// </summary>
		[DataMember]
		public int StatusId { get; set; }

		/// <summary>
		/// Gets or sets the Sale Date and Time
		/// </summary>
		[DataMember]
        public DateTime SaleDateTime { get; set; }

        /// <summary>
        /// Gets or sets the sale user ID
        /// </summary>
        [DataMember]
        public int SaleUserId { get; set; }

        /// <summary>
        /// Gets or sets the sale user first name
        /// </summary>
        [DataMember]
        public string SaleUserFirstName { get; set; }

		/// <summary>
		/// Gets or sets the sale user last name
		/// </summary>
		[DataMember]
		public string SaleUserLastName { get; set; }

        /// <summary>
        /// Gets or sets the sale application ID
        /// </summary>
        [DataMember]
        public int SaleApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the sale application name
        /// </summary>
        [DataMember]
        public string SaleApplication { get; set; }

        /// <summary>
        /// Gets or sets the subtotal
        /// </summary>
        [DataMember]
        public decimal SubTotal { get; set; }

        /// <summary>
        /// Gets or sets the tax
        /// </summary>
        [DataMember]
        public decimal Tax { get; set; }

        /// <summary>
        /// Gets or sets the tip
        /// </summary>
        [DataMember]
        public decimal Tip { get; set; }

        /// <summary>
        /// Gets or sets the discount total
        /// </summary>
        [DataMember]
        public decimal DiscountTotal { get; set; }

        /// <summary>
        /// Gets or sets whether this is a refund
        /// </summary>
        [DataMember]
        public bool IsRefund { get; set; }

        /// <summary>
        /// Gets or sets the refunded sale number
        /// </summary>
        [DataMember]
        public int RefundedSaleNumber { get; set; }

        /// <summary>
        /// Gets or sets the last update date and time
        /// </summary>
        [DataMember]
        public DateTime LastUpdateDateTime { get; set; }

        /// <summary>
        /// Gets or sets the last update user ID
        /// </summary>
        [DataMember]
        public int LastUpdateUserId { get; set; }

        /// <summary>
        /// Gets or sets the sale item list
        /// </summary>
        [DataMember]
        public List<SaleItem> SaleItems { get; set; }

		/// <summary>
		/// Gets or sets the sale tender list
		/// </summary>
		[DataMember]
		public List<Tender> Tenders { get; set; }

		/// <summary>
		/// Gets or sets the sale discount
		/// </summary>
		[DataMember]
		public SaleDiscount SaleDiscount { get; set; }

		/// <summary>
		/// Gets or sets refund notes
		/// </summary>
		[DataMember]
		public string Notes { get; set; }

		/// <summary>
		/// Gets or sets the sale type ID
		/// </summary>
		[DataMember]
		public int SaleTypeId { get; set; }
    }
}
