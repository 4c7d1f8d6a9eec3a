namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.SqlTypes;
    using System.Dynamic;
    using System.Runtime.CompilerServices;
    using Microsoft.CSharp.RuntimeBinder;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Telsarel.Libraries.Mapping;
    using Telsarel.Products.Libraries.Contracts;
    using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

    public partial class ComponentConfig : DynamicConfigBase, IAuditedEntity
    {
    }

    /// <summary>
    /// Describes which settings one kind of component accepts; the Schema text is JSON and is
    /// stored under the name SchemaValue, so renaming the property does not change the stored
    /// field.
    /// </summary>
    public class ComponentConfigSchema
    {
        /// <summary>
        /// Identifier of this schema record.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Human-readable description of the schema.
        /// </summary>
        public string SchemaDescription { get; set; }

        // Type of component that this schema is for
        public ComponentType ComponentType { get; set; }

        // Schema JSON string that defines what fields are available for configuration and what the fields define
        [MappingAlias(Alias = "SchemaValue")]
        public string Schema { get; set; }
    }
}
