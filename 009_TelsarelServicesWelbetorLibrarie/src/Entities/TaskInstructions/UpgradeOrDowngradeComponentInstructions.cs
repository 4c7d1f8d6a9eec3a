/*
 * Task instructions for changing a component version. They carry a single download location
 * string.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.TaskInstructions
{
    /// <summary>
    /// UpgradeOrDowngradeComponentInstructions
    /// </summary>
    public class UpgradeOrDowngradeComponentInstructions : TaskInstructionsBase
    {
        public string DownloadLocation { get; set; }
    }
}
