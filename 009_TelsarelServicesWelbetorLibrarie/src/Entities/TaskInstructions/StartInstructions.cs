/*
 * Task instructions that add a ComponentRunningMode to the JSON produced by the base ToJson.
 */
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries.Entities.TaskInstructions
{
    public class StartInstructions : TaskInstructionsBase
    {
        public ComponentRunningMode ComponentRunningMode { get; set; }
    }
}
