namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;

	/// <summary>
	/// This class represents a RefundableTender.
	/// </summary>
	[DataContract]
    public class RefundableTender
    {
        /// <summary>
        /// Gets or sets the tender ID
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the tender amount
        /// </summary>
        [DataMember]
        public decimal Amount { get; set; }
        
        /// <summary>
        /// Gets or sets the tender tip
        /// </summary>
        [DataMember]
        public decimal Tip { get; set; }
    }
}
