/*
 * Records one tax applied to a sale line. It copies the line's price pieces and quantity, the tax
 * profile and rate identifiers with their names, the rate, whether the tax is inclusive, and the
 * resulting amount. Keeping copies of these values lets a line's tax be read back without looking
 * up the profile again.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class SaleItemTax
    {
        #region Properties
        [DataMember]
        public int Id { get; set; } //vt_Vt4.SaleItemTax.Id
        [DataMember]
        public int SaleItemId { get; set; } //vt_Vt4.SaleItemTax.SaleItemId
        [DataMember]
        public decimal UnitPrice { get; set; } //vt_Vt4.SaleItemTax.UnitPrice
        [DataMember]
        public decimal ModifierTotal { get; set; } //vt_Vt4.SaleItemTax.ModifierTotal
        [DataMember]
        public decimal BasePrice { get; set; } //vt_Vt4.SaleItemTax.BasePrice
        [DataMember]
        public int Quantity { get; set; } //vt_Vt4.SaleItemTax.Quantity
        [DataMember]
        public int TaxProfileId { get; set; } //vt_Vt4.SaleItemTax.TaxProfileId
        [DataMember]
        public string ProfileName { get; set; } //vt_Vt4.SaleItemTax.ProfileName
        [DataMember]
        public string ProfileDescription { get; set; } //vt_Vt4.SaleItemTax.ProfileDescription
        [DataMember]
        public int TaxProfileRateId { get; set; } //vt_Vt4.SaleItemTax.TaxProfileRateId
        [DataMember]
        public string RateName { get; set; } //vt_Vt4.SaleItemTax.RateName
        [DataMember]
        public decimal TaxRate { get; set; } //vt_Vt4.SaleItemTax.TaxRate
        /// <summary>
        /// IsInclusive tells a reader whether TaxAmount is already part of the price fields or adds
        /// to them. This class does not apply that choice anywhere.
        /// </summary>
        [DataMember]
        public bool IsInclusive { get; set; } //vt_Vt4.SaleItemTax.IsInclusive
        /// <summary>
        /// TaxAmount is stored exactly as set; nothing here derives it from TaxRate, BasePrice or
        /// Quantity.
        /// </summary>
        [DataMember]
        public decimal TaxAmount { get; set; } //vt_Vt4.SaleItemTax.TaxAmount
        #endregion

    }
}
