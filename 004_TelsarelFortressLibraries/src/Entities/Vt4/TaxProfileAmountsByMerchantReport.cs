/*
 * Carries the report form of tax amounts for one merchant, nesting profiles and their rates, and
 * adds the currency labels used to display the figures.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TaxProfileAmountsByMerchantReport
    {
        #region Properties

        [DataMember]
        public int MerchantId { get; set; } //vt_Vt4.TaxProfileAmountsByMerchant.MerchantId

        [DataMember]
        public string Merchant { get; set; } //vt_Vt4.TaxProfileAmountsByMerchant.Merchant

        [DataMember]
        public string CurrencyAbbreviation { get; set; }

        [DataMember]
        public string CurrencySymbol { get; set; }

        /// <summary>
        /// This field nests the amounts, while TaxProfileAmountsByMerchant carries the same kind of
        /// data as flat rows. The list is null until assigned.
        /// </summary>
        [DataMember]
        public List<TaxProfileAmount> TaxProfileAmounts { get; set; }
        #endregion
    }
}
