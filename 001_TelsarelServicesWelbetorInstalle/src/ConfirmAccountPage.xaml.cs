using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Libraries.Logging;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    /// <summary>
    /// Interaction logic for ConfirmAccountPage.xaml
    /// </summary>
    public partial class ConfirmAccountPage : BasePage
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Creates a new instance of ConfirmAccountPage
        /// </summary>
        public ConfirmAccountPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new instance of ConfirmAccountPage
        /// </summary>
        /// <param name="installation">Used to populate the account informatoin</param>
        public ConfirmAccountPage(Installation installation) : this()
        {
            try
            {
                InstallerRuntime installerRuntime = App.GetInstallerRuntimeFromResources();

                Logger.Info("Installation: " + JsonConvert.SerializeObject(installation, Formatting.Indented));

                string configJsonFile = Path.Combine((string)installation.Manifest.agent.installLocation, "config.json");

                string partialConfig = installerRuntime.InstallationOptions.PartialConfigJson;
                string fullConfig = installerRuntime.InstallationOptions.FullConfigJson;
                bool hasPartialConfig = !String.IsNullOrWhiteSpace(partialConfig);
                bool hasFullConfig = !String.IsNullOrWhiteSpace(fullConfig);

                // Any config.json left in the agent install folder is removed first, so only a file
                // written by this page can be there afterwards. When a profile is in use, nothing
                // is written here.
                if (File.Exists(configJsonFile))
                {
                    File.Delete(configJsonFile);
                }

                if (installerRuntime != null)
                {
                    BusinessEntitySummary baSummary = installerRuntime.GetBusinessEntitySummary(installation.BusinessEntityId);

                    // A ProfileId above zero selects the profile path. Zero or less means the
                    // account has no profile, and only local files can supply settings.
                    if (installation.ProfileId > 0)
                    {
                        int pid = int.Parse(installation.ProfileId.ToString());
                        ComponentProfile profile = installerRuntime.GetComponentProfile(installation.ProfileBusinessEntityId.Value, pid);

                        if (profile == null)
                        {
                            string errMsg = $"The profile ID {pid} located in account {installation.ProfileBusinessEntityId.Value} was not found.";
                            Logger.Error(errMsg);
                            throw new Exception(errMsg);
                        }

                        // Merge any local configurations with the Profile settings
                        // If there is a full UTG config json file, ask the user if they'd like to overwrite the settings
                        // that exist in the profile with the settings that are in the json file. This user might have manually edited the
                        // config.json in the event of an upgrade, and they might not want to overwrite with the profile. They can cancel
                        // the upgrade or if this is a fresh install, cancel and set the json prior to installation. Or proceed with the
                        // profile
                        if (hasFullConfig)
                        {
                            Logger.Warn("The installation manifest for this verification code has a profile. However, there is also a full UTG config json at .\\full_config.json. Asking the user how to move forward.");
                            
                            MessageBoxResult mbr = MessageBox.Show(@"The installation manifest for this verification code has a profile. However, there is also a full UTG config json at .\full_config.json. Do you want the local JSON file to override the profile? Yes, will use the local file UTG settings instead of the profile. No, will use the profile. Cancel will exit.", 
                                "Use local UTG config JSON?", MessageBoxButton.YesNoCancel);

                            // Yes replaces the whole profile config with the local full config.
                            // Any partial config is ignored in this branch. Closing the dialog
                            // also returns Cancel.
                            if (mbr == MessageBoxResult.Yes)
                            {
                                Logger.Info("User chose Yes. Will use the provided local full UTG config JSON instead of the profile.");
                                JObject configToUse = JObject.Parse(fullConfig);
                                profile.Config = configToUse;
                            }
                            else if (mbr == MessageBoxResult.No)
                            {
                                Logger.Info("User chose No. Will use the profile instead of the local config JSON.");
                                // Nothing to do. Install with the profile.
                            }
                            else if (mbr == MessageBoxResult.Cancel)
                            {
                                Logger.Info("User chose to Cancel and exit the installer. Exiting...");
                                // This ends the process at once with exit code -1, so no later
                                // wizard step runs.
                                Environment.Exit(-1);
                            }
                        }
                        else if (hasPartialConfig)
                        {
                            Logger.Info("This installation manifest has a profile and a partial config was found on disk. Merging the partial config into the profile");

                            // The profile config is turned into a JSON string for the merge and
                            // parsed back into a JObject afterwards.
                            dynamic profileConfig = JsonConvert.SerializeObject(profile.Config);

                            // NOTE: Config contains a little bit of non-strict JSON, but it's meant to be interpreted by the GUI and 
                            // in a strongly typed manner. 
                            var json = ComponentConfig.MergePartialConfigJson(partialConfig, profileConfig);
                            dynamic d = JObject.Parse(json);

                            profile.Config = d;
                            Logger.Info("Finished merging JSON and setting new config object based on merged config");
                        }

                        // Later steps get the chosen, overridden or merged settings from this
                        // stored profile, not from config.json.
                        App.SetComponentProfileInProperties(profile);

                        ProfileNameLabel.Content = profile.Name;
                    }
                    else
                    {
                        ProfileNameLabel.Content = "None";

                        // A partial config needs something to merge into. With no profile and no
                        // full config, the constructor throws and the page is never shown.
                        if (hasPartialConfig && !hasFullConfig)
                        {
                            string errMsg = $"A partial UTG config JSON was provided, but no full config nor profile was found to merge it with. This is invalid. Will exit the installer.";
                            Logger.Error(errMsg);
                            throw new Exception(errMsg);
                        }
                        else if (hasFullConfig)
                        {
                            // Merge if partial exists including Null-value overrides
                            if (hasPartialConfig)
                            {
                                Logger.Info("Found a partial config and a full config. Merging the two with the partial config taking precedence and using this to set the UTG config during installation.");

                                // The partial config is passed first so that its values win over
                                // the full config, as the log line states.
                                string mergedJson = ComponentConfig.MergePartialConfigJson(partialConfig, fullConfig, true);
                                InstallerRuntime.WriteConfigFile(configJsonFile, mergedJson);
                            }
                            else
                            {
                                // With no partial config, the full config is written exactly as it
                                // was provided.
                                InstallerRuntime.WriteConfigFile(configJsonFile, fullConfig);
                            }
                        }
                        else
                        {
                            Logger.Info("No UTG config files were found on-disk. Continuing installation without pre-defined config.");
                        }

                        
                    }

                    // The account name is shown whether or not a profile was found.
                    AccountNameLabel.Content = baSummary.Name;
                }
                else
                {
                    Logger.Warn("No installerRuntime found. This has never been an error prior, but this could indicate a bad program state.");
                }
            }
            catch (Exception ex)
            {
                // The error is reported to Sentry and the log, then rethrown. The caller sees the
                // failure, and no half-built page is used.
                SentryLogger.CaptureException(ex, App.LogFilePath);
                Logger.Error(ex.Message, ex);
                throw;
            }
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void Retry_Button_Click(object sender, RoutedEventArgs e)
        {
            // Retry goes back to the previous page so that another verification code can be
            // entered. If the page is not hosted in navigation, the click does nothing.
            NavigationService?.GoBack();
        }

        private void Confirm_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Info("User clicked Confirm... Moving to next step in the wizard.");
                // A new attributes page is created on every Confirm click.
                ComponentAttributesPage page = new ComponentAttributesPage();
                NavigationService?.Navigate(page);
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex, App.LogFilePath);
                Logger.Error(ex.Message, ex);
                throw;
            }
        }
    }
}
