/*
 * Defines the shared data folder, telsarel.welbetor under the machine-wide application data
 * folder, and the agent state and forms history file paths inside it.
 */
using System;
using System.IO;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Settings;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries
{
    public class Constants
    {
        public const string AgentStateRepositoryDirectoryName = "telsarel.welbetor";
        public const string AgentStateRepositoryFilename = "agentState.json";
        public const string AgentFormsHistoryFilename = "forms.json";
        public const string AutoComPortLabel = "Auto";
        /// <summary>
        /// Static initializers run in declaration order, so this must stay above the two paths
        /// built from it. Those paths are computed once and do not follow later assignments here.
        /// </summary>
        public static string ProgramDataDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), AgentStateRepositoryDirectoryName);
        public static string AgentStateRepositoryFileLocation = Path.Combine(ProgramDataDirectory, AgentStateRepositoryFilename);
        public static string AgentFormsHistoryFileLocation = Path.Combine(ProgramDataDirectory, AgentFormsHistoryFilename);
    }
}
