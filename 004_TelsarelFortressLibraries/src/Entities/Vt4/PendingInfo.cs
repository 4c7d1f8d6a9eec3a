namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;

	/// <summary>
	/// This entity represents information about a pending sale
	/// </summary>
	[DataContract]
    public class PendingInfo
    {
        /// <summary>
        /// Gets or sets the Merchant ID
        /// </summary>
        [DataMember]
        public int MerchantId { get; set; }

        /// <summary>
        /// Gets or sets the Pending Sale Number
        /// </summary>
        [DataMember]
        public int SaleNumber { get; set; }
    }
}
