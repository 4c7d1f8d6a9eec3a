/*
 * Runs the wizard step where the user enters merchant, nickname, location, lane and file id for
 * the component. These fields are prefilled from the installer runtime's installation options. For
 * installations that are not of the Existing type, the page also shows a component download
 * location. That location comes from the options when their override flag is set, and otherwise
 * from the first component in the installation manifest. On Next, the page validates the entered
 * values and writes the download choice back into the shared installation options. It then creates
 * the agent installation directory, writes the components file into it, and moves on to the device
 * details page or straight to the installation page, depending on the component profile.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows;
using Telsarel.Libraries.Logging;
using System.Windows.Controls;
using Telsarel.Libraries.Dynamic;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    /// <summary>
    /// Interaction logic for ComponentAttributesPage.xaml
    /// </summary>
    public partial class ComponentAttributesPage : BasePage
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Download location read from the manifest in the constructor. It stays null when the
        /// options override applies or the installation is Existing. Next compares the edited URI
        /// against it to decide whether the URI counts as an override.
        /// </summary>
        private string manifestComponentDownloadLocation;
        /// <summary>
        /// Read once when the page is created, before the constructor body runs. It may be null,
        /// which Next treats as having no devices.
        /// </summary>
        private readonly ComponentProfile _componentProfile = App.GetComponentProfileFromProperties();

        public ComponentAttributesPage()
        {
            try
            {
                InitializeComponent();

                var installerRuntime = App.GetInstallerRuntimeFromResources();

                if (!string.IsNullOrWhiteSpace(installerRuntime.InstallationOptions.MerchantDescription))
                {
                    Merchant.Text = installerRuntime.InstallationOptions.MerchantDescription;
                }

                if (!string.IsNullOrWhiteSpace(installerRuntime.InstallationOptions.ComponentNickname))
                {
                    Nickname.Text = installerRuntime.InstallationOptions.ComponentNickname;
                }
                else
                {
                    // Without a configured nickname, the box defaults to the machine's first IPv4
                    // address, or gets null text when none is found.
                    Nickname.Text = GetMachineIpAddress()?.ToString(); 
                }
                if (!string.IsNullOrWhiteSpace(installerRuntime.InstallationOptions.Location))
                {
                    Location.Text = installerRuntime.InstallationOptions.Location;
                }

                if (!string.IsNullOrWhiteSpace(installerRuntime.InstallationOptions.Lane))
                {
                    Lane.Text = installerRuntime.InstallationOptions.Lane;
                }

                if (!string.IsNullOrWhiteSpace(installerRuntime.InstallationOptions.FileId))
                {
                    FileId.Text = installerRuntime.InstallationOptions.FileId;
                }
            
                var installation = App.GetInstallationFromProperties();
                // The download label and box are only made visible here, and only for
                // installations that are not Existing.
                if (installation.Type != InstallationType.Existing)
                {
                    if (installerRuntime.InstallationOptions.UtgDownloadUriOverride)
                    {
                        ComponentDownloadUri.Text = installerRuntime.InstallationOptions.UtgDownloadUri;
                    }
                    else
                    {
                        // Reads downloadLocation of the first element of the manifest's
                        // components, or null as the string default when that path yields nothing.
                        this.manifestComponentDownloadLocation = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "components[0].downloadLocation");
                        ComponentDownloadUri.Text = manifestComponentDownloadLocation;
                    }
                    ComponentDownloadUriLabel.Visibility = Visibility.Visible;
                    ComponentDownloadUri.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                // Reports to Sentry with the log file, logs, then rethrows so that constructing
                // the page fails.
                SentryLogger.CaptureException(e, App.LogFilePath);
                Logger.Error(e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// Resolves this host's DNS entry and returns its first IPv4 (InterNetwork) address,
        /// skipping IPv6 entries. For example, a list holding an IPv6 address followed by an IPv4
        /// address yields the IPv4 one. Returns null when the list is empty, holds no IPv4 address,
        /// or resolution throws.
        /// </summary>
        public static IPAddress GetMachineIpAddress()
        {
            IPAddress deviceIpAddress = null;
            try
            {
                string strHostName = Dns.GetHostName();

                IPAddress[] addr = Dns.GetHostEntry(strHostName).AddressList;

                if (addr.Length == 0)
                {
                    return deviceIpAddress;
                }

                foreach (var ipAddress in addr)
                {
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        deviceIpAddress = ipAddress;
                        break;
                    }
                }

                return deviceIpAddress;
            }
            catch (Exception e)
            {
                // Failures are reported without the log file path and then swallowed, so callers
                // get null rather than an exception.
                SentryLogger.CaptureException(e);

                return null;
            }
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole installer, not just this wizard step.
            Application.Current.Shutdown();
        }

        private void Back_Button_Click(object sender, RoutedEventArgs e)
        {
            NavigationService?.GoBack();
        }

        private void Next_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Info("User clicked Next... Processing data and moving to next step in the wizard.");

                // These keys are the ones ValidateComponentAttributes reads, and all five values
                // are passed on to the components file.
                var componentAttributes = new Dictionary<string, string>
                {
                    {"merchant", this.Merchant.Text},
                    {"nickname", this.Nickname.Text},
                    {"location", this.Location.Text},
                    {"lane", this.Lane.Text},
                    {"fileId", this.FileId.Text},
                };

                if (!ValidateComponentAttributes(componentAttributes))
                {
                    ShowWarning("Merchant and Location are required.");
                    return;
                }

                var installerRuntime = App.GetInstallerRuntimeFromResources();
                var installation = App.GetInstallationFromProperties();

                // Existing installations never use a custom download URI, so any override flag
                // carried in the options is cleared.
                if (installation.Type == InstallationType.Existing)
                {
                    installerRuntime.InstallationOptions.UtgDownloadUriOverride = false;
                }
                else
                {
                    var componentDownloadUri = this.ComponentDownloadUri.Text;

                    if (String.IsNullOrWhiteSpace(componentDownloadUri))
                    {
                        ShowWarning("The UTG Download Location is required.");
                        return;
                    }
                    
                    installerRuntime.InstallationOptions.UtgDownloadUri = this.ComponentDownloadUri.Text;
                    
                    // Override means the box differs from the manifest value. When the options
                    // already supplied an override, the manifest field is null, so any non-blank
                    // entry keeps the flag true.
                    var isOverride = (this.manifestComponentDownloadLocation != this.ComponentDownloadUri.Text);
                    installerRuntime.InstallationOptions.UtgDownloadUriOverride = isOverride;
                }
                
                var installationDirectory = "";
                try
                {
                    // The directory must be created before the components file is written, and the
                    // path returned here is where that file goes.
                    installationDirectory = App.CreateAgentInstallationDirectory(installation, installerRuntime);
                }
                catch (Exception exception)
                {
                    SentryLogger.CaptureException(exception, App.LogFilePath);
                    ShowErrorAndExit(exception.Message);
                }
                
                try
                {
                    App.WriteAgentComponentsFile(installation,installerRuntime, installationDirectory, componentAttributes);
                }
                catch (Exception exception)
                {
                    SentryLogger.CaptureException(exception, App.LogFilePath);
                    ShowErrorAndExit(exception.Message);
                }

                // Comparing with true makes a null profile fall through to the installation page.
                if (_componentProfile?.HasDevices() == true)
                {
                    var page = new DeviceDetailsPage();
                    NavigationService?.Navigate(page);
                }
                else
                {
                    var page = new ProcessInstallationPage();
                    NavigationService?.Navigate(page);
                }
            }
            catch (Exception exception)
            {
                SentryLogger.CaptureException(exception, App.LogFilePath);
                Logger.Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Requires merchant, location and nickname to be non-empty, while lane and fileId may be
        /// blank. A missing key throws KeyNotFoundException. Whitespace-only values count as
        /// non-empty, so a single space passes.
        /// </summary>
        public bool ValidateComponentAttributes(Dictionary<string,string> componentAttributes)
        {
            var merchant = componentAttributes["merchant"];
            var location = componentAttributes["location"];
            var nickname = componentAttributes["nickname"];

            var valid = false;
            if (merchant.Length > 0 && location.Length > 0 && nickname.Length>0)
            {
                valid = true;
            }

            return valid;
        }
    }
}
