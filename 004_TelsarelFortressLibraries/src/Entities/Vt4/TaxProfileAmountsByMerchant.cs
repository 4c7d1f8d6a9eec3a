/*
 * Holds one flat row of tax amounts, one per merchant, profile and rate. It repeats the merchant
 * and profile names on every row instead of nesting them.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TaxProfileAmountsByMerchant
    {
        #region Properties

        [DataMember]
        public int MerchantId { get; set; } //vt_Vt4.TaxProfileAmountsByMerchant.MerchantId

        [DataMember]
        public string Merchant { get; set; } //vt_Vt4.TaxProfileAmountsByMerchant.Merchant

        [DataMember]
        public string ProfileName { get; set; } //vt_Vt4.TaxProfileAmountsByMerchant.ProfileName

        [DataMember]
        public string RateName { get; set; } //vt_Vt4.TaxProfileAmountsByMerchant.RateName

        [DataMember]
        public decimal TaxRate { get; set; } //vt_Vt4.TaxProfileAmountsByMerchant.TaxRate

        [DataMember]
        public bool IsInclusive { get; set; } //vt_Vt4.TaxProfileAmountsByMerchant.IsInclusive

        /// <summary>
        /// With no Name on DataMember, this serializes as calTaxAmount, not under the column name
        /// noted beside it.
        /// </summary>
        [DataMember]
        public decimal calTaxAmount { get; set; } //vt_Vt4.TaxProfileAmountsByMerchant.TaxAmount
        #endregion
    }
}
