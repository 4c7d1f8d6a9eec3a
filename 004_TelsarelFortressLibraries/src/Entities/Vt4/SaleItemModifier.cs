/*
 * Carries one modifier that belongs to a sale line, linked to it through SaleItemId. It holds a
 * name and a unit price, and nothing in this class sums modifier prices into a line total.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class SaleItemModifier
    {
        #region Properties
        [DataMember]
        public int Id { get; set; } //vt_Vt4.SaleItemModifier.Id
        [DataMember]
        public int SaleItemId { get; set; } //vt_Vt4.SaleItemModifier.SaleItemId
        [DataMember]
        public string Name { get; set; } //vt_Vt4.SaleItemModifier.Name
        [DataMember]
        public decimal UnitPrice { get; set; } //vt_Vt4.SaleItemModifier.UnitPrice
        #endregion
    }
}
