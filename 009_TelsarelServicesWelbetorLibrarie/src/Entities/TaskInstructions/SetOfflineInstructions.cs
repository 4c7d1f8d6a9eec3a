/*
 * Task instructions carrying the offline time as an unparsed string.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.TaskInstructions
{
    public class SetOfflineInstructions : TaskInstructionsBase
    {
        public string OfflineTime { get; set; }
    }
}
