/*
 * Holds a merchant's tax code with its description, single decimal rate and last-update audit
 * fields. It is a flat record with no rate list.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TaxCategory
    {
        #region Properties
        [DataMember]
        public int MerchantId { get; set; }  //vt_Vt4.TaxCategory.MerchantId

        /// <summary>
        /// TaxCode is a string, which lets it match the string TaxCode carried on SaleItem.
        /// </summary>
        [DataMember]
        public string TaxCode { get; set; }  //vt_Vt4.TaxCategory.TaxCode

        [DataMember]
        public string Description { get; set; }  //vt_Vt4.TaxCategory.Description

        [DataMember]
        public decimal TaxRate { get; set; }  //vt_Vt4.TaxCategory.TaxRate

        [DataMember]
        public DateTime LastUpdateDateTime { get; set; }  //vt_Vt4.TaxCategory.LastUpdateDateTime

        [DataMember]
        public int LastUpdateUserId { get; set; }  //vt_Vt4.TaxCategory.LastUpdateUserId
        #endregion
    }
}
