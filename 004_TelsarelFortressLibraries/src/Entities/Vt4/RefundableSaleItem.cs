namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;

	/// <summary>
	/// This class represents a RefundableSaleItem.
	/// </summary>
	[DataContract]
    public class RefundableSaleItem
    {
        /// <summary>
        /// Gets or sets the sale item ID
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the current quantity for this item
        /// </summary>
        [DataMember]
        public int Quantity { get; set; }
    }
}
