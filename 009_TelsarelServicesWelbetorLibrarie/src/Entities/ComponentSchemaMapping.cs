namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    /// <summary>
    /// This class has no serialization attributes, so DataContractSerializer treats it as a plain
    /// type and writes every public read-write property. ComponentVersion is a string, so a lookup
    /// matches it as text rather than as a number.
    /// </summary>
    public class ComponentSchemaMapping
    {
        /// <summary>
        /// Unique identifier for this instance
        /// </summary>
        public int Id { get; set; }

        ///<summary>
        /// Represents type of component in WELBETOR system
        /// </summary>
        public Entities.Enumerations.ComponentType ComponentType { get; set; }

        /// <summary>
        /// The version of component to which <ref>SchemaId</ref> should be mapped
        /// </summary>
        public string ComponentVersion { get; set; }

        /// <summary>
        /// The integer identifier of the schema to which <ref>ComponentType</ref> should be mapped
        /// </summary>
        public int SchemaId { get; set; }
    }
}
