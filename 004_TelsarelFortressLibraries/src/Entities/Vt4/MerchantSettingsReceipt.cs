/*
 * Holds the receipt part of the merchant settings: business name, address and telephone lines, the
 * receipts-from address, and flags for merchant and kitchen copies.
 */
namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;

	/// <summary>
	/// This class represents the receipt portion of the merchant settings
	/// </summary>
	[DataContract]
    public class MerchantSettingsReceipt
    {
        /// <summary>
        /// This and the following address fields are free text with no format or length checks
        /// here, and they are null when not supplied.
        /// </summary>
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

        [DataMember]
        public string ReceiptsFromAddress { get; set; }

        [DataMember]
        public bool PrintMerchantReceipt { get; set; }

        [DataMember]
        public bool PrintKitchenReceipt { get; set; }

        /// <summary>
        /// Set on its own; nothing here verifies the other receipt fields before it is true.
        /// </summary>
        [DataMember]
        public bool ReceiptConfigured { get; set; }
    }
}
