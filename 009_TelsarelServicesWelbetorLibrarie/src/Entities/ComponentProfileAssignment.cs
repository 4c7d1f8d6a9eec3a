namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    /// <summary>
    /// Both the serializable and data-contract attributes are applied, so both binary serialization
    /// and DataContractSerializer can handle this type. Renaming a DataMember property changes its
    /// wire name. A profile is identified by ProfileId together with ProfileVersion, and its owning
    /// business entity is held apart from the component's owner.
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContract]
    public class ComponentProfileAssignment
    {
        /// <summary>
        /// Get or sets unique identifier for this instance
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The unique identifier of component to whom this profile is assigned
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int ComponentId { get; set; }

        /// <summary>
        /// The business entity Id that owns this component
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int ComponentBusinessEntityId { get; set; }

        /// <summary>
        /// The business entity Id that owns this profile
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int ProfileBusinessEntityId { get; set; }

        /// <summary>
        /// The integer Id of profile
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int ProfileId { get; set; }

        /// <summary>
        /// The version number of profile
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int ProfileVersion { get; set; }
    }
}
