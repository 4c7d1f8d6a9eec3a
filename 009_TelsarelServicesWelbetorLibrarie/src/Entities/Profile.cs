/*
 * Plain profile record with an id, name and description, carrying no serialization or validation
 * attributes.
 */
using Telsarel.Products.Libraries.Contracts;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    /// <summary>
    /// Holds information about Profiles
    /// </summary>
    public class Profile
    {

        public int
            Id
        { get; set; }

        public string
            Name
        { get; set; }

        public string
            Description
        { get; set; }

    }
}
