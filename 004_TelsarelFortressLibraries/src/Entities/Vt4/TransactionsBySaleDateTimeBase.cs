/*
 * Defines the sale-level fields shared by both transaction report shapes: identity, clerk, money
 * totals and currency labels. Because this base is itself a DataContract, the derived classes
 * serialize these members along with their own.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TransactionsBySaleDateTimeBase
    {
        [DataMember]
        public int MerchantId { get; set; }
        [DataMember]
        public string Merchant { get; set; }
        [DataMember]
        public DateTime SaleDateTime { get; set; }
        [DataMember]
        public int SaleNumber { get; set; }
        [DataMember]
        public int StatusId { get; set; }
        [DataMember]
        public bool IsRefund { get; set; }
        [DataMember]
        public int ClerkId { get; set; }
        [DataMember]
        public string Clerk { get; set; }
        [DataMember]
        public decimal SubTotal { get; set; }
        [DataMember]
        public decimal Tax { get; set; }
        [DataMember]
        public decimal Tip { get; set; }
        [DataMember]
        public decimal DiscountTotal { get; set; }
        /// <summary>
        /// calSaleTotal and calItemCount are stored as supplied, and nothing here sums them from
        /// SubTotal, Tax, Tip, DiscountTotal or the items.
        /// </summary>
        [DataMember]
        public decimal calSaleTotal { get; set; }
        [DataMember]
        public int calItemCount { get; set; }
        [DataMember]
        public string CurrencyAbbreviation { get; set; }
        [DataMember]
        public string CurrencySymbol { get; set; }
    }
}
