/*
 * Groups the per-rate tax amounts of one named profile for a merchant. Its entries are
 * TaxProfileRateAmount rows.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TaxProfileAmount
    {
        #region Properties

        [DataMember]
        public int MerchantId { get; set; } //vt_Vt4.TaxProfileAmount.MerchantId

        [DataMember]
        public string ProfileName { get; set; } //vt_Vt4.TaxProfileAmount.ProfileName

        [DataMember]
        public List<TaxProfileRateAmount> TaxProfileRateAmounts { get; set; }
        #endregion
    }
}
