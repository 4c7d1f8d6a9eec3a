/*
 * Describes a merchant's tax profile, which groups several rates. It carries the profile's name,
 * description and audit fields, plus a list of TaxProfileRate entries and three summary values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TaxProfile
    {
        #region Properties

        [DataMember]
        public int TaxProfileId { get; set; } //vt_Vt4.TaxProfile.TaxProfileId

        [DataMember]
        public int MerchantId { get; set; } //vt_Vt4.TaxProfile.MerchantId

        [DataMember]
        public string ProfileName { get; set; } //vt_Vt4.TaxProfile.ProfileName

        [DataMember]
        public string Description { get; set; } //vt_Vt4.TaxProfile.Description

        [DataMember]
        public DateTime LastUpdateDateTime { get; set; } //vt_Vt4.TaxProfile.LastUpdateDateTime

        [DataMember]
        public int LastUpdateUserId { get; set; } //vt_Vt4.TaxProfile.LastUpdateUserId

        /// <summary>
        /// ItemCount is stored as supplied; nothing here counts it from TaxProfileRates.
        /// </summary>
        [DataMember]
        public int ItemCount { get; set; }

        [DataMember]
        public List<TaxProfileRate> TaxProfileRates { get; set; }  //vt_Vt4.TaxProfileRate

        /// <summary>
        /// calExclusive and calInclusive are plain settable values, and no code in this class
        /// computes them from the rates.
        /// </summary>
        [DataMember]
        public decimal calExclusive { get; set; }

        [DataMember]
        public decimal calInclusive { get; set; }
        #endregion
    }
}
