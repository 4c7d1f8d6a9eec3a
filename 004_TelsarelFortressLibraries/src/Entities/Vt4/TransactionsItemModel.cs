/*
 * Holds one item line of a sale, keyed by merchant and sale number. It carries the quantity,
 * subtotal, tax and total, each stored as given with no arithmetic between them.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TransactionsItemModel
    {
        [DataMember]
        public int MerchantId { get; set; }
        [DataMember]
        public int SaleNumber { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public int calQuantity { get; set; }
        [DataMember]
        public decimal calSaleItemSubtotal { get; set; }
        [DataMember]
        public decimal calSaleItemTaxTotal { get; set; }
        [DataMember]
        public decimal calSaleItemTotal { get; set; }
    }
}
