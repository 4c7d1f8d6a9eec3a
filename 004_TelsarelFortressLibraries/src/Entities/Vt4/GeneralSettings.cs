using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class GeneralSettings
    {
        [DataMember]
        public int       TransactionTimeout { get; set; }

        [DataMember]
        public decimal   SignatureFloorAmount { get; set; }

        [DataMember]
        public bool      IsTip { get; set; }

        /// <summary>
        /// DefaultTipPercent is text, unlike the decimal amounts, so any arithmetic on it needs
        /// parsing first.
        /// </summary>
        [DataMember]
        public string    DefaultTipPercent { get; set; }

        [DataMember]
        public bool      PrintMerchantReceipt { get; set; }

        [DataMember]
        public bool      PrintKitchenReceipt { get; set; }

        [DataMember]
        public bool      AllowOfflineSales { get; set; }

        [DataMember]
        public decimal   StandInLimit { get; set; }

        [DataMember]
        public bool      DeclineNonBankCards { get; set; }

        [DataMember]
        public bool      AllowCashout { get; set; }

        [DataMember]
        public decimal   CashoutThreshold { get; set; }
    }
}
