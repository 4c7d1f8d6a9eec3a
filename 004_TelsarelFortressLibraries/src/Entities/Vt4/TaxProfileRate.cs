/*
 * Holds one rate inside a tax profile, linked to it by TaxProfileId. It carries the rate's name,
 * its decimal rate, its inclusive flag and the audit fields.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TaxProfileRate
    {
        #region Properties

        [DataMember]
        public int TaxProfileRateId { get; set; } //vt_Vt4.TaxProfileRate.TaxProfileRateId

        [DataMember]
        public int TaxProfileId { get; set; } //vt_Vt4.TaxProfileRate.TaxProfileId

        [DataMember]
        public string RateName { get; set; } //vt_Vt4.TaxProfileRate.RateName

        [DataMember]
        public decimal TaxRate { get; set; } //vt_Vt4.TaxProfileRate.TaxRate

        /// <summary>
        /// The flag is stored only; this class does not apply it to any price.
        /// </summary>
        [DataMember]
        public bool IsInclusive { get; set; } //vt_Vt4.TaxProfileRate.IsInclusive

        [DataMember]
        public DateTime LastUpdateDateTime { get; set; } //vt_Vt4.TaxProfileRate.LastUpdateDateTime

        [DataMember]
        public int LastUpdateUserId { get; set; } //vt_Vt4.TaxProfileRate.LastUpdateUserId
        #endregion
    }
}
