/*
 * Holds one report row for a single tender, keyed by card type. It carries the sale and invoice
 * numbers, clerk, refund flag, amount and the card's last four digits, all stored as supplied.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class SalesByCardType
    {
        #region Properties

        [DataMember]
        public int TenderId { get; set; } //vt_Vt4.SalesByCardType.TenderId

        [DataMember]
        public int MerchantId { get; set; } //vt_Vt4.SalesByCardType.MerchantId

        [DataMember]
        public string CardType { get; set; } //vt_Vt4.SalesByCardType.CardType

        [DataMember]
        public int SaleNumber { get; set; } //vt_Vt4.SalesByCardType.SaleNumber

        [DataMember]
        public int SaleTypeId { get; set; } //vt_Vt4.SalesByCardType.SaleTypeId

        [DataMember]
        public bool IsRefund { get; set; } //vt_Vt4.SalesByCardType.IsRefund

        [DataMember]
        public int ClerkId { get; set; } //vt_Vt4.SalesByCardType.ClerkId

        /// <summary>
        /// This is a plain DateTime, so no UTC offset travels with the value. That differs from
        /// SaleReport and TenderReport, which use DateTimeOffset.
        /// </summary>
        [DataMember]
        public DateTime SaleDateTime { get; set; } //vt_Vt4.SalesByCardType.SaleDateTime

        [DataMember]
        public string Clerk { get; set; } //vt_Vt4.SalesByCardType.Clerk

        [DataMember]
        public decimal Amount { get; set; } //vt_Vt4.SalesByCardType.Amount

        [DataMember]
        public int InvoiceNumber { get; set; } //vt_Vt4.SalesByCardType.InvoiceNumber

        /// <summary>
        /// Last4 is a string, so leading zeros such as "0042" are kept.
        /// </summary>
        [DataMember]
        public string Last4 { get; set; } //vt_Vt4.SalesByCardType.Last4
        #endregion
    }
}
