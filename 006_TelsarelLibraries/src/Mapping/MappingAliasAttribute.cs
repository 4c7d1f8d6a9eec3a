using System;

namespace Telsarel.Libraries.Mapping
{
    /// <summary>
    /// AllowMultiple lets one member carry several aliases, for example one per counterpart type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property  | AttributeTargets.Field, AllowMultiple = true)]
    public class MappingAliasAttribute : Attribute
    {
        /// <summary>
        /// Default Constructor 
        /// </summary>
        public MappingAliasAttribute()
        {
            // Members map both ways unless a caller narrows AllowedDirections.
            this.AllowedDirections = MappingDirection.Both;
        }

        /// <summary>
        /// Gets or sets associated mapping type
        /// </summary>
        public Type CounterpartType { get; set; }

        /// <summary>
        /// Gets or sets associated mapping alias
        /// </summary>
        public string Alias { get; set; }


        /// <summary>
        /// Gets or sets the allowed mapping directions for member
        /// </summary>
        public MappingDirection AllowedDirections { get; set; }

    }
}
