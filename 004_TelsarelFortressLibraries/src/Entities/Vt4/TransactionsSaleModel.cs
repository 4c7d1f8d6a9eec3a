/*
 * A serializable sale record holding merchant, clerk, amounts and currency details, with its line
 * items nested as a list of item models. Only members marked DataMember cross the wire, and
 * renaming one changes its serialized name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TransactionsSaleModel
    {
        [DataMember]
        public int MerchantId { get; set; }
        [DataMember]
        public string Merchant { get; set; }
        [DataMember]
        public DateTime SaleDateTime { get; set; }
        [DataMember]
        public int SaleNumber { get; set; }
        /// <summary>
        /// A bare int; nothing here checks it against any status code set.
        /// </summary>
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
        /// Stored as supplied; nothing in this class derives it from SubTotal, Tax, Tip or
        /// DiscountTotal.
        /// </summary>
        [DataMember]
        public decimal calSaleTotal { get; set; }
        [DataMember]
        public int calItemCount { get; set; }
        [DataMember]
        public string CurrencyAbbreviation { get; set; }

        [DataMember]
        public string CurrencySymbol { get; set; }


        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        [DataMember]
        public List<TransactionsItemModel> TransactionItems { get; set; }
    }
}
