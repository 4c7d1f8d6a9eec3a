/*
 * Flattens one item line's description, quantity and totals into the shared sale row, so each row
 * pairs a sale with a single item.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TransactionsDetail : TransactionsBySaleDateTimeBase
    {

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
