/*
 * Groups the merchant's settings into five nested data contracts: general, tax, tender, theme and
 * receipt.
 */
namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;
	using Telsarel.Fortress.Libraries.Entities.Security;

	/// <summary>
	/// This class represents an entry in the Merchant WS
	/// </summary>
	[DataContract]
    public class MerchantSettings
    {
        /// <summary>
        /// Each part carries its own *Configured flag, and this class adds none of its own.
        /// </summary>
        [DataMember]
        public MerchantSettingsGeneral General { get; set; }

        [DataMember]
        public MerchantSettingsTax Tax { get; set; }

        [DataMember]
        public MerchantSettingsTender Tender { get; set; }

        [DataMember]
        public MerchantSettingsTheme Theme { get; set; }

        [DataMember]
        public MerchantSettingsReceipt Receipt { get; set; }
    }
}
