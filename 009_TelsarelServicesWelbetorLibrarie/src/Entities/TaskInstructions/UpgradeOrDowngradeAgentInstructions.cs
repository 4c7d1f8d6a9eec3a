/*
 * Task instructions for changing the agent version. They carry two separate download locations for
 * the agent and its installer.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.TaskInstructions
{
    /// <summary>
    /// UpgradeOrDowngradeAgentInstructions
    /// </summary>
    public class UpgradeOrDowngradeAgentInstructions : TaskInstructionsBase
    {
        public string AgentDownloadLocation { get; set; }

        public string InstallerDownloadLocation { get; set; }
    }
}
