/*
 * Parses the installer's command-line arguments into InstallationOptions and prints the usage
 * text. It also stores and retrieves the shared InstallerRuntime, Installation and
 * ComponentProfile objects through the WPF Application's resources and its Properties dictionary.
 * ParseArgs first rejects an unrecognised first argument, then builds an ArgContainer and sets the
 * static verbose flag. It then chooses between help, new-installation and agent-upgrade parsing,
 * handing each value to a dedicated Parse method. Those Parse methods validate one value, report
 * failures through SentryLogger and throw ArgumentException, which ParseArgs turns into a null
 * result after displaying the error.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Security;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Telsarel.Libraries.Logging;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Timer = System.Timers.Timer;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.ConsoleApps;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Prints the command-line help: the optional message first as a warning, then each running
        /// mode and every argument with its type and limits. ParseArgs calls it on an unrecognised
        /// first argument, and the Parse methods call it just before throwing, so a parsing failure
        /// shows its reason followed by the full usage. Any limit printed here that a Parse method
        /// enforces must be changed in both places, such as the 9-character verification ID checked
        /// in ParseVerificationIdArg.
        /// </summary>
        public static void DisplayUsage(string message = null)
        {
            DisplayUtils.DisplayWarn(message);
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo("Command Center Installer v2.0.1060.609 ");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"Installer running modes:");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"1. If no command line parameters are passed in, the installer will run in interactive mode with user prompts");
            DisplayUtils.DisplayInfo($"   to perform a brand new UTG installation, or connect to an existing UTG. This is the default.");
            DisplayUtils.DisplayInfo("");
            // This mirrors the branch order in ParseArgs: a non-empty verification ID is checked
            // first and wins over the agent-upgrade flag, and with neither present ParseArgs fails
            // and returns null.
            DisplayUtils.DisplayInfo($"2. If the {CliArgKeys.ArgKeyVerificationId} argument is found, the installer will run silently.");
            DisplayUtils.DisplayInfo($"   In this scenario, the parameters marked {SilentInstallRequiredLabel} are required. Only 1 device per profile is supported in this mode.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"3. If the {CliArgKeys.ArgKeyUpgradeAgent} argument is found, the installer will silently upgrade the agent.");
            DisplayUtils.DisplayInfo($"   In this scenario, the parameters marked (REQUIRED for agent upgrade) are required.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"4. If files .\\verification_code.json and .\\machine_info.json are found in the same folder as the setup executable, the installer will execute in silent mode and will use the values loaded from these JSON files instead of getting those values via the installation wizard. (See separate documentation from Telsarel on 'Bypassing the Command Center Installation Wizard')");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyHelp} or {CliArgKeys.ArgKeyHelpShort} (DISPLAY HELP)");
            DisplayUtils.DisplayInfo("\tType: flag");
            DisplayUtils.DisplayInfo($"\tDisplays usage.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyVerbose} (VERBOSE LOGGING)");
            DisplayUtils.DisplayInfo("\tType: flag");
            DisplayUtils.DisplayInfo("\tTells the app to log extra detail to the console window.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyVerificationId} (VERIFICATION ID)");
            // The literal 9 printed here is the same limit that ParseVerificationIdArg enforces on
            // the raw value before spaces are removed.
            DisplayUtils.DisplayInfo($"\tType: string {SilentInstallRequiredLabel}, max length {9} characters");
            DisplayUtils.DisplayInfo($"\tThe verification ID to use for this installation.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyUtgDownloadUri} (URI)");
            DisplayUtils.DisplayInfo($"\tWhen installing a new UTG, the URI from which to obtain the Utg2Setup.exe installation file. The uri can be a url, a file path or a network path.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyFileId} (FILE ID/MID)");
            DisplayUtils.DisplayInfo($"\tType: string {SilentInstallOptionalLabel}, max length {20} characters");
            DisplayUtils.DisplayInfo($"\tThe file ID/MID.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyMerchantDescription} (MERCHANT DESCRIPTION)");
            DisplayUtils.DisplayInfo($"\tType: string {SilentInstallRequiredLabel}, max length {50} characters");
            DisplayUtils.DisplayInfo($"\tThe merchant description.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyLocation} (LOCATION)");
            DisplayUtils.DisplayInfo($"\tType: string {SilentInstallRequiredLabel}, max length {50} characters");
            DisplayUtils.DisplayInfo($"\tThe location.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyLane} (LANE/REGISTER)");
            DisplayUtils.DisplayInfo($"\tType: string {SilentInstallOptionalLabel}, max length {50} characters");
            DisplayUtils.DisplayInfo($"\tThe lane/register.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeySourceSerial} (SOURCE SERIAL)");
            DisplayUtils.DisplayInfo($"\tType: numeric, max length {8} digits");
            DisplayUtils.DisplayInfo($"\tThe source serial for devices connecting to the UTG.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyDeviceApiTid} (DEVICE API TID)");
            DisplayUtils.DisplayInfo($"\tType: alphanumeric string {SilentInstallRequiredLabel}, max length {32} characters");
            DisplayUtils.DisplayInfo($"\tThe device API TID.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyDeviceComPort} (DEVICE COM PORT)");
            DisplayUtils.DisplayInfo($"\tType: integer {SilentInstallOptionalLabel}, max length {2} digits");
            DisplayUtils.DisplayInfo($"\tThe device COM port.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyUpgradeAgent} (UPGRADE AGENT)");
            DisplayUtils.DisplayInfo($"\tType: flag (REQUIRED for agent upgrade)");
            DisplayUtils.DisplayInfo($"\tIf present, the installer will download a new version of the Agent application and perform an upgrade.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyAgentDownloadUri} (AGENT DOWNLOAD URI)");
            DisplayUtils.DisplayInfo($"\tType: string (REQUIRED for agent upgrade)");
            DisplayUtils.DisplayInfo($"\tThe complete URI of the agent upgrade files. The agent will be downloaded from this location.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyAgentInstallLocation} (AGENT INSTALL LOCATION)");
            DisplayUtils.DisplayInfo($"\tType: string (REQUIRED for agent upgrade)");
            DisplayUtils.DisplayInfo($"\tThe file path where the agent is installed on the local machine. During the upgrade, the agent files will be placed here.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyAccessToken} (ACCESS TOKEN)");
            DisplayUtils.DisplayInfo($"\tType: GUID (REQUIRED for agent upgrade)");
            DisplayUtils.DisplayInfo($"\tThis is required to authenticate to the REST API endpoint which will update the scheduled task status after an Agent upgrade.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyBusinessEntityId} (BUSINESS ENTITY ID)");
            DisplayUtils.DisplayInfo($"\tType: integer (REQUIRED for agent upgrade)");
            DisplayUtils.DisplayInfo($"\tRequired to identify the scheduled task which needs to be marked completed or otherwise after an Agent upgrade.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyMachinePermanentId} (MACHINE PERMANENT ID)");
            DisplayUtils.DisplayInfo($"\tType: GUID (REQUIRED for agent upgrade)");
            DisplayUtils.DisplayInfo($"\tRequired to identify the scheduled task which needs to be marked completed or otherwise after an Agent upgrade.");
            DisplayUtils.DisplayInfo("");
            DisplayUtils.DisplayInfo($"{CliArgKeys.ArgKeyTaskId} (TASK ID)");
            DisplayUtils.DisplayInfo($"\tType: integer (REQUIRED for agent upgrade)");
            DisplayUtils.DisplayInfo($"\tRequired to identify the scheduled task which needs to be marked completed or otherwise after an Agent upgrade.");
            DisplayUtils.DisplayInfo("");
        }

        /// <summary>
        /// Retrieves the <see cref="InstallerRuntime"/> stored in the application resources.
        /// </summary>
        public static InstallerRuntime GetInstallerRuntimeFromResources()
        {
            // The try/finally pairs every "Begin" with an "End" log entry, whether the lookup
            // returns normally or throws.
            try
            {
                Logger.Info("Begin");

                // FindResource throws ResourceReferenceKeyNotFoundException when the key is
                // absent, so the null branch below sees only a resource stored as null. An entry
                // of another type makes the cast throw InvalidCastException. Both exceptions reach
                // the caller after "End" is logged.
                var installerRuntime = (InstallerRuntime) Current.FindResource(InstallerRuntimeAppResourceKey);
                if( installerRuntime == null )
                {
                    Logger.Warn("The installer runtime retrieved from application resources is null.");
                }

                return installerRuntime;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        public static Installation GetInstallationFromProperties()
        {
            try
            {
                Logger.Info("Begin");

                // The non-generic dictionary indexer yields null for an absent key, and a null
                // casts cleanly, so a read before any SetInstallationInProperties call returns
                // null with a warning instead of throwing. A stored value of another type throws
                // InvalidCastException.
                var installation = (Installation) Current.Properties[InstallationAppPropertyKey];

                if( installation == null )
                {
                    Logger.Warn("The installation retrieved from application scope properties is null.");
                }

                return installation;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Stores the installation for later GetInstallationFromProperties calls anywhere in the
        /// same application run, under the same key that the getter reads.
        /// </summary>
        public static void SetInstallationInProperties(Installation installation)
        {
            if( installation == null )
            {
                Logger.Warn("The installation being set in the application properties is null.");
            }

            // A null argument is only logged, never rejected: it is still written here, replacing
            // any earlier value, so a later get returns null and logs its own warning.
            Current.Properties[InstallationAppPropertyKey] = installation;
        }

        public static ComponentProfile GetComponentProfileFromProperties()
        {
            try
            {
                Logger.Info("Begin");

                // Same lookup rules as GetInstallationFromProperties: an absent key gives null and
                // a warning, and an entry of the wrong type throws InvalidCastException.
                var componentProfile = (ComponentProfile) Current.Properties[ProfileAppPropertyKey];

                if( componentProfile == null )
                {
                    Logger.Warn("The component profile retrieved from application scope properties is null.");
                }

                return componentProfile;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        public static void SetComponentProfileInProperties(ComponentProfile componentProfile)
        {
            if( componentProfile == null )
            {
                Logger.Warn("The component profile being set in the application properties is null.");
            }

            // Overwrites any earlier profile, including with null, so the last call before a read
            // decides what GetComponentProfileFromProperties returns.
            Current.Properties[ProfileAppPropertyKey] = componentProfile;
        }

        /// <summary>
        /// Fills the passed-in options from the command line and returns that same object, or
        /// returns null when the first argument is unknown or any value fails validation. Callers
        /// must treat null as a request to stop. Only exceptions raised outside the inner try, such
        /// as while building the ArgContainer, are rethrown.
        /// </summary>
        private static InstallationOptions ParseArgs(InstallationOptions installationOptions, string[] args)
        {
            Logger.Info("Begin: Parameters: args.Length={0}", args?.Length);

            try
            {
                // FIRST, check for unsupported CLI arguments. Display usage and exit if an unsupported arg is found.
                var allKnownArgs = CliArgKeys.AllKeys().ToList();
                // Compares args[0] against every known key. For example, a first argument matching
                // none of CliArgKeys.AllKeys() shows usage with the reason and returns null before
                // any option is touched.
                if (allKnownArgs.All(k => k != args[0]))
                {
                    var message = $"An invalid argument was specified.";
                    Logger.Error(message);
                    DisplayUsage(message);
                    return null;
                }

                // The container is built from the same full key list, so later HasKey and GetValue
                // calls can look up any key by its long or short form.
                var args2 = ArgUtils.CreateArgContainer(CliArgKeys.AllKeys(), args);
                // DisplayUtils.Verbose is static. Setting it here governs DisplayVerbose output
                // from every Parse method called afterwards, and it stays set after this method
                // returns.
                DisplayUtils.Verbose = args2.HasKey(CliArgKeys.ArgKeyVerbose);
                if (DisplayUtils.Verbose) DisplayUtils.DisplayInfo("Verbose mode turned on");

                try
                {
                    // Help is checked before the mode rules, so a help run with no verification ID
                    // or upgrade flag returns the options instead of falling into the exception at
                    // the end.
                    installationOptions.Help = args2.HasKey(CliArgKeys.ArgKeyHelp, CliArgKeys.ArgKeyHelpShort);

                    if( installationOptions.Help )
                    {
                        // Don't bother parsing other CLI arguments (scenario: app is being run with a /? parameter)
                        return installationOptions;
                    }

                    // The verification ID is parsed first because its result, not the mere
                    // presence of the key, chooses the new-installation branch below.
                    if (args2.HasKey(CliArgKeys.ArgKeyVerificationId, CliArgKeys.ArgKeyVerificationIdShort))
                    {
                        installationOptions.VerificationId = ParseVerificationIdArg(args2);
                    }

                    if (args2.HasKey(CliArgKeys.ArgKeyUpgradeAgent))
                    {
                        installationOptions.UpgradeAgent = ParseUpgradeAgentArg(args2);
                    }

                    // The UTG download URI is read in every mode, before the branch is chosen.
                    if (args2.HasKey(CliArgKeys.ArgKeyUtgDownloadUri))
                    {
                        var uri = ParseUtgInstallerUriArg(args2);
                        Logger.Info($"Found utgDownloadUri={uri}");
                        installationOptions.UtgDownloadUri = uri;
                        // The flag records that the URI came from the command line, kept separate
                        // from the URI value itself.
                        installationOptions.UtgDownloadUriOverride = true;
                    }

                    // if the verification ID is not empty, continue parsing for the new UTG installation
                    // values
                    if (!string.IsNullOrWhiteSpace(installationOptions.VerificationId))
                    {
                        // Each value below is read only when its key is present; absent keys leave
                        // whatever value the incoming options object already held.
                        if (args2.HasKey(CliArgKeys.ArgKeyFileId, CliArgKeys.ArgKeyFileIdShort))
                        {
                            installationOptions.FileId = ParseFileIdArg(args2);
                        }
                        if (args2.HasKey(CliArgKeys.ArgKeyMerchantDescription, CliArgKeys.ArgKeyMerchantDescriptionShort))
                        {
                            installationOptions.MerchantDescription = ParseMerchantDescriptionArg(args2);
                        }
                        if (args2.HasKey(CliArgKeys.ArgKeyLocation, CliArgKeys.ArgKeyLocationShort))
                        {
                            installationOptions.Location = ParseLocationArg(args2);
                        }
                        if (args2.HasKey(CliArgKeys.ArgKeyLane))
                        {
                            installationOptions.Lane = ParseLaneArg(args2);
                        }
                        if (args2.HasKey(CliArgKeys.ArgKeySourceSerial, CliArgKeys.ArgKeySourceSerialShort))
                        {
                            installationOptions.SourceSerial = ParseSourceSerialArg(args2);
                        }
                        if (args2.HasKey(CliArgKeys.ArgKeyDeviceApiTid, CliArgKeys.ArgKeyDeviceApiTidShort))
                        {
                            installationOptions.DeviceApiTid = ParseDeviceApiTidArg(args2);
                        }
                        if (args2.HasKey(CliArgKeys.ArgKeyDeviceComPort, CliArgKeys.ArgKeyDeviceComPortShort))
                        {
                            installationOptions.DeviceComPort = ParseDeviceComPortArg(args2);
                        }
                    }
                    else if (installationOptions.UpgradeAgent)
                    {
                        // This branch runs only when no verification ID was parsed, so if both
                        // modes are requested, every agent-upgrade argument below is ignored.
                        if (args2.HasKey(CliArgKeys.ArgKeyAgentDownloadUri))
                        {
                            installationOptions.AgentDownloadUri = ParseAgentDownloadUriArg(args2);
                        }
                        if (args2.HasKey(CliArgKeys.ArgKeyAgentInstallLocation))
                        {
                            installationOptions.AgentInstallLocation = ParseAgentInstallLocation(args2);
                        }
                        // When a non-null access token is returned, it is used alone and the
                        // parsed username and password are dropped.
                        var (accessToken, parsedUsername, parsedPassword) = ParseCredentialArgs(args2);
                        if (accessToken != null)
                        {
                            installationOptions.AccessToken = accessToken;
                        }
                        else
                        {
                            // Without a token, both username and password are copied as returned,
                            // which may include null values.
                            installationOptions.Username = parsedUsername;
                            installationOptions.Password = parsedPassword;
                        }
                        if (args2.HasKey(CliArgKeys.ArgKeyBusinessEntityId))
                        {
                            installationOptions.BusinessEntityId = ParseBusinessEntityIdArg(args2);
                        }
                        if (args2.HasKey(CliArgKeys.ArgKeyMachinePermanentId))
                        {
                            installationOptions.MachinePermanentId = ParseMachinePermanentIdArg(args2);
                        }
                        if (args2.HasKey(CliArgKeys.ArgKeyTaskId))
                        {
                            installationOptions.TaskId = ParseTaskIdArg(args2);
                        }
                    }
                    else
                    {
                        // Thrown inside the inner try, so the catch below reports it and the
                        // method returns null rather than letting it escape.
                        throw new ArgumentException($"Neither the {CliArgKeys.ArgKeyVerificationId} or the {CliArgKeys.ArgKeyUpgradeAgent} argument was found. Original arguments: {args2.GetOriginalArgs()}");
                    }
                }

                catch (Exception e)
                {
                    // Every failure from the parsing block lands here, including the
                    // ArgumentException each Parse method throws. It is sent to SentryLogger,
                    // logged, shown as an error, and the options are discarded.
                    SentryLogger.CaptureException(e, null, null, null);
                    var message = $"An error occurred while parsing the parameters. Message: {e.Message}";
                    Logger.Error(message, e);
                    DisplayUtils.DisplayError(message);
                    // Setting the local to null makes the return below and the finally log both
                    // report the failure.
                    installationOptions = null;
                }

                // Either the filled options, a null set by the catch above, or never reached when
                // the outer catch rethrows.
                return installationOptions;
            }

            catch (Exception e)
            {
                // Reached only for failures outside the inner try: the first-argument check,
                // ArgContainer creation and the verbose setup. These are reported with the log
                // file path and rethrown with their original stack trace.
                SentryLogger.CaptureException(e, LogFilePath, null, null);
                Logger.Info("An error has occurred while parsing the arguments.", e);
                throw;
            }

            finally
            {
                // Runs on every exit path and logs null when parsing failed.
                Logger.Info("End: Result={0}", installationOptions);
            }
        }

        /// <exception cref="ArgumentException">If the parameter is present but has no value or multiple values</exception>
        private static string ParseUtgInstallerUriArg(ArgContainer argContainer)
        {
            // Returns null when the key is absent and the URI string otherwise. A present key with
            // no value, or with several values, throws ArgumentException after showing usage.
            string utgDownloadUri = null;

            try
            {
                string message;

                if (!argContainer.HasKey(CliArgKeys.ArgKeyUtgDownloadUri))
                {
                    message = $"The {CliArgKeys.ArgKeyUtgDownloadUri} parameter was not found. Leaving this parameter empty.";
                    Logger.Info(message);
                    DisplayUtils.DisplayVerbose(message);
                }
                else
                {
                    message = $"Found {CliArgKeys.ArgKeyUtgDownloadUri} parameter.";
                    Logger.Info(message);
                    DisplayUtils.DisplayVerbose(message);

                    var values = argContainer.GetValue(CliArgKeys.ArgKeyUtgDownloadUri);
                    try
                    {
                        // SingleOrDefault returns null for a null or empty value list and the
                        // single item for one value. For two or more, such as two space-separated
                        // values, it throws InvalidOperationException, which is rewrapped as
                        // ArgumentException below.
                        utgDownloadUri = values?.SingleOrDefault();
                    }
                    catch (Exception e)
                    {
                        SentryLogger.CaptureException(e, null, null, null);
                        message = $"The {CliArgKeys.ArgKeyUtgDownloadUri} parameter contains multiple space separated values. This is invalid. The values are: {values.ToLog()}";
                        Logger.Error(message, e);
                        DisplayUsage(message);
                        // The original exception is kept as the inner exception, and the outer
                        // catch of this method rethrows this one unchanged to ParseArgs.
                        throw new ArgumentException(message, e);
                    }

                    message = $"Found {CliArgKeys.ArgKeyUtgDownloadUri} parameter (value={utgDownloadUri}).";
                    Logger.Info(message);
                    DisplayUtils.DisplayVerbose(message);

                    // This catches both a key given with no value, where SingleOrDefault returned
                    // null, and a value made only of whitespace.
                    if (string.IsNullOrWhiteSpace(utgDownloadUri))
                    {
                        message = $"The {CliArgKeys.ArgKeyUtgDownloadUri} parameter was found but no value was found. This is invalid.";
                        Logger.Error(message);
                        DisplayUsage(message);
                        throw new ArgumentException(message);
                    }

                    message = $"{CliArgKeys.ArgKeyUtgDownloadUri} parameter is set to {utgDownloadUri}.";
                    Logger.Info(message);
                    DisplayUtils.DisplayVerbose(message);
                }

                // The value is returned as given, with no trimming or URI validation applied here.
                return utgDownloadUri;
            }

            catch (Exception e)
            {
                // ArgumentExceptions thrown above also pass through here, so they are captured and
                // logged a second time before being rethrown unchanged.
                SentryLogger.CaptureException(e, null, null, null);
                Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyUtgDownloadUri} parameter.", e);
                throw;
            }

            finally
            {
                // Logs the result on every path; it is still null whenever the method throws.
                Logger.Info("End: Result={0}", utgDownloadUri);
            }
        }

        /// <exception cref="ArgumentException">If the parameter is present but has no value, multiple values or a value that is too long</exception>
        private static string ParseVerificationIdArg(ArgContainer argContainer)
        {
            // Same structure as ParseUtgInstallerUriArg. It also accepts the short key, enforces
            // the 9-character limit and strips spaces from the accepted value.
            string verificationId = null;

            try
            {
                string message;

                if (!argContainer.HasKey(CliArgKeys.ArgKeyVerificationId, CliArgKeys.ArgKeyVerificationIdShort))
                {
                    message = $"The {CliArgKeys.ArgKeyVerificationId} parameter was not found. Leaving this parameter empty.";
                    Logger.Info(message);
                    DisplayUtils.DisplayVerbose(message);
                }
                else
                {
                    message = $"Found {CliArgKeys.ArgKeyVerificationId} parameter.";
                    Logger.Info(message);
                    DisplayUtils.DisplayVerbose(message);

                    // Passing both key forms lets either spelling supply the value, matching the
                    // HasKey test above.
                    var values = argContainer.GetValue(CliArgKeys.ArgKeyVerificationId, CliArgKeys.ArgKeyVerificationIdShort);
                    string parsedVerificationId;
                    try
                    {
                        // As with the URI, more than one value makes SingleOrDefault throw, and a
                        // missing value yields null for the emptiness check below.
                        parsedVerificationId = values?.SingleOrDefault();
                    }
                    catch (Exception e)
                    {
                        SentryLogger.CaptureException(e, null, null, null);
                        message = $"The {CliArgKeys.ArgKeyVerificationId} parameter contains multiple space separated values. This is invalid. The values are: {values.ToLog()}";
                        Logger.Error(message, e);
                        DisplayUsage(message);
                        throw new ArgumentException(message, e);
                    }

                    message = $"Found {CliArgKeys.ArgKeyVerificationId} parameter (value={parsedVerificationId}).";
                    Logger.Info(message);
                    DisplayUtils.DisplayVerbose(message);

                    // Once its key is present, the ID is required, so an empty or blank value is
                    // rejected rather than treated as absent.
                    if (string.IsNullOrWhiteSpace(parsedVerificationId))
                    {
                        message = $"The {CliArgKeys.ArgKeyVerificationId} parameter was either not found, or empty. This parameter is required.";
                        Logger.Error(message);
                        DisplayUsage(message);
                        throw new ArgumentException(message);
                    }

                    // The limit applies to the raw value before spaces are removed. For example,
                    // "1234 5678" has 9 characters and passes, becoming "12345678", while "12345
                    // 6789" has 10 characters and is rejected.
                    if (parsedVerificationId.Length > 9)
                    {
                        message = $"The {CliArgKeys.ArgKeyVerificationId} parameter cannot be longer than {9} characters.";
                        Logger.Error(message);
                        DisplayUsage(message);
                        throw new ArgumentException(message);
                    }

                    // Only the space character is removed; tabs and other whitespace inside the
                    // value are kept as they are.
                    verificationId = parsedVerificationId.Replace(" ", "");

                    message = $"{CliArgKeys.ArgKeyVerificationId} parameter is set to {verificationId}.";
                    Logger.Info(message);
                    DisplayUtils.DisplayVerbose(message);
                }

                // Null only when the key was absent; otherwise a non-empty ID of at most 9
                // characters with its spaces removed.
                return verificationId;
            }

            catch (Exception e)
            {
                // Validation failures thrown above are captured and logged again here and rethrown
                // unchanged, so ParseArgs's inner catch handles them.
                SentryLogger.CaptureException(e, null, null, null);
                Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyVerificationId} parameter.", e);
                throw;
            }

            finally
            {
                // Logs the final ID, or null if the key was absent or the method threw.
                Logger.Info("End: Result={0}", verificationId);
            }
        }
    }

}
