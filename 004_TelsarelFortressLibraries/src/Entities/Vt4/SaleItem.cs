/*
 * Describes one sale line as a data contract. It holds item identity, price, tax and category
 * fields, plus nested lists of modifiers and taxes and an optional gift card record. The class
 * only carries values; it does no pricing. UnitPrice, AdjustedBasePrice, ModifierTotal and TaxRate
 * are stored as given, and nothing here keeps them consistent with each other or with the nested
 * lists.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class SaleItem
    {
        #region Properties
        [DataMember]
        public int Id { get; set; }    //vt_Vt4.SaleItem.Id

        [DataMember]
        public int MerchantId { get; set; }    //vt_Vt4.SaleItem.MerchantId

        [DataMember]
        public int SaleNumber { get; set; }    //vt_Vt4.SaleItem.SaleNumber

        [DataMember]
        public int ItemNumber { get; set; }    //vt_Vt4.SaleItem.ItemNumber

        [DataMember]
        public string Description { get; set; }    //vt_Vt4.SaleItem.Description

        /// <summary>
        /// Quantity is an int, so a line can only hold whole units.
        /// </summary>
        [DataMember]
        public int Quantity { get; set; }    //vt_Vt4.SaleItem.Quantity

        [DataMember]
        public decimal UnitPrice { get; set; }    //vt_Vt4.SaleItem.UnitPrice

        [DataMember]
        public decimal AdjustedBasePrice { get; set; }

        [DataMember]
        public decimal ModifierTotal { get; set; }

        [DataMember]
        public string TaxCode { get; set; }    //vt_Vt4.SaleItem.TaxCode

        [DataMember]
        public decimal TaxRate { get; set; }    //vt_Vt4.SaleItem.TaxRate

        [DataMember]
        public string Notes { get; set; }    //vt_Vt4.SaleItem.Notes

        /// <summary>
        /// Because this is a non-nullable int, an item that refers to no earlier sale item reads as
        /// 0, not null.
        /// </summary>
        [DataMember]
        public int OriginalSaleItemId { get; set; }    //vt_Vt4.SaleItem.OriginalSaleItemId

        /// <summary>
        /// Both nested lists have no initializer, so they stay null until assigned. Callers must
        /// check for null before iterating.
        /// </summary>
        [DataMember]
        public List<SaleItemModifier> SaleItemModifiers { get; set; }

        [DataMember]
        public List<SaleItemTax> SaleItemTaxes { get; set; }

        [DataMember]
        public int ShelfCategoryNumber { get; set; }

        [DataMember]
        public string ShelfCategoryName { get; set; }

        [DataMember]
        public string CurrencyCode { get; set; }

        [DataMember]
        public string CurrencyAbbreviation { get; set; }

        /// <summary>
        /// IsGiftCard and GiftCardSaleItem are set independently, and nothing here requires the
        /// flag and the object to agree.
        /// </summary>
        [DataMember]
        public bool IsGiftCard { get; set; }

        [DataMember]
        public GiftCardSaleItem GiftCardSaleItem { get; set; }

        [DataMember]
        public string Upc { get; set; }

        [DataMember]
        public string ItemCode { get; set; }
        #endregion
    }
}
