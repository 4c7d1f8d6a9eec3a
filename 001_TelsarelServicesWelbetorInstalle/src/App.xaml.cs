/*
 * Starts the installer: the constructor sets up a timestamped log file, then OnStartup gathers
 * installation options from up to four JSON files in the working directory (verification code,
 * machine info, partial config and full config) and from command-line arguments, and from them
 * picks an installer mode. The options are wrapped in an InstallerRuntime, which is stored in the
 * application resources before the mode runs. Standard mode opens MainWindow. Help, Silent and
 * UpgradeAgent run to the end inside OnStartup and then call Environment.Exit. Static flags record
 * which files loaded, and whether disk input alone forces silent mode.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telsarel.ConsoleApps;
using System.IO;
using System.Security.Policy;
using Telsarel.Libraries.Logging;
using Telsarel.Services.Welbetor.Installer.UiHost.Properties;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;

[assembly: log4net.Config.XmlConfigurator(Watch = true)]
namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    public partial class App : Application
    {
        /// <summary>
        /// Resource key under which OnStartup registers the InstallerRuntime, so it can be looked
        /// up from the application resources by this name.
        /// </summary>
        public const string InstallerRuntimeAppResourceKey = "InstallerRuntime";
        public const string InstallationAppPropertyKey = "Installation";
        public const string ProfileAppPropertyKey = "Profile";
        private const string SilentInstallRequiredLabel = "(REQUIRED for silent install)";
        private const string SilentInstallOptionalLabel = "(optional for silent install)";
        private const string UpgradeAgentRequiredLabel = "(REQUIRED for agent upgrade)";

        public bool IsInteractive { get; set; }
        /// <summary>
        /// Each of these four flags becomes true only after its file has been read and parsed as a
        /// JSON object. The first two together decide whether disk input alone switches the
        /// installer to silent mode.
        /// </summary>
        public static bool VerificationCodeLoadedFromDisk { get; private set; }
        public static bool MachineInfoLoadedFromDisk { get; private set; }
        public static bool PartialConfigLoadedFromDisk { get; private set; }
        public static bool FullConfigLoadedFromDisk { get; private set; }

        /// <summary>
        /// Destination root for CopyInstallationLogFiles. While it is null, that method only logs a
        /// warning and copies nothing. OnStartup sets it only on the UpgradeAgent path.
        /// </summary>
        public static string AgentInstallationDirectory { get; set; }

        private readonly IEnumerable<string> _agentUpgradeFileTypes = new List<string>
            {"exe", "dll", "pdb", "xml", "zip"};

        /// <summary>
        /// Allow us to initialize the application
        /// 
        /// Everything is instantiated and this just allows us to set global, non-configurable settings after the Application object is created.
        /// The public constructor is before the chain of events that cause everything to be injected
        /// </summary>
        public App()
        {
             // Runs before any logging so that LogFilePath is set before OnStartup passes it to
             // SentryLogger or CopyInstallationLogFiles.
             ConfigureLogger();
            Logger.Info("Starting installer.");
            Logger.Info("Installer Version: 2.0.1060.609");
            Logger.Info("Build Environment: A1");
        }

        protected override void OnStartup(StartupEventArgs e)
        {
           
            base.OnStartup(e);
            var args = e.Args;
            // Starts empty, then is filled step by step from the disk files. ParseArgs later
            // receives it and replaces it with its return value.
            var installationOptions = new InstallationOptions();
            // Remains Unknown unless a later branch picks a mode. An Unknown value that reaches
            // the dispatch below throws and exits with -1.
            var mode = InstallerMode.Unknown;
            string msg;
            string verificationCode = null;
            // These locals keep the raw machine-info values even when they are blank and never
            // reach installationOptions. The step-0 validation below reads merchantName and the
            // serial value from here, not from the options.
            string merchantName = null;
            string componentNickname = null;
            string shift4SerialNumber = null;
            string lane = null;
            string fileId = null;

            // try to load machine info and verification code from two conventionally located config files (for partners with their own remote deploy capabilities)
            if (File.Exists(".\\verification_code.json"))
            {
                msg = "Found machine info file at .\\verification_code.json";
              
                Logger.Info(msg);
              
                DisplayUtils.DisplayInfo(msg);
               
                try
                {
                    msg = "Found verification code file at .\\verification_code.json";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    // A read error or invalid JSON lands in the catch below. That catch leaves
                    // VerificationCodeLoadedFromDisk false, so the installer goes on as if no file
                    // existed.
                    var json = File.ReadAllText(".\\verification_code.json");
                    msg = $"Found JSON {json}";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    msg = $"Attempting to parse...";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    // JObject.Parse also throws when the root is valid JSON but not an object, for
                    // example an array. That case is handled by the same catch.
                    var jobject = JObject.Parse(json);
                    msg = $"Successfully parsed JSON";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    // The key match ignores case, so "VerificationCode" or "VERIFICATIONCODE" are
                    // also accepted.
                    if (jobject.TryGetValue("verificationCode", StringComparison.OrdinalIgnoreCase, out JToken token))
                    {
                        msg =
                            "Successfully parsed a value from field verificationCode. Will attempt to cast to a string.";
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);
                        // An explicit Newtonsoft string conversion. A JSON null gives null, which
                        // the whitespace check rejects. An object or array value throws and is
                        // caught below.
                        verificationCode = (string) token;
                        msg = $"Found value={verificationCode}";
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);
                        if (!string.IsNullOrWhiteSpace(verificationCode))
                        {
                            // The flag is set only for a non-blank code, so a present but empty
                            // key does not count toward silent mode.
                            VerificationCodeLoadedFromDisk = true;
                            // Only space characters are stripped. For example, "AB 12 CD" becomes
                            // "AB12CD", while tabs or other whitespace remain.
                            installationOptions.VerificationId = verificationCode.Replace(" ", "");
                        }
                        else
                        {
                            msg =
                                "Key: verificationCode was found in verification code json located at .\\verification_code.json. However, the value is empty or whitespace. Either fix the file or, to provide the verification code via another means, delete it.";
                            Logger.Error(msg);
                            DisplayUtils.DisplayInfo(msg);

                        }
                    }
                    else
                    {
                        msg =
                            "Key: verificationCode not found in verification code json located at .\\verification_code.json. Either fix the file or, to provide the verification code via another means, delete it.";
                        Logger.Error(msg);
                        DisplayUtils.DisplayInfo(msg);
                    }

                }
                catch (Exception e1)
                {
                    // The error is reported to Sentry and logged, but installation continues. The
                    // verification code then has to come from arguments or the wizard.
                    SentryLogger.CaptureException(e1, LogFilePath);
                    msg =
                        $"A verification code json was found at .\\verification_code.json. However, an error occurred while attempting to read and process the file. Message: {e1.Message}";
                    Logger.Error(msg, e1);
                    DisplayUtils.DisplayError(msg);
                }
            }
            else
            {
                msg =
                "No verification code file found at .\\verification_code.json. Will fallback to loading verification code from an arg or via the interactive wizard (if this is an interactive session).";
                Logger.Info(msg);
                DisplayUtils.DisplayInfo(msg);

            }

            if (File.Exists(".\\machine_info.json"))
            {
                try
                {
                  
                    msg = "Found machine info file at .\\machine_info.json";
                    Logger.Info(msg);
                    
                    DisplayUtils.DisplayInfo(msg);
                    var json = File.ReadAllText(".\\machine_info.json");
                    msg = $"Found JSON {json}";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    msg = $"Attempting to parse...";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    // As with the verification file, malformed JSON or a non-object root skips
                    // every field below and leaves MachineInfoLoadedFromDisk false.
                    var jobject = JObject.Parse(json);
                    msg = $"Successfully parsed JSON";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    // Set as soon as parsing succeeds, before any field is checked, so even an
                    // empty {} object counts as loaded. Missing merchantName or serial values are
                    // caught later by the step-0 validation, not here.
                    MachineInfoLoadedFromDisk = true;
                    if (jobject.TryGetValue("merchantName", StringComparison.OrdinalIgnoreCase, out JToken token))
                    {
                        msg =
                            "Successfully parsed a value from field merchantName. Will attempt to cast to a string.";
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);
                        merchantName = (string)token;
                        msg = $"Found value={merchantName}";
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);
                        // A blank merchant name is never copied into the options, but the local
                        // variable keeps it, and step 0 then rejects it.
                        if (!string.IsNullOrWhiteSpace(merchantName))
                        {
                            // Values longer than 50 characters keep their first 50. For example, a
                            // 60-character name becomes 50 characters. The same rule is used for
                            // nickname, serial and lane.
                            if (merchantName.Length > 50)
                            {
                                msg =
                                    "Provided merchant name is longer than the max length of " +
                                    "50. Will truncate this value.";
                                Logger.Info(msg);
                                DisplayUtils.DisplayInfo(msg);
                                // Substring(0, 50) keeps characters 0 through 49.
                                merchantName = merchantName.Substring(0, 50);
                                msg = $"Truncated merchant name is {merchantName}";
                                Logger.Info(msg);
                                DisplayUtils.DisplayInfo(msg);
                            }

                            installationOptions.MerchantDescription = merchantName;
                          
                        }
                    }

                    // The same token variable is reused for each lookup. A failed TryGetValue only
                    // matters through its return value, so the reuse is harmless.
                    if (jobject.TryGetValue("nickname", StringComparison.OrdinalIgnoreCase, out token))
                    {
                        msg =
                            "Successfully parsed a value from field nickname. Will attempt to cast to a string.";
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);
                        componentNickname = (string)token;
                        msg = $"Found value={componentNickname}";
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);
                        // A nickname key that is present but blank leaves ComponentNickname unset.
                        // Only a missing key triggers the IP-address fallback below.
                        if (!string.IsNullOrWhiteSpace(componentNickname))
                        {
                            if (componentNickname.Length > 50)
                            {
                                msg =
                                    "Provided component nickname is longer than the max length of " +
                                    "50. Will truncate this value.";
                                Logger.Info(msg);
                                DisplayUtils.DisplayInfo(msg);
                                componentNickname = componentNickname.Substring(0, 50);
                                msg = $"Truncated component nickname is {componentNickname}";
                                Logger.Info(msg);
                                DisplayUtils.DisplayInfo(msg);

                            }

                            installationOptions.ComponentNickname = componentNickname;
                        }
                    }
                    else
                    {
                        msg =
                            "No component nickname was found in machine info file. Will attempt to grab this machine's IP address as a replacement default.";
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);

                        // The IP address becomes the default nickname in the options.
                        componentNickname = ComponentAttributesPage.GetMachineIpAddress().ToString();
                        // The fallback value is whatever ToString returns for the address from
                        // ComponentAttributesPage.GetMachineIpAddress. A throw from that call
                        // lands in the outer catch and ends machine-info processing, although
                        // MachineInfoLoadedFromDisk has already been set to true.
                        installationOptions.ComponentNickname = componentNickname;
                        msg = $"Found ip address={componentNickname}";
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);
                    }

                    if (jobject.TryGetValue("serial", StringComparison.OrdinalIgnoreCase, out token))
                    {
                        msg =
                            "Successfully parsed a value from field serial. Will attempt to cast to a string.";
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);
                        // The serial value is required in silent-from-disk mode. It is checked in
                        // step 0 through this local.
                        shift4SerialNumber = (string)token;
                        msg = $"Found value={shift4SerialNumber}";
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);
                        if (!string.IsNullOrWhiteSpace(shift4SerialNumber))
                        {
                            if (shift4SerialNumber.Length > 50)
                            {
                                msg =
                                    "Provided Telsarel Serial Number is longer than the max length of " +
                                    "50. Will truncate this value.";
                                Logger.Info(msg);
                                DisplayUtils.DisplayInfo(msg);
                                shift4SerialNumber = shift4SerialNumber.Substring(0, 50);
                                msg = $"Truncated Telsarel Serial Number is {shift4SerialNumber}";
                                Logger.Info(msg);
                                DisplayUtils.DisplayInfo(msg);

                            }

                            // The serial is stored in the Location option, not in a field with a
                            // serial name.
                            installationOptions.Location = shift4SerialNumber;
                        }
                    }

                    // The lane is optional. It is never validated later, so a missing or blank
                    // lane only leaves installationOptions.Lane unset.
                    if (jobject.TryGetValue("lane", StringComparison.OrdinalIgnoreCase, out token))
                    {
                        msg =
                            "Successfully parsed a value from field lane. Will attempt to cast to a string.";
   
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);
                        lane = (string)token;
                        msg = $"Found value={lane}";
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);
                        if (!string.IsNullOrWhiteSpace(lane))
                        {
                            if (lane.Length > 50)
                            {
                                msg =
                                    "Provided Lane name is longer than the max length of " +
                                    "50. Will truncate this value.";
                                Logger.Info(msg);
                                DisplayUtils.DisplayInfo(msg);
                                lane = lane.Substring(0, 50);
                                msg = $"Truncated Lane name is {lane}";
                                Logger.Info(msg);
                                DisplayUtils.DisplayInfo(msg);

                            }

                            installationOptions.Lane = lane;
                        }
                    }

                    if (jobject.TryGetValue("fileId", StringComparison.OrdinalIgnoreCase, out token))
                    {
                        msg = "Successfully parsed a value from field fileId. Will attempt to cast to a string.";
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);
                        fileId = (string)token;
                        msg = $"Found value={fileId}";
                        Logger.Info(msg);
                        DisplayUtils.DisplayInfo(msg);
                        // The file ID is optional and, unlike the other machine-info fields, is
                        // limited to 20 characters. For example, a 25-character ID keeps its first
                        // 20.
                        if (!string.IsNullOrWhiteSpace(fileId))
                        {
                            // The file ID limit is 20 characters, and longer values keep their
                            // first 20.
                            if (fileId.Length > 20)
                            {
                                msg =
                                    "Provided File Id is longer than the max length of " +
                                    "20. Will truncate this value.";
                                Logger.Info(msg);
                                DisplayUtils.DisplayInfo(msg);
                                fileId = fileId.Substring(0, 20);
                                msg = $"Truncated File Id is {fileId}";
                                Logger.Info(msg);
                                DisplayUtils.DisplayInfo(msg);

                            }

                            installationOptions.FileId = fileId;
                        }
                    }
                }
                catch (Exception e1)
                {
                   SentryLogger.CaptureException(e1, LogFilePath);
                    msg =
                        $"A machine info json was found at .\\machine_info.json. However, an error occurred while attempting to read and process the file. Message: {e1.Message}";
                    Logger.Error(msg, e1);
                    DisplayUtils.DisplayError(msg);
                }
            }
            else
            {
                // This branch only logs, while the missing-verification-file branch above also
                // shows a message.
                Logger.Info("No machine info file found at .\\machine_info.json. Will fallback to loading these values from args or via the interactive wizard (if this is an interactive session).");
            }

            // load partial config
            Logger.Info("Checking for partial UTG config file at conventional location: .\\partial_config.json");
            if (File.Exists(".\\partial_config.json"))
            {
                try
                {
                    msg = "Found partial UTG config json file at .\\partial_config.json";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    var json = File.ReadAllText(".\\partial_config.json");
                    // Only the length is logged, unlike the verification and machine-info files,
                    // whose full text goes to the log and the display.
                    msg = $"Found JSON ({json.Length} characters)";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    msg = $"Attempting to parse...";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    // Parsing only checks that the text is a JSON object. The parsed result is
                    // discarded and the raw text is what gets stored.
                    var jobject = JObject.Parse(json);
                    msg = $"Successfully parsed JSON";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    // The flag and PartialConfigJson are set only after a successful parse, so a
                    // malformed file leaves both unset.
                    PartialConfigLoadedFromDisk = true;
                    installationOptions.PartialConfigJson = json;

                }
                catch (Exception e1)
                {
                   SentryLogger.CaptureException(e1, LogFilePath);
                    msg =
                        $"A partial config json was found at .\\partial_config.json. However, an error occurred while attempting to read and process the file. Message: {e1.Message}";
                    Logger.Error(msg, e1);
                    DisplayUtils.DisplayError(msg);
                }
            }
            else
            {
                Logger.Info("No partial config file found at .\\partial_config.json. Continuing installation without partial config.");
            }

            // load full config core

            Logger.Info("Checking for full UTG config file at conventional location: .\\full_config.json");
            // Handled exactly like the partial config: the file is validated as a JSON object,
            // then stored as raw text in FullConfigJson.
            if (File.Exists(".\\full_config.json"))
            {
                try
                {
                    msg = "Found full UTG config json file at .\\full_config.json";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    var json = File.ReadAllText(".\\full_config.json");
                    msg = $"Found JSON ({json.Length} characters)";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    msg = $"Attempting to parse...";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    var jobject = JObject.Parse(json);
                    msg = $"Successfully parsed JSON";
                    Logger.Info(msg);
                    DisplayUtils.DisplayInfo(msg);
                    FullConfigLoadedFromDisk = true;
                    installationOptions.FullConfigJson = json;

                }
                catch (Exception e1)
                {
                    SentryLogger.CaptureException(e1, LogFilePath);
                    msg =
                        $"A full config json was found at .\\full_config.json. However, an error occurred while attempting to read and process the file. Message: {e1.Message}";
                    Logger.Error(msg, e1);
                    DisplayUtils.DisplayError(msg);
                }
            }
            else
            {
                Logger.Info("No full config file found at .\\full_config.json. Continuing installation without full config.");
            }

            CliArgKeys.AllKeys(); // force static fields to be retrieved before options, which refers to them

            // With no arguments and both disk files loaded, mode is left as Unknown here on
            // purpose. The step-0 block below then turns it into Silent.
            if (!args.Any())
            {
                Logger.Info("There are no command line arguments to parse");
                // With no arguments and only one of the two disk files loaded, the wizard runs.
                // Whatever was read from disk stays in installationOptions for it.
                if (!(VerificationCodeLoadedFromDisk && MachineInfoLoadedFromDisk))
                {
                    msg = "No command line arguments were provided. Skipping argument processing and running installer in Standard UI mode (i.e. the interactive wizard).";
                    Logger.Info(msg);
                    DisplayUtils.DisplaySuccess(msg);
                    mode = InstallerMode.Standard;
                }
            }
            else
            {
                // The options already filled from disk are passed in, and whatever ParseArgs
                // returns replaces them. The null-conditional checks below let a null result fall
                // through to the error branch.
                installationOptions = ParseArgs(installationOptions, args);
                Logger.Info("Provided command line arguments: {0}", Environment.CommandLine);
                Logger.Info("Installation options: {0}", installationOptions);


                // The checks run in order, so Help wins over a verification ID, and a verification
                // ID wins over UpgradeAgent. For example, a help flag together with a verification
                // ID selects Help.
                if (installationOptions?.Help == true)
                {
                    msg =
                        $"Help command line parameter found. Setting installer mode to {InstallerMode.Help}.";
                    Logger.Info(msg);
                    DisplayUtils.DisplayVerbose(msg);
                    mode = InstallerMode.Help;
                }
                else if (!string.IsNullOrWhiteSpace(installationOptions?.VerificationId))
                {
                    // The test reads VerificationId from the options that ParseArgs returned,
                    // which may hold a code loaded from verification_code.json rather than one
                    // given on the command line.
                    msg = $"Verification ID command line parameter found. Setting installer mode to {InstallerMode.Silent}.";
                    Logger.Info(msg);
                    DisplayUtils.DisplayVerbose(msg);
                    mode = InstallerMode.Silent;
                }
                else if (installationOptions?.UpgradeAgent == true)
                {
                    msg = $"Upgrade Agent command line parameter found. Setting installer mode to {InstallerMode.UpgradeAgent}.";
                    Logger.Info(msg);
                    DisplayUtils.DisplayVerbose(msg);
                    mode = InstallerMode.UpgradeAgent; 
                }
                else
                {
                    // Reached when arguments exist but set none of Help, VerificationId or
                    // UpgradeAgent, or when ParseArgs returned null.
                    msg =
                        "Command line parameters were provided, but they were not able to be parsed correctly (see previous error messages for more details). Stopping installation.";
                    Logger.Error(msg);
                    DisplayUtils.DisplayError(msg);
                    mode = InstallerMode.Unknown;
                    // poor mans pause without ugly console window
                    System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                    // Exits before the InstallerRuntime is created, so nothing else in OnStartup
                    // runs.
                    Environment.Exit(-1);
                }
            }

            // Also runs when the arguments picked Help or Silent, and then forces Silent. Only
            // UpgradeAgent is exempt, so Help cannot be shown while both disk files are loaded.
            if (VerificationCodeLoadedFromDisk && MachineInfoLoadedFromDisk && mode != InstallerMode.UpgradeAgent) // step 0 for both
            {
                msg =
                    "Both verification code and machine info were provided via JSON. Installation will occur in silent mode.";
                Logger.Info(msg);
                DisplayUtils.DisplayInfo(msg);
                msg =
                    $"Validating that provided machine info has all required fields. ";
                Logger.Info(msg);
                DisplayUtils.DisplayInfo(msg);
                // Only the values taken from machine_info.json are checked. Values for these
                // options supplied through arguments do not satisfy this validation.
                if (string.IsNullOrWhiteSpace(merchantName) && string.IsNullOrWhiteSpace(shift4SerialNumber))
                {
                    msg =
                        "ERROR: Values loaded from the Machine Info JSON properties merchantName and serial are null or whitepsace. These values are required. Please correct this problem and try again.";
                    Logger.Error(msg);
                    DisplayUtils.DisplayError(msg);
                    // Each failed check exits with -1 right away, so the success message below is
                    // reached only when both values are non-blank.
                    Environment.Exit(-1);
                }
                else if (string.IsNullOrWhiteSpace(merchantName))
                {
                    msg =
                        "ERROR: Value loaded from the Machine Info JSON property merchantName is null or whitepsace. This value is required. Please correct this problem and try again.";
                    Logger.Error(msg);
                    DisplayUtils.DisplayError(msg);
                    Environment.Exit(-1);
                }
                else if (string.IsNullOrWhiteSpace(shift4SerialNumber))
                {
                    msg =
                        "ERROR: Value loaded from the Machine Info JSON property serial is null or whitepsace. This value is required. Please correct this problem and try again.";
                    Logger.Error(msg);
                    DisplayUtils.DisplayError(msg);
                    Environment.Exit(-1);
                }

                msg = "Validation passed.";
                Logger.Info(msg);
                DisplayUtils.DisplayInfo(msg);

                mode = InstallerMode.Silent;
            }
          

            // Process output "state" model
            var runtime = new InstallerRuntime(
                "https://in4mapi.example/welbetor/api/",
                "https://coreapi.example/sso/api/",
                "https://coreapi.example/security/api/",
                "https://apigateway.example/hashsignatureapi/"
            )
            {
                InstallationOptions = installationOptions
            };

            // The runtime is registered before any mode runs, including Standard, so whatever
            // reads this resource key during the wizard or the silent installation finds these
            // options.
            Resources.Add(InstallerRuntimeAppResourceKey, runtime);

            msg = $"Running installer mode: {mode}";
            Logger.Info(msg);
            DisplayUtils.DisplayVerbose(msg);

  

            // Based on InstallerMode, switch to Standard, Silent, Update functionality
            // For Standard, show MainWindow
            // For Silent, DO NOT show MainWindow and run enough of the install logic to installation engine "off-screen", exit, and log everything
            // For Update, DO NOT show MainWindow but attempt updates of all services
            if (mode == InstallerMode.Standard)
            {
                msg = $"InstallerMode={mode}. No command line arguments were provided. Running installer in interactive mode with user prompts.";
                Logger.Info(msg);
                DisplayUtils.DisplaySuccess(msg);
                // Standard is the only mode in which OnStartup returns with the application still
                // running. Every other branch ends in Environment.Exit.
                new MainWindow().Show();
            }
            else
            {
                try
                {


                    if (mode == InstallerMode.Help)
                    {
                        msg =
                            $"InstallerMode={mode}. Displaying help/usage information.";
                        Logger.Info(msg);
                        DisplayUtils.DisplaySuccess(msg);
                        // DisplayUsage is called with null and the process exits with 0. No log
                        // copy happens on this path.
                        DisplayUsage(null);
                        Environment.Exit(0);
                    }
                    else if (mode == InstallerMode.Silent)
                    {
                        msg =
                            $"InstallerMode={mode}. Silent mode command line arguments were provided. Running installer in silent mode with no user prompts.";
                        Logger.Info(msg);
                        DisplayUtils.DisplaySuccess(msg);

                        // Log copying runs after the installation. It uses
                        // AgentInstallationDirectory, which this branch does not set, so if
                        // nothing else sets it, the copy only logs a warning.
                        RunSilentInstallation();
                        CopyInstallationLogFiles();
                        Environment.Exit(0);
                    }
                    else if (mode == InstallerMode.UpgradeAgent)
                    {
                        msg =
                            $"InstallerMode={mode}. Upgrade Agent command line arguments were provided. Performing agent upgrade.";
                        Logger.Info(msg);
                        DisplayUtils.DisplaySuccess(msg);
                        // Set before UpgradeAgent and the log copy, so CopyInstallationLogFiles
                        // has a destination directory on this path.
                        AgentInstallationDirectory = installationOptions.AgentInstallLocation;
                        UpgradeAgent(installationOptions);
                        CopyInstallationLogFiles();
                        Environment.Exit(0);
                    }
                    else
                    {
                        msg =
                            $"Unknown installer mode found ({mode}). This is invalid.";
                        Logger.Error(msg);
                        DisplayUtils.DisplayError(msg);
                        // Thrown inside the try, so the catch below handles it like any other
                        // failure: report, log, copy logs and exit with -1.
                        throw new InvalidOperationException(msg);
                    }
                }
                catch (Exception e1)
                {
                    // Any exception from the Help, Silent or UpgradeAgent work ends here. It is
                    // reported to Sentry with the log path, and logs are copied where possible,
                    // before the process exits with -1.
                    SentryLogger.CaptureException(e1, LogFilePath);
                    msg =
                        $"An error has occurred while running the installer (mode={mode}). Message: {e1.Message}";
                    Logger.Error(msg, e1);
                    DisplayUtils.DisplayError(msg);
                    // This copy is not guarded. If it throws, for example because the agent
                    // directory cannot be written, the exception leaves the catch block before
                    // Environment.Exit(-1) is reached.
                    CopyInstallationLogFiles();
                    Environment.Exit(-1);
                }
                finally
                {
                    // poor mans pause without ugly console window
                    System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                }

            }


        }

      

        /// <summary>
        /// Handler for exceptions raised on the UI dispatcher thread. It shows the message in a box
        /// instead of letting the application crash.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender,
            System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show("An unhandled exception just occurred: " + e.Exception.Message, "Error",
                MessageBoxButton.OK, MessageBoxImage.Warning);

            // Marking the exception handled keeps the dispatcher and the wizard running after the
            // user closes the message box.
            e.Handled = true;
        }

        public const int MaxRestartAttempts = 5;
        public const int SecondsBetweenStartAttempts = 60;
        private const int AgentCopyFilesTimeoutSeconds = 60;
        private const int AgentInitializeStateRepoTimeoutSeconds = 30;

        /// <summary>
        /// Copies the installer's log files into the logs\install folder under
        /// AgentInstallationDirectory. It takes the source folder from LogFilePath with its file
        /// name removed.
        /// </summary>
        public static void CopyInstallationLogFiles()
        {
            if (AgentInstallationDirectory == null)
            {
                Logger.Warn($"Agent installation directory is null, cannot copy installation log files");
                return;
            }
            // Splits on backslashes and drops the last segment, the file name. For example,
            // ".\logs\telsarel_installer_X.log" gives [".", "logs", "telsarel_installer_X.log"],
            // and the combined result is ".\logs".
            var installationLogDirectoryArray = LogFilePath.Split('\\');
            // LogFilePath is set in the constructor, so it is not null once an App exists. A path
            // without any backslash would leave an empty array here.
            var installationLogDirectoryNoFile = new string[installationLogDirectoryArray.Length - 1];
            Array.Copy(installationLogDirectoryArray, installationLogDirectoryNoFile, installationLogDirectoryArray.Length - 1);
            var destinationDirectory = Path.Combine(new[] {AgentInstallationDirectory, "logs", "install"});
            if (!Directory.Exists(destinationDirectory))
            {
                // Creates the whole path, including any missing parent folders under the agent
                // directory.
                Directory.CreateDirectory(destinationDirectory);
            }
            // Every .log file in the log folder is picked up, not only the current run's file, so
            // logs from earlier installer runs are copied too.
            var installerLogFiles = Directory.GetFiles(Path.Combine(installationLogDirectoryNoFile), "*.log");
            foreach (var installerLogFilePath in installerLogFiles)
            {
                var pathArray = installerLogFilePath.Split('\\');
                // The copy keeps the source file name and overwrites an existing file of the same
                // name, so repeated runs refresh the copies instead of failing.
                File.Copy(installerLogFilePath, Path.Combine(destinationDirectory, pathArray[pathArray.Length - 1]), true);
            }
            DisplayUtils.DisplayInfo($"Copied installation log files into agent log directory");

        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Wrapped so that base.OnExit always runs, even if writing the exit log line throws.
            try
            {
                Logger.Info("Exiting installer.");
            }
            finally
            {
                base.OnExit(e);
            }
        }

        public static string LogFilePath { get; private set; }
        /// <summary>
        /// Builds the file logging in code: one file appender with a timestamped path is added to
        /// the log4net root logger, which is set to the Debug level.
        /// </summary>
        private static void ConfigureLogger()
        {
            var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();

            // Each line holds a millisecond timestamp, the level padded to five characters, the
            // thread id padded to three, and the message.
            var layout = new log4net.Layout.PatternLayout { ConversionPattern = "%date{yyyy-MM-dd HH:mm:ss.fff} %-5level [%3thread] %message %newline" };
            layout.ActivateOptions();

            // Calc log file path
            // Format: .\logs\telsarel_installer_yyyy-MM-dd_HH-mm-ss.log
            var logFilePath = $@".\logs\telsarel_installer_{DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}.log";
            // The name has one-second resolution, so two installer runs started in the same second
            // write to the same file. AppendToFile keeps the earlier run's lines.
            LogFilePath = logFilePath;
            var fileAppender = new log4net.Appender.FileAppender()
            {
                File = logFilePath,
                AppendToFile = true,
                Layout = layout
            };
            // ActivateOptions applies the File and Layout settings and opens the file. The
            // appender does not write before this call.
            fileAppender.ActivateOptions();

            hierarchy.Root.AddAppender(fileAppender);
            // Debug is the root threshold, so Debug, Info, Warn and Error events are all written
            // to the file.
            hierarchy.Root.Level = log4net.Core.Level.Debug;
            // Marks the repository as configured, so log4net treats the appender added in code as
            // an active configuration.
            hierarchy.Configured = true;
        }
    }
}
