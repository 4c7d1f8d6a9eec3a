/*
 * Holds a Resolved flag together with a ConfigDiff value as one result object.
 */
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    public class ConfigSyncResult
    {
        public bool Resolved { get; set; }
        public ConfigDiff ConfigDiff { get; set; }
    }
}
