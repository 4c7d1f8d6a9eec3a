/*
 * Task instructions naming a config sync's destination in a public field.
 */
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries.Entities.TaskInstructions
{
    public class SyncConfigInstructions : TaskInstructionsBase
    {
        public ConfigSyncDestination Destination;
    }
}
