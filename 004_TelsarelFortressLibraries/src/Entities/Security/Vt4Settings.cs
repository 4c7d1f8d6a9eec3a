namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents Vt4 Settings used by the Virtual Terminal.
    /// </summary>
    [DataContract]
    public class Vt4Settings {
        [DataMember]
        public int MerchantId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Address1 { get; set; }

        [DataMember]
        public string Address2 { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string Zip { get; set; }

        [DataMember]
        public string Telephone { get; set; }

        /// <summary>
        /// IsTip, AutoVoid, AllowOfflineSales and DeclineNonBankCards are bool?, so an unset value
        /// stays null, while the other switches default to false.
        /// </summary>
        [DataMember]
        public bool? IsTip { get; set; }

        /// <summary>
        /// Held as a string rather than a number, so any parsing is left to the caller.
        /// </summary>
        [DataMember]
        public string DefaultTipPercent { get; set; }

        [DataMember]
        public int TransactionTimeout { get; set; }

        [DataMember]
        public bool? AutoVoid { get; set; }

        [DataMember]
        public decimal SignatureFloorAmount { get; set; }

        [DataMember]
        public bool PrintMerchantReceipt { get; set; }

        [DataMember]
        public bool PrintKitchenReceipt { get; set; }

        [DataMember]
        public bool? AllowOfflineSales { get; set; }

        [DataMember]
        public decimal OfflineThreshold { get; set; }

        [DataMember]
        public decimal StandInLimit { get; set; }

        [DataMember]
        public bool? DeclineNonBankCards { get; set; }

        [DataMember]
        public string ReceiptFromAddress { get; set; }

        [DataMember]
        public string PrimaryColor { get; set; }

        [DataMember]
        public string SecondaryColor { get; set; }

        [DataMember]
        public string AccentColor { get; set; }

        [DataMember]
        public string ImageType { get; set; }

        /// <summary>
        /// Nullable here, unlike the non-null LastUpdateDateTime on Permission and Role.
        /// </summary>
        [DataMember]
        public DateTime? LastUpdateDateTime { get; set; }

        [DataMember]
        public int LastUpdateUserId { get; set; }

        /// <summary>
        /// One flag per settings area: general, tax, tender, theme and receipt.
        /// </summary>
        [DataMember]
        public bool GeneralConfigured { get; set; }

        [DataMember]
        public bool TaxConfigured { get; set; }

        [DataMember]
        public bool TenderConfigured { get; set; }

        [DataMember]
        public bool ThemeConfigured { get; set; }

        [DataMember]
        public bool ReceiptConfigured { get; set; }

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
        /// Null unless assigned; each Vt4RefundReason item carries its own BusinessEntityId.
        /// </summary>
        [DataMember]
        public List<Vt4RefundReason> Vt4RefundReasons { get; set; }
    }
}
