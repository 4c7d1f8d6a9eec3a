/*
 * Installs the agent and, depending on the installation manifest, a UTG component and a bridge
 * component on the host, as one long sequence where each stage must succeed before the next one
 * runs. RunInstallation first reads and checks the manifest values, then removes old backups and
 * checks the installation's signature against a master key from installationData. After that it
 * downloads, verifies and unpacks files and swaps the existing agent service for the new one.
 * Helpers in the same partial class carry out steps such as backup cleanup, file verification, UTG
 * and bridge setup and service start. Any failure stops the run with Result false and a message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Policy;
using System.ServiceProcess;
using System.Threading;
using Newtonsoft.Json;
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Types;
using Telsarel.Libraries.Utilities;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Installer
{
    public partial class InstallerRuntime
    {

        #region Runtime

        /// <summary>
        ///     Installs a proposed installation on the host's Windows operating system.
        /// </summary>
        /// <param name="installation"></param>
        /// <returns></returns>
        public ResultWithMessage<bool> RunInstallation(Installation installation, Dictionary<string, string> installationData)
        {
            // Works as a fixed pipeline in which each region returns early on failure, so later
            // regions can rely on earlier ones. The UTG installer is downloaded before the old
            // agent is removed, the agent is unpacked before the UTG installer runs, and the
            // bridge component is installed only after the new agent service is running. An early
            // return leaves the host in whatever state the steps before it produced.
            Logger.Info("Begin");
            // The result starts as a failure, and only the final success path sets it to true.
            // Each early return also sets Message, and the finally block logs the result for every
            // exit, early returns included.
            ResultWithMessage<bool> result = new ResultWithMessage<bool>() {Result = false};
            string msg = null;
            try
            {

                #region Installation Parameters

                // Get installation parameters from the manifest
                string agentInstallationDirectory = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "agent.installLocation");
                // This full executable path is used later both to run the agent's command-line
                // setup and to register the Windows service, so the manifest's install location
                // must be the folder that the extracted zip places agent.exe in.
                string agentInstallationPath = Path.Combine(agentInstallationDirectory, "agent.exe");
                Logger.Info($"{nameof(agentInstallationDirectory)}={agentInstallationDirectory}");

                // Validate agent installation directory
                if (string.IsNullOrWhiteSpace(agentInstallationDirectory))
                {
                    msg = "The agent install location is null or whitespace.";
                    Logger.Error(msg);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                // Get agent download parameters
                string agentDownloadUri = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "agent.downloadLocation");
                Logger.Info($"{nameof(agentDownloadUri)}={agentDownloadUri}");

                // Validate agent download parameters
                if (string.IsNullOrWhiteSpace(agentDownloadUri))
                {
                    msg = "The agent download location is null or whitespace.";
                    Logger.Error(msg);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                // Get parameter indicating whether a component needs to be installed
                bool componentRunInstall = DynamicHelper.GetValueOrDefault<bool>(installation.Manifest, "components[0].runInstall");
                Logger.Info($"{nameof(componentRunInstall)}={componentRunInstall}");

                // Get top-level component type
                int componentTypeId = DynamicHelper.GetValueOrDefault<int>(installation.Manifest, "components[0].Type");
                Logger.Info($"{nameof(componentTypeId)}={componentTypeId}");

                // Validate that the component type is a valid integer value for the enum
                ComponentType componentType;
                // Enum.TryParse accepts any numeric string, even one that matches no member. A
                // manifest value such as 99 therefore gets past this check and is rejected only by
                // the IsDefined check below.
                if (!Enum.TryParse(componentTypeId.ToString(), out componentType))
                {
                    // Validate TryParse
                    msg = $"Component.Type ({componentTypeId}) must be a valid {nameof(ComponentType)} value.";
                    Logger.Error(msg);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }
                // IsDefined is the check that limits componentType to declared members, so the
                // comparisons with ComponentType.Utg later in the method only ever see valid
                // values.
                if (!Enum.IsDefined(typeof(ComponentType), componentType))
                {
                    // Validate IsDefined
                    msg = $"Component.Type ({componentTypeId}) must be a valid {nameof(ComponentType)} value.";
                    Logger.Error(msg);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }
                Logger.Info($"{nameof(componentType)}={componentType}");


                // componentDownloadUri and componentSetupFileLocation keep their empty defaults
                // unless the New branch sets them. This is why the UTG download below is guarded
                // by the same runInstall and Utg test as the code that fills in the URI.
                string componentDownloadUri = string.Empty;
                string componentInstallationDirectory;
                string componentSetupFileLocation = string.Empty;

                // Only New and Existing installations are accepted. Each one reads the component
                // directory from a different manifest key (InstallLocationRoot versus
                // installLocation), and any other type ends the run here.
                if (installation.Type == InstallationType.New)
                {
                    // The download URI is needed only when this run will install the UTG itself.
                    // For a New installation that does not set runInstall, or whose component is
                    // not a UTG, it stays empty and is never used.
                    if (componentRunInstall && componentType == ComponentType.Utg)
                    {
                        // A non-blank InstallationOptions.UtgDownloadUri takes priority over the
                        // manifest's components[0].downloadLocation. The manifest value is used
                        // only when the option is null, empty or whitespace.
                        if (string.IsNullOrWhiteSpace(InstallationOptions.UtgDownloadUri))
                        {
                            componentDownloadUri = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "components[0].downloadLocation");
                            Logger.Info(
                                "InstallationOptions.UtgDownloadUri is null or empty. Using default value for componentDownloadUri={0}", new object[] {componentDownloadUri});
                        }
                        else
                        {
                            componentDownloadUri = InstallationOptions.UtgDownloadUri;
                            Logger.Info(
                                "Using explicit InstallationOptions.UtgDownloadUri for componentDownloadUri={0}", new object[] {componentDownloadUri});
                        }

                        Logger.Info($"{nameof(componentDownloadUri)}={componentDownloadUri}");

                        // Validate UTG download parameters
                        if (string.IsNullOrWhiteSpace(componentDownloadUri))
                        {
                            msg = "The UTG download location is null or whitespace.";
                            Logger.Error(msg);
                            result.Result = false;
                            result.Message = msg;
                            return result;
                        }
                    }

                    // Get UTG root directory parameters
                    componentInstallationDirectory = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "components[0].InstallLocationRoot");
                    // For New installations this root directory is where utg2setup.exe is
                    // downloaded later and where the UTG installer is run from.
                    Logger.Info($"{nameof(componentInstallationDirectory)}={componentInstallationDirectory}");

                    // Get UTG root setup parameters
                    componentSetupFileLocation = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "components[0].InstallLocationRoot");
                    Logger.Info($"{nameof(componentSetupFileLocation)}={componentSetupFileLocation}");

                    // Validate component setup file location
                    if (string.IsNullOrWhiteSpace(componentSetupFileLocation))
                    {
                        msg = "The component setup file location is null or whitespace.";
                        Logger.Error(msg);
                        result.Result = false;
                        result.Message = msg;
                        return result;
                    }
                }
                else if (installation.Type == InstallationType.Existing)
                {
                    // Get UTG root directory parameters
                    componentInstallationDirectory = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "components[0].installLocation");
                    // For Existing installations no setup file location is read. The version check
                    // later looks for utg2.exe directly in this directory instead.
                    Logger.Info($"{nameof(componentInstallationDirectory)}={componentInstallationDirectory}");
                }
                else
                {
                    // Validate installation type
                    msg = $"Installation type {installation.Type} is not supported.";
                    Logger.Error(msg);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                // This check covers both branches, so every later Path.Combine on
                // componentInstallationDirectory receives a non-blank directory.
                if (string.IsNullOrWhiteSpace(componentInstallationDirectory))
                {
                    // Validate component directory
                    msg = "The component installation directory is null or whitespace.";
                    Logger.Error(msg);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                // Check for and delete old agent & utg backup directories
                var backupDeleteRes = CleanupBackupDirectories(ref installation);

                // Report backup delete result & exit
                if (!backupDeleteRes.result) { return backupDeleteRes.reason; }
                #endregion

                #region Installation Verification Setup

                // Get master signing keys
                List<SigningKey> signingKeys;
                // Only one signing key is built here, marked active, from the base64 public key
                // passed in installationData. GetSigningKeys expands it into the list that every
                // later VerifyInstallationFile call checks against.
                try
                {
                    // The dictionary indexer throws KeyNotFoundException when the entry is
                    // missing. The catch below turns that into the failure message about the
                    // signing keys, so the run never continues without keys.
                    string base64EncodedMasterKeyPublicKey = installationData["base64EncodedMasterKeyPublicKey"];
                    SigningKey signingKey = new SigningKey { Active = true, PublicKey = base64EncodedMasterKeyPublicKey };
                    signingKeys = GetSigningKeys(signingKey);
                }
                catch (Exception e)
                {
                    SentryLogger.CaptureException(e);
                    msg = "The installation signing keys could not be retrieved";
                    Logger.Error(msg, e);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                // Validate installation file signature
                try
                {
                    // The signature is checked before any file is deleted or downloaded. An
                    // invalid installation therefore leaves the host unchanged apart from the
                    // backup cleanup above. A false return and an exception are reported with
                    // different messages.
                    if (!IsInstallationSignatureValid(installation, signingKeys))
                    {
                        msg = "The installation signature is not valid according to the installation's verification data.";
                        Logger.Error(msg);
                        result.Result = false;
                        result.Message = msg;
                        return result;
                    }
                }
                catch (Exception e)
                {
                    msg = "An exception occurred while trying to verify the installation signature.";
                    SentryLogger.CaptureException(new Exception(msg, e));
                    Logger.Error(msg, e);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                #endregion

                #region Optional UTG Install

                // This is the first of two UTG blocks with the same condition. This block only
                // downloads and verifies the installer, and the one after the bridge settings
                // actually runs it once the agent files are in place.
                if (componentRunInstall && componentType == ComponentType.Utg)
                {
                    // Begin downloading the UTG installation file as soon as possible since it takes a while to download

                    // Download utg installation file
                    string utgInstallerFileName = "utg2setup.exe";
                    // This file name must match the name the download produces, because both the
                    // verification here and the New-installation version check look for
                    // utg2setup.exe in this directory.
                    string utgInstallerPath = Path.Combine(componentInstallationDirectory, utgInstallerFileName);

                    // First try to delete the installer file if it already exists
                    // This will be unsuccessful if the MSI Installer is in progress and it will cause the
                    // installation to fail - but it's better than the installation taking an unnecessarily long time 
                    // due to re-downloading the file
                    try
                    {
                        // If a leftover installer cannot be deleted, the run only logs a warning
                        // and goes on. The download that follows then has to deal with the
                        // existing file.
                        if (File.Exists(utgInstallerPath))
                        {
                            File.Delete(utgInstallerPath);
                        }
                    }
                    catch (Exception e)
                    {
                        msg = $"Utg setup file {utgInstallerPath} exists, but unable to delete. This may block installation.";
                        SentryLogger.CaptureException(new Exception(msg, e));
                        Logger.Warn(msg, e);
                    }

                    // Download file
                    if (!FileHelper.DownloadFile(componentDownloadUri, componentInstallationDirectory))
                    {
                        // A failed download stops the run before the old agent service is touched,
                        // so the existing agent stays installed and running.
                        msg = "The UTG installer failed to download.";
                        SentryLogger.CaptureMessage(msg);
                        Logger.Error(msg);
                        result.Result = false;
                        result.Message = msg;
                        return result;
                    }

                    // Verify the UTG installer
                    if (!InstallationOptions.UtgDownloadUriOverride)
                    {
                        // The installer's signature is checked only when
                        // InstallationOptions.UtgDownloadUriOverride is false.
                        // VerifyInstallationFile returns a flag together with a ready-made failure
                        // result, and that result is returned unchanged.
                        var vres = VerifyInstallationFile(utgInstallerPath, "Utg Installer", signingKeys);
                        if (!vres.result) { return vres.reason; }
                    }
                }

                #endregion

                #region Verify UTG Version

                // Retrieve installer version
                string installerVersion = string.Empty;
                // installerVersion stays empty for components that are not UTG. The empty string
                // is still written as softwareVersion to the components file below.
                if (componentType == ComponentType.Utg)
                {
                    string utgFilePath = String.Empty;

                    // An Existing installation reads the version from the installed utg2.exe,
                    // while a New one reads it from the downloaded or already present
                    // utg2setup.exe in the setup location.
                    if (installation.Type == InstallationType.Existing)
                    {
                        utgFilePath = Path.Combine(componentInstallationDirectory, "utg2.exe");
                    }
                    else if(installation.Type == InstallationType.New)
                    {
                        utgFilePath = Path.Combine(componentSetupFileLocation, "utg2setup.exe");
                    }

                    try
                    {
                        // If the file is missing or has no readable version and GetFileVersion
                        // throws, the catch ends the run with a message that names the path it
                        // tried.
                        installerVersion = FileHelper.GetFileVersion(utgFilePath);
                    }
                    catch (Exception e)
                    {
                        msg = $"The file version could not be retrieved from the UTG located at {utgFilePath}.";
                        SentryLogger.CaptureException(new Exception(msg, e));
                        Logger.Error(msg, e);
                        result.Result = false;
                        result.Message = msg;
                        return result;
                    }

                    // Validate installer version
                    if (string.CompareOrdinal(MinimumRequiredUtgVersion, installerVersion) > 0)
                    {
                        msg = $"Your UTG version ({installerVersion}) does not meet the minimum requirements (4.7.0.3011) and needs to be upgraded first. Please contact Telsarel to upgrade your UTG before proceeding with the installation.";
                        Logger.Error(msg);
                        result.Result = false;
                        result.Message = msg;
                        return result;
                    }
                }

                // Update (create) components file software version attributes
                Dictionary<string, string> attributes = new Dictionary<string, string>
                {
                    {"softwareVersion", installerVersion}
                };
                try
                {
                    // The softwareVersion attribute is written to the agent installation directory
                    // before the old agent files are deleted.
                    UpdateComponentsFile(agentInstallationDirectory, attributes);
                }
                catch (Exception e)
                {
                    msg = "The components file could not be updated with the component Attributes.";
                    SentryLogger.CaptureException(new Exception(msg, e));
                    Logger.Error(msg, e);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                #endregion

                #region Uninstall agent service

                // Disable the Windows Agent service if it is already installed
                bool isWindowsServiceInstalled;
                try
                {
                    // The service name checked here is the same one that is uninstalled below and
                    // reinstalled later. Although the message is logged as a warning, failing to
                    // query the service still ends the run.
                    isWindowsServiceInstalled = ExternalProcessHelper.IsWindowsServiceInstalled("Shift4WelbetorAgent");
                }
                catch (Exception e)
                {
                    msg = "Could not determine if Shift4WelbetorAgent is installed as a Windows Service. This error may result in a failed installation.";
                    SentryLogger.CaptureException(new Exception(msg, e));
                    Logger.Warn(msg, e);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }
                if (isWindowsServiceInstalled)
                {
                    // Uninstall Windows service
                    if (!ExternalProcessHelper.UninstallWindowsService("Shift4WelbetorAgent"))
                    {
                        // A failed uninstall stops the run before any agent files are deleted,
                        // because deleting files that the service still uses could fail or leave
                        // it broken.
                        msg = "The agent Windows service was not able to be uninstalled.";
                        Logger.Error(msg);
                        result.Result = false;
                        result.Message = msg;
                        return result;
                    }

                    // This gives the removed service ten seconds before the next step deletes the
                    // files in its installation directory. The wait is skipped when no service was
                    // installed.
                    Thread.Sleep(10000);
                }

                #endregion

                #region Remove previous agent files (after uninstalling agent service)

                // Check for previous agent files
                bool isAgentExeFilePresent;
                try
                {
                    // A present agent.exe is taken as the sign of an earlier install, so the
                    // directory is cleared only then. In a fresh, empty directory nothing is
                    // deleted.
                    isAgentExeFilePresent = IsFilePresent(agentInstallationDirectory, "agent.exe");
                }
                catch (Exception e)
                {
                    msg = $"Could not determine if file agent.exe is present in the location {agentInstallationDirectory}.";
                    SentryLogger.CaptureException(new Exception(msg, e));
                    Logger.Error(msg, e);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }
                if (isAgentExeFilePresent)
                {
                    // Delete existing files in the install location directory, but retain the components.json and config.json files
                    List<string> deleteIgnoreFileNames = new List<string>{"components.json", "config.json"};
                    // components.json and config.json survive the cleanup, so settings written
                    // earlier stay in place while the new agent files replace the rest.
                    Logger.Info($"Deleting all files in directory {agentInstallationDirectory}. Excluding: {string.Join(",", deleteIgnoreFileNames)}");
                    // The helper reports failure as false rather than throwing, and that stops the
                    // run before any new agent file is downloaded.
                    if (!FileHelper.DeleteAllFilesInDirectory(agentInstallationDirectory, deleteIgnoreFileNames))
                    {
                        msg = "Unable to delete existing agent files.";
                        Logger.Error(msg);
                        result.Result = false;
                        result.Message = msg;
                        return result;
                    }
                }

                #endregion

                #region Install Agent

                // Ensure the agent installation zip file does not exist
                string agentZipPath = Path.Combine(agentInstallationDirectory, "agent.zip");
                try
                {
                    // A stale agent.zip is removed so that the download and verification below
                    // handle only the newly fetched file. If the delete fails, the run only logs a
                    // warning.
                    if (File.Exists(agentZipPath))
                    {
                        File.Delete(agentZipPath);
                    }
                }
                catch (Exception e)
                {
                    msg = $"Agent.zip file {agentZipPath} exists, but unable to delete. This may block installation.";
                    SentryLogger.CaptureException(new Exception(msg, e));
                    Logger.Warn(msg, e);
                }

                // Download the installation file

                bool fileDownloaded = FileHelper.DownloadFile(agentDownloadUri, agentInstallationDirectory);
                // By this point the old agent service and files are already gone, so failing here
                // leaves the host with no working agent.
                if (!fileDownloaded)
                {
                    msg = $"Could not download file from {agentDownloadUri} to location {agentInstallationDirectory}.";
                    SentryLogger.CaptureMessage(msg);
                    Logger.Error(msg);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                // Verify the agent zip file
                var vres2 = VerifyInstallationFile(agentZipPath, "Agent Zip", signingKeys);
                // Verification expects the download to be saved as agent.zip in the install
                // directory. The zip is only extracted after its signature passes.
                if (!vres2.result) { return vres2.reason; }

                // Extract the agent zip file
                try
                {
                    // Extraction writes into the same directory that held the old files, which
                    // puts agent.exe at agentInstallationPath for the commands that follow.
                    ExtractZipFile(agentZipPath, agentInstallationDirectory);
                }
                catch (Exception e)
                {
                    msg = $"Could not extract file from {agentZipPath} to location {agentInstallationDirectory}.";
                    SentryLogger.CaptureException(new Exception(msg, e));
                    Logger.Error(msg, e);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                #endregion

                #region Parse Micros Bridge settings

                // These defaults mean that a manifest without a microsBridge section, or with its
                // flag unset, skips every bridge step later in the method.
                bool installMicrosBridge = false;
                string microsInstallLocation = "";
                string microsBridgeInstallLocation = "";
                string installerDownloadUri = "";
                string includeFileDownloadUri = "";
                // The bridge installer and include file are both downloaded to this one fixed
                // directory, and both are later looked up there by file name.
                string microsBridgeFileDownloadDir = AgentInstallerHelper.MicrosBridgeInstallationDirectory;

                msg = "Attempting to parse the installation manifest to look for MicrosBridge settings.";
                Logger.Info(msg);

                // When the flag is true, each of the four bridge settings must be non-blank. The
                // first blank one ends the run with a message that names that setting.
                try
                {

                    // Attempt to get the MicrosBridge object from the installation manifest JSON
                    dynamic microsBridgeObj = DynamicHelper.GetValueOrDefault<object>(installation.Manifest, "microsBridge");

                    // Validate object exists
                    if (microsBridgeObj != null)
                    {
                        // This runs only when the microsBridge section exists. installMicrosBridge
                        // is then read from inside that section and not from the manifest root.
                        msg = "MicrosBridge settings found. Parsing the settings.";
                        Logger.Info(msg);

                        // Set install flag
                        installMicrosBridge = DynamicHelper.GetValueOrDefault<bool>(microsBridgeObj, "installMicrosBridge");

                        // Parse the additional values if the install flag is "true"
                        if (installMicrosBridge)
                        {
                            // The values read below are kept in locals outside this try block,
                            // because the download, install and copy steps much later in the
                            // method use them.
                            msg = "Micros Bridge install flag is set to true. Parsing the remaining Micros Bridge settings.";
                            Logger.Info(msg);

                            // Micros Install Location
                            microsInstallLocation =
                                DynamicHelper.GetValueOrDefault<string>(microsBridgeObj, "microsInstallLocation");
                            // A blank Micros install location stops the run here, before anything
                            // is downloaded for the bridge.
                            if (string.IsNullOrWhiteSpace(microsInstallLocation))
                            {
                                msg =
                                    "The Micros install location specified in the Micros Bridge settings section is null or whitespace.";
                                Logger.Info(msg);

                                result.Result = false;
                                result.Message = msg;
                                return result;
                            }

                            Logger.Info("Micros install location: " + microsInstallLocation);


                            // Micros Bridge Install Location
                            microsBridgeInstallLocation = DynamicHelper.GetValueOrDefault<string>(microsBridgeObj,
                                "microsBridgeInstallLocation");
                            // The bridge install location is where the bridge installer is told to
                            // install. It is also the fallback target for the include file when
                            // the Micros directory does not exist.
                            if (string.IsNullOrWhiteSpace(microsBridgeInstallLocation))
                            {
                                msg =
                                    "The Micros Bridge install location specified in the Micros Bridge settings section is null or whitespace.";
                                Logger.Info(msg);
                                result.Result = false;
                                result.Message = msg;
                                return result;
                            }

                            Logger.Info("Micros Bridge install location: " + microsBridgeInstallLocation);

                            // Installer Download URI
                            installerDownloadUri =
                                DynamicHelper.GetValueOrDefault<string>(microsBridgeObj, "installerDownloadUri");
                            // The installer URI is used twice: to download the installer, and
                            // later to work out the installer's file name from the URI path.
                            if (string.IsNullOrWhiteSpace(installerDownloadUri))
                            {
                                msg =
                                    "The Micros Bridge installer download URI specified in the Micros Bridge settings section is null or whitespace.";
                                Logger.Info(msg);
                                result.Result = false;
                                result.Message = msg;
                                return result;
                            }

                            Logger.Info("Micros Bridge installer download URI: " + installerDownloadUri);


                            // Include File Download URI
                            includeFileDownloadUri =
                                DynamicHelper.GetValueOrDefault<string>(microsBridgeObj, "includeFileDownloadUri");
                            // The include file has a fixed name later (shift4include.isl), so this
                            // URI must serve a file with that name.
                            if (string.IsNullOrWhiteSpace(includeFileDownloadUri))
                            {
                                msg =
                                    "The Micros Bridge include file download URI specified in the Micros Bridge settings section is null or whitespace.";
                                Logger.Info(msg);
                                result.Result = false;
                                result.Message = msg;
                                return result;
                            }

                            Logger.Info("Micros Bridge include file download URI: " + includeFileDownloadUri);
                        }
                        else
                        {
                            // No settings
                            msg =
                                "Micros Bridge install flag is not set to true. Skipping the rest of the Micros Bridge parsing.";
                            // A section whose flag is false or missing is logged and skipped, not
                            // treated as an error.
                            Logger.Info(msg);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors thrown while reading the dynamic manifest values, such as a failed
                    // conversion to bool or string, end up here and stop the run.
                    msg =
                        "An error occurred while parsing the Micros Bridge settings in the installation manifest. See previous error messages for more details.";
                    SentryLogger.CaptureException(new Exception(msg, e));
                    Logger.Error(msg, e);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                #endregion

                #region Download Micros Bridge Files

                // Both bridge files are downloaded before the agent is started, so a download
                // failure stops the run before the new service is installed.
                if (installMicrosBridge)
                {
                    // Download Micros Bridge installer
                    Logger.Info("Downloading Micros Bridge installer file to " + microsBridgeFileDownloadDir);
                    // The download helper reports failure as false and does not throw, so each of
                    // the two downloads has its own message naming its URI and target directory.
                    bool bridgeDownloaded = FileHelper.DownloadFile(installerDownloadUri, microsBridgeFileDownloadDir);
                    if (!bridgeDownloaded)
                    {
                        msg = "The Micros Bridge installer could not be downloaded from " + installerDownloadUri +
                              " to " + microsBridgeFileDownloadDir + ".";
                        SentryLogger.CaptureMessage(msg);
                        Logger.Error(msg);
                        result.Result = false;
                        result.Message = msg;
                        return result;
                    }

                    // Download Micros Bridge Include file
                    Logger.Info("Downloading Micros Bridge include file to " + microsBridgeFileDownloadDir);
                    // The include file goes to the same directory as the installer, and later
                    // verification and copying expect it to be there as shift4include.isl.
                    bool includeDownloaded = FileHelper.DownloadFile(includeFileDownloadUri, microsBridgeFileDownloadDir);
                    if (!includeDownloaded)
                    {
                        msg = "The Micros Bridge include file could not be downloaded from " + includeFileDownloadUri +
                              " to " + microsBridgeFileDownloadDir + ".";
                        SentryLogger.CaptureMessage(msg);
                        Logger.Error(msg);
                        result.Result = false;
                        result.Message = msg;
                        return result;
                    }
                }

                #endregion

                #region Create MS RSA Key Container (Agent)

                // Create RSA key pair
                if (DynamicHelper.GetValueOrDefault<bool>(installation.Manifest, "machine.createKeyContainer"))
                {
                    // The key container is created only when the manifest's
                    // machine.createKeyContainer is true and no container with that name exists
                    // yet. A repeated run therefore keeps the existing container.
                    if (!KeyContainerExists(AgentKeyContainerName))
                    {
                        CreateKeyContainer(AgentKeyContainerName, 1024);
                    }
                }

                #endregion

                #region Optional UTG Install

                // The UTG installer is run only after the agent is extracted. It uses the
                // utg2setup.exe that was downloaded and verified earlier in the
                // componentInstallationDirectory.
                if (componentRunInstall && componentType == ComponentType.Utg)
                {
                    try
                    {
                        // A false return and an exception are kept apart. An exception adds its
                        // own message to the failure text.
                        bool utgInstalled = InstallNewUtg(componentInstallationDirectory);
                        if (!utgInstalled)
                        {
                            msg = "The UTG installer failed.";
                            Logger.Error(msg);
                            result.Result = false;
                            result.Message = msg;
                            return result;
                        }
                    }
                    catch (Exception e)
                    {
                        msg = "The utg installer failed. " + e.Message;
                        SentryLogger.CaptureException(new Exception(msg, e));
                        Logger.Error(msg, e);
                        result.Result = false;
                        result.Message = msg;
                        return result;
                    }
                }


                #endregion


                #region Delete Agent State Repository

                try
                {
                    // The agent's state repository is cleared before the new agent runs for the
                    // first time, so the install command runs without earlier state on disk.
                    DeleteAgentStateRepository();
                }
                catch (Exception e)
                {
                    msg = "There was a problem deleting the agent state repo files. " + e.Message;
                    SentryLogger.CaptureException(new Exception(msg, e));
                    Logger.Error(msg, e);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                #endregion

                #region Start Agent

                // Run the Agent executable with the appropriate arguments

                bool agentExecutionResult;
                try
                {

                    // Set the sentry.io environment config setting
                    string agentPollingEndpointCommand = "--create-config-setting \"Agent:SentryIoEnvironment\" --config-setting-value \"" + installationData["sentryIoEnvironment"] + "\"";
                    // This first call passes only the error-reporting environment from
                    // installationData to the new agent as a config setting. A missing
                    // sentryIoEnvironment entry throws KeyNotFoundException, and the catch below
                    // turns it into a failure.
                    bool agentPollingEndpointCommandExecutionResult = ExternalProcessHelper.RunAndWaitForExit(agentInstallationPath,
                        agentPollingEndpointCommand, AgentInstallTimeout, true);

                    // Continue with the installation even on failure
                    if (!agentPollingEndpointCommandExecutionResult)
                    {
                        // A failed config-setting call is only logged and reported, and the
                        // install command still runs.
                        msg = "The agent executable failed when setting the sentry.io environment config setting... Will try the remainder of the agent install...";
                        Logger.Error(msg);
                        SentryLogger.CaptureMessage(msg);
                    }                    
                    
                    // Run the Agent install/upgrade
                    agentExecutionResult = false;
                    // The API key is fetched inside this try, so a failure to get it is reported
                    // through the same catch as the agent commands.
                    var apiKey = GetAwsApiKey();
                    // The install or upgrade arguments are built from the installation together
                    // with the key. Only the executable's exit result decides success.
                    string agentCommand = GetAgentCommandLineArguments(installation, apiKey);
                    // This uses the same timeout as the config-setting call. The value returned
                    // here is the only one that decides whether the run continues.
                    agentExecutionResult = ExternalProcessHelper.RunAndWaitForExit(agentInstallationPath,
                        agentCommand, AgentInstallTimeout, true);
                }
                catch (Exception e)
                {
                    msg = "A problem occurred while running the agent executable. " + e.Message;
                    SentryLogger.CaptureException(new Exception(msg, e));
                    Logger.Error(msg, e);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                // Validate the execution result from the Agent executable
                if (!agentExecutionResult)
                {
                    // A failed agent command stops the run before the Windows service is
                    // registered, so the new files are left in place with no service pointing at
                    // them.
                    msg = "The agent executable was not able to run successfully.";
                    Logger.Error(msg);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                #endregion

                #region Install Agent Service

                // Install the Windows service
                try
                {
                    // The service is registered against agentInstallationPath, under the same name
                    // that was checked and uninstalled earlier.
                    ExternalProcessHelper.InstallWindowsService(agentInstallationPath, "Shift4WelbetorAgent", "Telsarel Welbetor Agent");
                }
                catch (Exception e)
                {
                    msg = "A problem occurred installing the Windows Service Shift4WelbetorAgent. " + e.Message;
                    SentryLogger.CaptureException(new Exception(msg, e));
                    Logger.Error(msg, e);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }

                // Start the Windows service
                try
                {
                    // A start failure ends the run with a failure result, even though the service
                    // has already been registered.
                    StartWindowsService("Shift4WelbetorAgent");
                }
                catch (Exception e)
                {
                    msg = "A problem occurred starting the Agent Service. " + e.Message;
                    SentryLogger.CaptureException(new Exception(msg, e));
                    Logger.Error(msg, e);
                    result.Result = false;
                    result.Message = msg;
                    return result;
                }
                #endregion

                #region Install Micros Bridge

                // Bridge installation runs only after the agent service has started. A failure
                // here still leaves the agent in place and running.
                if (installMicrosBridge)
                {
                    // Verify the Micros Bridge installer
                    string microsBridgeInstallerFileName = Path.GetFileName(new Uri(installerDownloadUri).LocalPath);
                    // The installer's file name comes from the last segment of the download URI's
                    // path. For example, a URI whose path ends in /files/setup.msi gives setup.msi
                    // in the download directory.
                    string microsBridgeInstallerPath = Path.Combine(microsBridgeFileDownloadDir, microsBridgeInstallerFileName);
                    // The bridge installer's signature is checked just before it runs and not
                    // right after download. Any failure returns the prepared result unchanged.
                    var vres3 = VerifyInstallationFile(microsBridgeInstallerPath, "Micros Bridge Installer", signingKeys);
                    if (!vres3.result) { return vres3.reason; }

                    // Run the Micros Bridge installer
                    Logger.Info("Executing the Micros Bridge installer located in " + microsBridgeFileDownloadDir +
                                " (full path=" + microsBridgeInstallerPath + "). Micros Bridge install location: " +
                                microsBridgeInstallLocation);
                    // The download directory, the verified installer path and the chosen install
                    // location are all passed to the helper. A false return stops the run before
                    // the include file is handled.
                    if (!InstallMicrosBridge(microsBridgeFileDownloadDir, microsBridgeInstallerPath, microsBridgeInstallLocation))
                    {
                        msg = "An error occurred while installing the Micros Bridge MSI file.";
                        Logger.Warn(msg);
                        result.Result = false;
                        result.Message = msg;
                        return result;
                    }

                    // This directory decides where the include file is copied. Its absence is
                    // handled by the fallback below and is not an error.
                    string microsInstallDirectory = Path.Combine(microsInstallLocation, MicrosBridgeHelper.MicrosInstallLocationPathFragment);
                    Logger.Info("Checking if Micros install directory exists: " + microsInstallDirectory);

                    // Verify the Micros Bridge include file
                    string includeFilePath = Path.Combine(microsBridgeFileDownloadDir, "shift4include.isl");
                    // The include file is verified from the download directory before it is copied
                    // to either target.
                    var vres4 = VerifyInstallationFile(includeFilePath, "Micros Bridge Include", signingKeys);
                    if (!vres4.result) { return vres4.reason; }

                    // Copy the include file to the Micros install directory, or to the Micros Bridge install directory if it does not exist
                    if (Directory.Exists(microsInstallDirectory))
                    {
                        Logger.Info("Micros install directory exists - using default Micros install directory (" + microsInstallDirectory + ").");
                        Logger.Info("Copying include file (shift4include.isl) from " + microsBridgeFileDownloadDir + " to " + microsInstallDirectory);
                        // If the Micros directory exists, the include file is copied there and
                        // overwrites any existing copy. Otherwise it goes to the bridge install
                        // location and must be moved by hand later, as the log says.
                        if (!FileHelper.CopyFile("shift4include.isl", microsBridgeFileDownloadDir, microsInstallDirectory, true))
                        {
                            msg = "An error occurred while copying the Micros Bridge include file to " + microsInstallDirectory + ".";
                            Logger.Warn(msg);
                            result.Result = false;
                            result.Message = msg;
                            return result;
                        }
                    }
                    else
                    {
                        Logger.Info("Micros install directory does not exist - using default Micros Bridge install directory (" + microsBridgeInstallLocation + ").");
                        Logger.Info("The file will need to be moved manually to the Micros install directory (" + microsInstallDirectory + ") after it is installed.");
                        Logger.Info("Copying include file (shift4include.isl) from " + microsBridgeFileDownloadDir + " to " + microsBridgeInstallLocation);
                        if (!FileHelper.CopyFile("shift4include.isl", microsBridgeFileDownloadDir, microsBridgeInstallLocation, true))
                        {
                            msg = "An error occurred while copying the Micros Bridge include file to " + microsBridgeInstallLocation + ".";
                            Logger.Warn(msg);
                            result.Result = false;
                            result.Message = msg;
                            return result;
                        }
                    }
                }

                #endregion

                #region Unhandled exception

                // The run reaches this point only after every required stage has succeeded, and
                // this is the only place the result becomes true.
                result.Result = true;
                return result;
            }
            catch (Exception e)
            {
                // Anything not caught by a stage's own try block, including exceptions thrown
                // before validation, ends up here as a failure with the exception text added.
                msg = "An unhandled error occurred. " + e.Message;
                SentryLogger.CaptureException(new Exception(msg, e));
                Logger.Error(msg, e);
                result.Result = false;
                result.Message = msg;
                return result;
            }
            finally
            {
                // The finally block runs after every return in the method, so each run logs
                // exactly one End entry with the final result.
                Logger.Info("End: Result={0}", new object[] {result});
            }

            #endregion
        }

        #endregion

    }
}
