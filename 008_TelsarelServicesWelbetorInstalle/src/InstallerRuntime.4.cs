/*
 * Builds the agent's command-line argument string from an installation's manifest and an optional
 * AWS API key. Manifest flags are read first, then the component list is scanned to choose between
 * profile handling and component-config handling. Each enabled flag adds one entry to a list,
 * which is then de-duplicated and joined with spaces. Failures are reported to Sentry and the log,
 * then rethrown to the caller.
 */
namespace Telsarel.Services.Welbetor.Installer
{
    using Newtonsoft.Json;

    using Telsarel.Fortress.Libraries;
    using Telsarel.Libraries.Dynamic;
    using Telsarel.Services.Welbetor.Libraries;
    using Telsarel.Services.Welbetor.Libraries.Entities;
    using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;

    public partial class InstallerRuntime
    {
        /// <summary>
        /// Returns one space-separated string, or lets an exception propagate after it has been
        /// logged.
        /// </summary>
        public string GetAgentCommandLineArguments(Installation installation, string awsApiKey)
        {
            Logger.Info("Begin");

            string output = null;

            try
            {
                string installLocation = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "agent.installLocation");
                // If the install location read above is null, Path.Combine throws
                // ArgumentNullException, which is logged and rethrown below.
                string configPath = Path.Combine(installLocation, "config.json");
                bool createNewUser = DynamicHelper.GetValueOrDefault<bool>(installation.Manifest, "agent.createNewUser");
                bool newMachine = DynamicHelper.GetValueOrDefault<bool>(installation.Manifest, "agent.newMachine");
                bool registerAgent = DynamicHelper.GetValueOrDefault<bool>(installation.Manifest, "agent.registerAgent");
                bool registerComponents = DynamicHelper.GetValueOrDefault<bool>(installation.Manifest, "agent.registerComponents");
                bool loadMasterKey = DynamicHelper.GetValueOrDefault<bool>(installation.Manifest, "agent.loadMasterKey");
                string machineNickname = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "machine.nickname");

                Guid authenticationCode = DynamicHelper.GetValueOrDefault<Guid>(installation.Manifest, "credentials.authenticationCode");
                dynamic tasks = DynamicHelper.GetValueOrDefault<object>(installation.Manifest, "tasks");

                bool applyProfile = false;

                // Profile mode needs one component with both a non-zero profileId and a non-zero
                // profileBusinessEntityId; for example, profileId 5 with profileBusinessEntityId 0
                // does not count, and the first match stops the scan.
                foreach (dynamic component in installation.Manifest.components)
                {
                    if (component.profileId != null && component.profileId != 0 &&
                        component.profileBusinessEntityId != null && component.profileBusinessEntityId != 0)
                    {
                        applyProfile = true;

                        break;
                    }
                }

                Logger.Info($"{nameof(applyProfile)}=={applyProfile}");

                // These three entries are present in every result, whatever the installation type
                // or flags.
                List<string> arguments = new List<string>
                {
                    "--install-log",
                    $"--ou {installation.BusinessEntityId}",
                    $"--auth-code {authenticationCode}"
                };

                // Only new installations get the serial slot, installation id and either
                // profile or component config flags; the two profile branches are exclusive.
                if (installation.Type == InstallationType.New)
                {
                    Logger.Info("This is a new installation.");

                    arguments.Add("--create-serial-slot");
                    arguments.Add($"--installation-id {installation.Id}");

                    if (applyProfile)
                    {
                        arguments.Add("--apply-profile");

                        Logger.Info("Checking existence of config file at: " + configPath);

                        // The devices flag is added only if the file exists when this runs; a
                        // missing file still leaves --apply-profile in place.
                        if (File.Exists(configPath))
                        {
                            Logger.Info("Config file found at: " + configPath);

                            arguments.Add("--load-devices-from-config-file \"" + configPath + "\"");
                        }
                        else
                        {
                            Logger.Info("No config file found at: " + configPath);
                        }
                    }
                    else
                    {
                        Logger.Info("Setting --insert-component-config flag");

                        arguments.Add("--insert-component-config");
                    }
                }

                if (createNewUser)
                {
                    arguments.Add("--new-user");
                }

                if (newMachine)
                {
                    // URL encoding keeps the nickname a single token; for example, "Front Desk"
                    // becomes "Front+Desk".
                    arguments.Add($"--new-machine {WebUtility.UrlEncode(machineNickname)}");
                }

                if (registerAgent)
                {
                    arguments.Add("--register");
                }

                if (registerComponents)
                {
                    // The path is wrapped in quotes so a location containing spaces stays one
                    // argument.
                    arguments.Add($"--register-components \"{Path.Combine(installLocation, "components.json")}\"");
                }

                if (loadMasterKey)
                {
                    arguments.Add("--load-master-key");
                }

                // A null tasks value makes the null-conditional yield null, and null > 0 is false,
                // so no task flags are added.
                if (tasks?.Count > 0)
                {
                    arguments.Add("--execute-tasks");
                    arguments.Add($"--installation-id {installation.Id}");
                }

                if (!string.IsNullOrWhiteSpace(awsApiKey))
                {
                    // Only surrounding whitespace is trimmed from the key; a blank or
                    // whitespace-only key adds nothing.
                    arguments.Add($"--encrypted-setting --create-config-setting Agent:AwsApiKey --config-setting-value {awsApiKey.Trim()}");
                }

                // Distinct drops repeated entries by exact text, so "--installation-id {Id}"
                // appears once even when both a new installation and tasks add it; entries
                // differing in any character are all kept.
                IEnumerable<string> distinctArguments = arguments.Distinct();

                // Example: a non-new installation with only registerAgent set gives "--install-log
                // --ou 7 --auth-code {code} --register" when BusinessEntityId is 7.
                output = string.Join(" ", distinctArguments);

                return output;
            }
            catch (Exception e)
            {
                string message = "An error occurred while generating the agent command line arguments.";

                // The Sentry report carries the original exception as its inner exception, while
                // throw; rethrows the original to the caller unchanged.
                SentryLogger.CaptureException(
                    new Exception(
                        message,
                        e));

                Logger.Info(message, e);

                throw;
            }
            finally
            {
                // This runs on both success and failure, so every Begin entry gets a matching End.
                Logger.Info("End");
            }
        }
    }
}
