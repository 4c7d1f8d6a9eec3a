/*
 * Pairs an integer component id with an integer revision id.
 */
using Telsarel.Identity;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    public class ConfigurationTag
    {
        public int ComponentId { get; set; }
        public int RevisionId { get; set; }
    }
}
