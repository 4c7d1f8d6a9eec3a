/*
 * Runs an unattended install from options bundled with the installer. It looks up the installation
 * by verification ID, tags the Sentry scope and, when both the verification code and the machine
 * info came from disk, stops if an agent folder already exists. It then creates the agent
 * directory and exchanges the manifest's auth code. Next it resolves the component profile, folds
 * any full or partial UTG config JSON into it, writes the components file and writes config.json.
 * Finally it runs the UTG and agent installation. Most failures are logged, sent to Sentry and
 * rethrown, but a few invalid combinations end the process directly with exit code -1.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sentry;
using Telsarel.ConsoleApps;
using Telsarel.Libraries.Dynamic;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using static Telsarel.Libraries.Dynamic.DynamicHelper;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Callers see the original exception, because the outer catch reports it to Sentry with
        /// the log file and then rethrows. The Environment.Exit(-1) paths never reach that catch:
        /// they end the process at once, so nothing from them is captured in Sentry.
        /// </summary>
        public void RunSilentInstallation()
        {
            // The same variable holds error, warning and info texts; it is only a message buffer,
            // not a status flag.
            string errorMessage;

            try
            {
                var installerRuntime = GetInstallerRuntimeFromResources();

                // These option values feed later steps: the ID selects the installation, while the
                // serial and TID are written into device settings in the lights-out UI branch.
                var verificationId = installerRuntime.InstallationOptions.VerificationId;
                var sourceSerial = installerRuntime.InstallationOptions.SourceSerial;
                var apiTid = installerRuntime.InstallationOptions.DeviceApiTid;

                // The tag is set only for a non-blank ID and is normalised, so " ABC123 " becomes
                // "abc123".
                if (!string.IsNullOrWhiteSpace(verificationId))
                {
                    SentrySdk.ConfigureScope(scope =>
                    {
                        scope.SetTag("VerificationId", verificationId.ToLowerInvariant().Trim());
                        return;
                    });
                }

                // The lookup runs even when the ID is blank; a null result is the only case this
                // method treats as an invalid ID.
                var installation = installerRuntime.GetInstallation(verificationId);
                if (installation == null)
                {
                    // Save for reporting
                    AgentInstallationDirectory = GetValueOrDefault<string>(null, "agent.installLocation");

                    errorMessage = $"The entered verification ID is invalid. Could not find an installation for that verification ID.";
                    Logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // The installation is known to be non-null here, so its BusinessEntityId can be
                // read safely and attached to every later Sentry event.
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.SetTag("BusinessEntityId", installation.BusinessEntityId.ToString());
                    return;
                });

                // SENTRY SETUP (IMPORTANT: Do not move this too far down, so that we can ensure gathering info on any errors)
                SetInstallationInProperties(installation);

                // This folder check runs only for the lights-out flow, where both the verification
                // code and the machine info were loaded from disk. The path comes from the
                // manifest key "agent.installLocation". If that lookup gives null,
                // Directory.Exists returns false and the install continues down the info branch.
                if (VerificationCodeLoadedFromDisk && MachineInfoLoadedFromDisk)
                {
                    string existingDirectory = GetValueOrDefault<string>(installation.Manifest, "agent.installLocation");
                    if (Directory.Exists(existingDirectory))
                    {
                        errorMessage = "ERROR: Agent directory already exists. Thus, it seems there was a " +
                            "previous command center installation on this machine. Will exit install to avoid " +
                            "creating a duplicate record in command center. To force the install to complete, " +
                            $"you MUST DELETE the folder: {existingDirectory} and then re-try the install.";

                        // Save for reporting
                        AgentInstallationDirectory = existingDirectory;

                        Logger.Error(errorMessage);
                        DisplayUtils.DisplayError(errorMessage);
                        // Environment.Exit ends the process without unwinding to the catch blocks,
                        // so this case is logged and displayed but never sent to Sentry.
                        Environment.Exit(-1);
                    }
                    else
                    {
                        errorMessage = $"LIGHTS-OUT FLOW folder check: Checking for existence of folder " +
                            $"{existingDirectory}. Folder not found. This should be a clean install of Command " +
                            $"Center. Continuing...";

                        Logger.Info(errorMessage);
                        DisplayUtils.DisplayInfo(errorMessage);
                    }
                }

                try
                {
                    // Later steps depend on this property: config.json is placed under it, and the
                    // components file is written into it. The inner catch reports and rethrows,
                    // and the outer catch then reports the same exception again.
                    AgentInstallationDirectory = CreateAgentInstallationDirectory(installation, installerRuntime);
                }
                catch (Exception exception)
                {
                    SentryLogger.CaptureException(exception);
                    Logger.Error(exception.Message, exception);
                    throw;
                }

                // Find agent credentials in the installation manifest
                Guid authCode = GetValueOrDefault<Guid>(installation.Manifest, "credentials.authenticationCode");
                // An empty Guid from the exchange is treated as expired credentials and aborts the
                // install.
                var agentId = installerRuntime.ExchangeAuthCodeForAccessToken(authCode);
                if (agentId == Guid.Empty)
                {
                    errorMessage = "The verification ID entered has expired. Could not use the credentials provided in the installation.";
                    Logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // The profile stays null when the installation has no profile ID. Later code
                // guards this with profile?.HasDevices().
                ComponentProfile profile = null;
                var componentConfigFilePath = Path.Combine(AgentInstallationDirectory, "config.json");
                var partialConfigJson = installerRuntime.InstallationOptions.PartialConfigJson;
                var fullConfigJson = installerRuntime.InstallationOptions.FullConfigJson;
                // Whitespace-only JSON counts as absent, so an empty options value behaves exactly
                // like no file.
                var havePartialUTGConfigJson = !string.IsNullOrWhiteSpace(partialConfigJson);
                var haveFullUTGConfigJson = !string.IsNullOrWhiteSpace(fullConfigJson);

                // ProfileId is nullable, and a lifted comparison with null is false. So null, 0 or
                // a negative ID all skip the profile path.
                if ( installation.ProfileId > 0)
                {
                    // Find component profile and its config if the installation manifest has one
                    var profileId = installation.ProfileId.GetValueOrDefault();
                    var profileBusinessEntityId = installation.ProfileBusinessEntityId.GetValueOrDefault();
                    // The lookup uses the profile's own business entity, which can differ from the
                    // installation's. A missing profile is fatal.
                    profile = installerRuntime.GetComponentProfile(profileBusinessEntityId, profileId);
                    // Ensure matching profile exists
                    if (profile == null)
                    {
                        errorMessage = $"The profile ID {profileId} located in account {profileBusinessEntityId} was not found.";
                        Logger.Error(errorMessage);
                        throw new Exception(errorMessage);
                    }

                    // The branches are tried in order of precedence. With both files, the partial
                    // JSON is merged onto the full JSON and the result replaces the profile config
                    // entirely. With only the full file, it replaces the config. With only the
                    // partial file, it is merged onto the existing profile config.
                    if (haveFullUTGConfigJson && havePartialUTGConfigJson)
                    {
                        errorMessage = $"The installation manifest for this verification code has a profile. However, there is also" +
                            $" a full UTG config json at .\\full_config.json and a partial UTG config json" +
                            $" at .\\partial_config.json. Please note, the full config and partial config are" +
                            $" going to OVERRIDE the profile!";
                        Logger.Warn(errorMessage);
                        DisplayUtils.DisplayWarn(errorMessage);
                        // Nothing from the profile's own config survives this branch; only the
                        // profile's identity and name remain.
                        JObject mergedConfig = JObject.Parse(
                            ComponentConfig.MergePartialConfigJson(partialConfigJson, fullConfigJson, true));
                        profile.Config = mergedConfig;
                    }
                    else if (haveFullUTGConfigJson)
                    {
                        errorMessage = $"The installation manifest for this verification code has a profile. However, there is also" +
                            $" a full UTG config json at .\\full_config.json. Please note, the full config is" +
                            $" going to override the profile!";
                        Logger.Warn(errorMessage);
                        DisplayUtils.DisplayWarn(errorMessage);
                        // The full JSON is parsed as-is, so malformed content throws here and is
                        // caught by the outer catch.
                        JObject mergedConfig = JObject.Parse(fullConfigJson);
                        profile.Config = mergedConfig;
                    }
                    else if (havePartialUTGConfigJson)
                    {
                        errorMessage = $"The installation manifest for this verification code has a profile. However, there is also" +
                           $" a partial UTG config json at .\\partial_config.json. Please note, the partial" +
                           $" config is going to get MERGED with the profile.";
                        Logger.Warn(errorMessage);
                        DisplayUtils.DisplayWarn(errorMessage);
                        // The profile config is serialised first because the merge works on JSON
                        // strings, and the result is parsed back into a JObject.
                        string profileConfigString = JsonConvert.SerializeObject(profile.Config);
                        JObject mergedConfig = JObject.Parse(
                            ComponentConfig.MergePartialConfigJson(
                                partialConfigJson, 
                                profileConfigString,
                                true));
                        profile.Config = mergedConfig;
                    }

                    // Save component profile for reporting
                    SetComponentProfileInProperties(profile);
                }
                else if (havePartialUTGConfigJson || haveFullUTGConfigJson)
                {
                    errorMessage = $"A partial or full UTG config JSON was provided, but this is not " +
                        $"supported yet if there is no profile for the install. Exiting.";

                    Logger.Error(errorMessage);
                    Environment.Exit(-1);
                }

                // These option values are handed unchanged to WriteAgentComponentsFile; a missing
                // option becomes a null entry, not a missing key.
                var programParameters = new Dictionary<string, string>
                {
                    { "merchant",   installerRuntime.InstallationOptions.MerchantDescription },
                    { "location",   installerRuntime.InstallationOptions.Location },
                    { "lane",       installerRuntime.InstallationOptions.Lane },
                    { "fileId",     installerRuntime.InstallationOptions.FileId },
                    { "nickname",   installerRuntime.InstallationOptions.ComponentNickname },
                };

                // Only informational; the directory itself was already created before the
                // credential exchange.
                errorMessage = $"Agent installation directory created successfully at {AgentInstallationDirectory}. " +
                    $"Writing agent components file.";
                Logger.Info(errorMessage);

                try
                {
                    // Create Components.json in execution directory
                    WriteAgentComponentsFile(
                        installation,
                        installerRuntime,
                        AgentInstallationDirectory,
                        programParameters);
                }
                catch (Exception exception)
                {
                    SentryLogger.CaptureException(exception);
                    Logger.Error(exception.Message, exception);
                    throw;
                }

                // Local config files route to the other branch even when the profile has devices,
                // so device settings are patched here only for a profile-driven install.
                if (profile?.HasDevices() == true && !havePartialUTGConfigJson && !haveFullUTGConfigJson)
                {
                    // This is the case for LIGHTS-OUT-UI where the profile is attached to the Account
                    // and the device ID has been properly COLLATED into the Profile during install

                    // If machine info was loaded from disk, we can NOT support the UI lights out flow
                    // because we will have no device settings
                    if (VerificationCodeLoadedFromDisk && MachineInfoLoadedFromDisk)
                    {
                        errorMessage = "Machine info and verification code was loaded from disk for a lights out " +
                            "install. But this installation manifest has a profile with one or more devices. As of " +
                            "now this is not supported because machine info does not contain device config info.";
                        Logger.Error(errorMessage);
                        throw new InvalidOperationException(errorMessage);
                    }

                    // deviceConfig is read dynamically from the profile config. At most one device
                    // is allowed; a profile with 2 devices throws, and the message reports the
                    // count.
                    var deviceConfig = GetValueOrDefault<object>(profile.Config, "deviceConfig");
                    if (deviceConfig != null && deviceConfig.device.Count > 1)
                    {
                        errorMessage = $"The silent installation mode only allows the use of profiles with a maximum of " +
                            $"1 device configured. Profile \"{profile.Name}\" (ID {profile.Id}) has {deviceConfig.device.Count} devices.";
                        Logger.Error(errorMessage);
                        throw new Exception(errorMessage);
                    }

                    foreach (var device in deviceConfig.device)
                    {
                        // A serial of 0 or less is not written, so the device keeps whatever
                        // sourceSerialNumber the profile already had.
                        if (sourceSerial > 0)
                        {
                            device.sourceSerialNumber = sourceSerial;
                        }
                        else
                        {
                            errorMessage = "Source serial was not provided. Not adding source serial number to device settings.";
                            Logger.Info(errorMessage);
                        }

                        // The TID is assigned on every device even if the option was empty,
                        // overwriting any profile value.
                        device.terminalList = apiTid;
                    }

                    // Write Config.JSON file after updating the in memory object with the new device settings.
                    installerRuntime.StoreDeviceConfigurations(componentConfigFilePath, profile.Config.deviceConfig.device, profile);

                } else if (havePartialUTGConfigJson | haveFullUTGConfigJson)
                {
                    // Check for sourceSerialNumber and terminalList in each of the devices in the config.
                    // If any device configuration is missing either of them, fail the installation because
                    // this means that the local profile has NOT been collated into the config.JSON for the UTG yet.

                    try
                    {
                        // The profile is non-null here, because the no-profile case with config
                        // JSON exited earlier. This branch only validates devices and then writes
                        // the merged config.
                        Logger.Info(
                            $"Checking for devices in the deviceConfig section for this UTG's config. Verifying " +
                            $"that each device in the deviceConfig.device array has a sourceSerialNumber and " +
                            $"terminalList (API Tid).");

                        var deviceConfig = GetValueOrDefault<object>(profile.Config, "deviceConfig");
                        // A deviceConfig with zero devices skips validation and goes straight to
                        // writing the config file.
                        if (deviceConfig != null && deviceConfig.device.Count > 0)
                        {
                            var missingDeviceAttributes = false;
                            foreach (var device in deviceConfig.device)
                            {
                                try
                                {
                                    // Any exception while reading or testing these two properties
                                    // on the dynamic device is counted as a missing attribute, not
                                    // as a failure of the whole check.
                                    if (string.IsNullOrWhiteSpace(device.sourceSerialNumber) ||
                                        string.IsNullOrWhiteSpace(device.terminalList))
                                    {
                                        missingDeviceAttributes = true;
                                        Logger.Error($"Found a device that does not have sourceSerialNumber or terminalList set. Device JSON: {JsonConvert.SerializeObject(device)}");
                                    }
                                }
                                catch (Exception)
                                {
                                    missingDeviceAttributes = true;
                                    Logger.Error($"Found a device that could not be checked for the presence of " +
                                            $"sourceSerialNumber or terminalList. This indicates those JSON properties " +
                                            $"are likely missing form the device. Device JSON: {JsonConvert.SerializeObject(device)}");
                                }
                            }
                            // The process exits only after every device has been checked, so the
                            // log lists each faulty device before exit code -1.
                            if (missingDeviceAttributes)
                            {
                                Logger.Error($"Unable to complete silent install because the provided " +
                                    $"UTG config and partial_config.json or " +
                                    $"full_config.json files are missing either" +
                                    $" sourceSerialNumber or terminalList for one or more devices.");
                                Environment.Exit(-1);
                            }
                        }
                    }
                    catch (RuntimeBinderException)
                    {
                        Logger.Warn("No devices were found on the config for this UTG. If this is incorrect, check the profile and or the partial_config.json or full_config.json files.");
                    }
                    catch (NullReferenceException)
                    {
                        Logger.Warn("No devices were found on the config for this UTG. If this is incorrect, check the profile and or the partial_config.json or full_config.json files.");
                    }

                    // Write Config.JSON file from the profile's merged config
                    string mergedConfigJson = JsonConvert.SerializeObject(profile.Config);
                    // The config is written whether or not any devices were found, using the
                    // profile config after the earlier merge or override.
                    InstallerRuntime.WriteConfigFile(componentConfigFilePath, mergedConfigJson);
                }

                // Include runner environment variables for the heartbeat event
                var runnerParameters = new Dictionary<string, string>
                {
                    { "base64EncodedMasterKeyPublicKey", MasterKeyPublicKey },
                    { "sentryIoEnvironment", "production" }
                };

                // Run UTG and Agent Runner
                var runResult = installerRuntime.RunInstallation(installation, runnerParameters);
                // A null result or a false Result is logged and sent to Sentry with the log file
                // but not thrown, so the method returns normally after a failed run.
                if (runResult?.Result != true)
                {
                    errorMessage = "Running the UTG and agent installation step failed. Error: " + runResult?.Message;
                    SentryLogger.CaptureMessage(errorMessage, LogFilePath);
                    Logger.Error(errorMessage);
                }
                else
                {
                    Logger.Info("Installation of UTG and Command Center Agent completed successfully. Please verify that both " +
                        "the UTG and Agent are started correctly as Windows services.");
                }
            }
            catch (Exception exception)
            {
                // Each exception that reaches here, including those already captured by the inner
                // catches, is captured once more with the log file and rethrown unchanged.
                SentryLogger.CaptureException(exception, LogFilePath);
                Logger.Error($"Installation failed. Final error message: {exception.Message}");
                throw;
            }
        }
    }
}
