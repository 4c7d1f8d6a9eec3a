/*
 * Holds the general part of the merchant settings: currency, transaction timeout, signature floor,
 * tip, offline, card, cashout and refund-reason options. It is serialized as a data contract, and
 * no field is checked against another.
 */
using System.Collections.Generic;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;
	using Telsarel.Fortress.Libraries.Entities.Security;

	/// <summary>
	/// This class represents the general portion of the merchant settings
	/// </summary>
	[DataContract]
    public class MerchantSettingsGeneral
    {
        [DataMember]
        public string CurrencyAbbreviation { get; set; }

        [DataMember]
        public string CurrencySymbol { get; set; }

        [DataMember]
        public string CurrencyCode { get; set; }

        [DataMember]
        public int TransactionTimeout { get; set; }

        /// <summary>
        /// decimal keeps money amounts in base ten without binary rounding, so 0.10 stays exactly
        /// 0.10; the same applies to StandInLimit and CashoutThreshold.
        /// </summary>
        [DataMember]
        public decimal SignatureFloorAmount { get; set; }

        [DataMember]
        public bool IsTip { get; set; }

        /// <summary>
        /// Kept as a string rather than a number, so the value travels unparsed and any text is
        /// accepted here.
        /// </summary>
        [DataMember]
        public string DefaultTipPercent { get; set; }

        [DataMember]
        public bool AllowOfflineSales { get; set; }

        /// <summary>
        /// StandInLimit and AllowOfflineSales are stored independently, as are CashoutThreshold and
        /// AllowCashout; no rule here ties each amount to its flag.
        /// </summary>
        [DataMember]
        public decimal StandInLimit { get; set; }

        [DataMember]
        public bool DeclineNonBankCards { get; set; }

        [DataMember]
        public bool GeneralConfigured { get; set; }

        [DataMember]
        public bool AllowCashout { get; set; }

        [DataMember]
        public decimal CashoutThreshold { get; set; }

		[DataMember]
		public bool EnableRefundReason { get; set; }

		[DataMember]
		public bool EnableManualReason { get; set; }

		[DataMember]
		public bool RefundReasonRequired { get; set; }

		/// <summary>
		/// Null unless it is filled; the three refund-reason flags above are never checked against
		/// its contents.
		/// </summary>
		[DataMember]
		public List<Vt4RefundReason> Vt4RefundReasons { get; set; }
	}
}
