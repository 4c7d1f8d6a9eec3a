namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    /// <summary>
    /// The serial and slot are ints, so on a new instance they start at zero and ActivationCode
    /// starts as null. A missing value therefore looks like 0 or null.
    /// </summary>
    public class ComponentSerialSlotAssignment
    {
        /// <summary>
        /// Get or sets unique identifier for this instance
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The business entity Id that owns this component
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int BusinessEntityId { get; set; }

        /// <summary>
        /// The component identifier
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int ComponentId { get; set; }

        /// <summary>
        /// The component serial
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int ComponentSerial { get; set; }

        /// <summary>
        /// The component slot
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int ComponentSlot{ get; set; }

        /// <summary>
        /// The activation code
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string ActivationCode { get; set; }
    }
}
