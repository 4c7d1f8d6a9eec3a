/*
 * Holds one rate's computed tax total inside a profile for a merchant. It is the nested
 * counterpart of a TaxProfileAmountsByMerchant row.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TaxProfileRateAmount
    {
        #region Properties
        [DataMember]
        public int MerchantId { get; set; } //vt_Vt4.TaxProfileRateAmount.MerchantId

        [DataMember]
        public string ProfileName { get; set; } //vt_Vt4.TaxProfileRateAmount.ProfileName

        [DataMember]
        public string RateName { get; set; } //vt_Vt4.TaxProfileRateAmount.RateName

        [DataMember]
        public decimal TaxRate { get; set; } //vt_Vt4.TaxProfileRateAmount.TaxRate

        [DataMember]
        public bool IsInclusive { get; set; } //vt_Vt4.TaxProfileRateAmount.IsInclusive

        /// <summary>
        /// This serializes under the name calTaxAmount, because DataMember has no Name set.
        /// </summary>
        [DataMember]
        public decimal calTaxAmount { get; set; } //vt_Vt4.TaxProfileRateAmount.TaxAmount
        #endregion
    }
}
