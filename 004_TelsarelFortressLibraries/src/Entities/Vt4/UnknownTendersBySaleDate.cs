/*
 * A serializable row describing one sale's tender, giving the sale number, date, card, tender type
 * and amount, with merchant and invoice identifiers.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class UnknownTendersBySaleDate
    {
        [DataMember]
        public int MerchantId { get; set; }
        [DataMember]
        public int SaleNumber { get; set; }
        [DataMember]
        public DateTime SaleDateTime { get; set; }
        [DataMember]
        public string Card { get; set; }
        [DataMember]
        public int TenderTypeId { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool IsRefund { get; set; }
        /// <summary>
        /// Kept as supplied; this class computes nothing from the other fields.
        /// </summary>
        [DataMember]
        public decimal calSaleAmount { get; set; }
        [DataMember]
        public int InvoiceNumber { get; set; }
    }
}
