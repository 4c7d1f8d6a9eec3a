/*
 * Sync directions with explicit gapped values 5, 6 and 10; Unknown, zero, is the default.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum ConfigSyncDestination
    {
        Unknown = 0,

        PushToLocal             = 5,
        PushToLocalNewInstall   = 6,

        PushToRemote            = 10,
    }
}
