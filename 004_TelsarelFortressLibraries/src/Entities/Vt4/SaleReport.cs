/*
 * Holds one flattened row of a sales report. It pairs each merchant, clerk and application id with
 * its display name, and carries the sale's status, money totals and notes. Every figure is stored
 * as supplied, so Total is not checked against SubTotal, Tax, Tip or DiscountTotal.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class SaleReport
    {
        #region Properties

        [DataMember]
        public int MerchantId { get; set; }

        [DataMember]
        public string Merchant { get; set; }

        [DataMember]
        public string TransactionType { get; set; }

        [DataMember]
        public int SaleNumber { get; set; }

        [DataMember]
        public int StatusId { get; set; }

        /// <summary>
        /// This is a non-nullable int, so a sale that refunds nothing carries 0 here.
        /// </summary>
        [DataMember]
        public int RefundedSaleNumber { get; set; }

        [DataMember]
        public int ClerkId { get; set; }

        [DataMember]
        public string Clerk { get; set; }

        /// <summary>
        /// DateTimeOffset keeps the UTC offset with the sale time, unlike the DateTime used by some
        /// of the other report rows in this namespace.
        /// </summary>
        [DataMember]
        public DateTimeOffset SaleDateTime { get; set; }

        [DataMember]
        public decimal SubTotal { get; set; }

        [DataMember]
        public decimal Tax { get; set; }

        [DataMember]
        public decimal Tip { get; set; }

        [DataMember]
        public decimal Total { get; set; }

        [DataMember]
        public decimal DiscountTotal { get; set; }

        [DataMember]
        public int SaleApplicationId { get; set; }

        [DataMember]
        public string Application { get; set; }

        [DataMember]
        public string Notes { get; set; }

        [DataMember]
        public decimal CashoutValue { get; set; }

        [DataMember]
        public string DiscountNotes { get; set; }

        #endregion

    }
}
