namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    using System.ComponentModel.DataAnnotations;
    using Telsarel.Libraries.Logging;
    using Telsarel.Libraries.Mapping;
    using Telsarel.Products.Libraries.Contracts;

    /// <summary>
    /// Represents a valid YAML schema that agents can give to a remote target
    /// to inform the agent of what to install on the device.
    /// </summary>
    public class InstallationManifestSchema
    {
        /// <summary>
        /// Gets or sets the auto-incrementing PK for this entity.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets some additional information about the schema, like
        /// which InstallationType it matches with.
        /// </summary>
        public string SchemaDescription { get; set; }

        /// <summary>
        /// Gets or sets the content of the schema.
        /// </summary>
        [MappingAlias(Alias = "SchemaValue")]
        public string Schema { get; set; }
    }
}
