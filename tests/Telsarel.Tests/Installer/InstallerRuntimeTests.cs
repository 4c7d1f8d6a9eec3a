/*
 * Checks two InstallerRuntime methods: GetAgentCommandLineArguments, fed by a manifest that
 * Installation builds, and CleanupBackupDirectories, run against a ProgramDataDirectory redirected
 * into a temp folder. xUnit makes a new instance per test, so each test gets its own folder, which
 * Dispose deletes with its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telsarel.Services.Welbetor.Installer;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;
using Xunit;

namespace Telsarel.Tests.Installer
{
    [Collection("SentryLogger")]
    public class InstallerRuntimeTests : IDisposable
    {
        /// <summary>
        /// Expected to appear verbatim after --auth-code.
        /// </summary>
        private const string AuthCode = "11111111-2222-3333-4444-555555555555";
        /// <summary>
        /// Serves as the agent install location in the manifest and as ProgramDataDirectory in the
        /// cleanup test.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly InstallerRuntime _runtime = new InstallerRuntime("http://127.0.0.1:9/welbetor/", "http://127.0.0.1:9/sso/", "http://127.0.0.1:9/security/", "http://127.0.0.1:9/filesignature/");

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// The anonymous object is serialized and parsed back to JObject, so property names keep
        /// their case. Id 5 and business entity 3 reappear as --installation-id 5 and --ou 3, while
        /// profileId and withTasks choose the flags.
        /// </summary>
        private Installation Installation(InstallationType type, int profileId, bool withTasks) => new Installation
        {
            Id = 5,
            Type = type,
            BusinessEntityId = 3,
            Manifest = JObject.Parse(JsonConvert.SerializeObject(new
            {
                agent = new { installLocation = _folder, registerAgent = true, registerComponents = true, newMachine = true },
                machine = new { nickname = "Front Desk" },
                credentials = new { authenticationCode = AuthCode },
                components = new[] { new { Type = 1, profileId, profileBusinessEntityId = 3, BusinessEntityId = 3, connectionString = "{\"WelbetorListenerPort\":18028}" } },
                tasks = withTasks ? new object[] { new { Id = 1 } } : new object[0]
            }))
        };

        /// <summary>
        /// A New install puts its flags before --new-machine and an Existing one puts them after
        /// --register-components. Profile 7 applies the profile from config.json, profile 0 inserts
        /// the component config, and Existing with a task executes tasks. "Front Desk" becomes
        /// Front+Desk, and the padded " aws-key " is trimmed.
        /// </summary>
        [Theory]
        [InlineData(InstallationType.New, 7, false, "--create-serial-slot --installation-id 5 --apply-profile --load-devices-from-config-file \"{0}\"")]
        [InlineData(InstallationType.New, 0, false, "--create-serial-slot --installation-id 5 --insert-component-config")]
        [InlineData(InstallationType.Existing, 7, true, "--execute-tasks --installation-id 5")]
        public void Agent_command_line_follows_the_manifest(InstallationType type, int profileId, bool withTasks, string expectedFlags)
        {
            // config.json exists, so the path the expected flags name points at a real file.
            File.WriteAllText(Path.Combine(_folder, "config.json"), "{}");

            var arguments = _runtime.GetAgentCommandLineArguments(Installation(type, profileId, withTasks), " aws-key ");

            // {0} receives the config path; flags with no {0} pass through unchanged.
            var flags = string.Format(expectedFlags, Path.Combine(_folder, "config.json"));
            Assert.Equal($"--install-log --ou 3 --auth-code {AuthCode} " + (type == InstallationType.New ? flags + " " : "")
                + $"--new-machine Front+Desk --register --register-components \"{Path.Combine(_folder, "components.json")}\" "
                + (type == InstallationType.New ? "" : flags + " ")
                + "--encrypted-setting --create-config-setting Agent:AwsApiKey --config-setting-value aws-key", arguments);
        }

        [Fact]
        public void Old_backups_are_deleted_and_everything_else_stays()
        {
            var programData = Constants.ProgramDataDirectory;
            // A static setting, so it is restored in finally even when an assertion fails; later
            // tests would otherwise see the temp folder.
            Constants.ProgramDataDirectory = _folder;
            try
            {
                var agentBackup = Directory.CreateDirectory(AgentInstallerHelper.AgentBackupDirectory).FullName;
                var utgBackup = Directory.CreateDirectory(Path.Combine(_folder, AgentInstallerHelper.UtgDirectoryName, AgentInstallerHelper.BackupDirectoryName)).FullName;
                var agentInstallation = Directory.CreateDirectory(AgentInstallerHelper.AgentInstallationDirectory).FullName;
                // The file makes the backup folder non-empty, so the cleanup must delete contents
                // too.
                File.WriteAllText(Path.Combine(agentBackup, "agent.exe"), "old");
                var installation = Installation(InstallationType.New, 0, false);

                // Installation is passed by ref; success is a true result with a null reason.
                var (result, reason) = _runtime.CleanupBackupDirectories(ref installation);

                Assert.True(result);
                Assert.Null(reason);
                Assert.False(Directory.Exists(agentBackup));
                Assert.False(Directory.Exists(utgBackup));
                Assert.True(Directory.Exists(agentInstallation));
            }
            finally
            {
                Constants.ProgramDataDirectory = programData;
            }
        }
    }
}
