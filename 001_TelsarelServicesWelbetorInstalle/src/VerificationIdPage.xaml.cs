/*
 * Drives the installer page where the user enters a verification ID. The constructor pre-fills the
 * box from the installer runtime's options. On submit, the trimmed ID is checked for length, then
 * looked up through the runtime, and the result is stored in the application's properties. A found
 * installation goes through a check for an existing agent directory and then an access-token
 * exchange. After that, the page either navigates to ConfirmAccountPage or shows an error on the
 * page itself.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Sentry;
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Logging;
using Telsarel.Services.Welbetor.Libraries;

#pragma warning disable CA1416

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    /// <summary>
    /// Interaction logic for VerificationIdPage.xaml
    /// </summary>
    public partial class VerificationIdPage : BasePage
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// Holds the installation found by the latest submit and is passed on to
        /// ConfirmAccountPage.
        /// </summary>
        private Libraries.Entities.Installation _installation;
        private const string InvalidVerificationIdPageBody = "The entered verification ID is invalid. The verification ID must be eight alphanumeric characters. " +
                                                             "If the verification ID is not available, contact your Telsarel Command Center Administrator.";
        private const string UnauthorizedVerificationIdPageBody = "The verification ID entered has expired. Please verify that the correct verification ID was provided " +
                                                                    "and entered. If the problem persists, contact your Telsarel Command Center Administrator.";

        public VerificationIdPage()
        {
            // Failures are reported to Sentry and the log, then rethrown, so constructing the page
            // fails rather than showing a half-initialised page.
            try
            {
                InitializeComponent();

                // Add text from config this can be used to pre-fill the verification ID text box.
                InstallerRuntime runtime = App.GetInstallerRuntimeFromResources();
                // Pre-fills only when the configured ID is not null, empty or whitespace.
                if (!string.IsNullOrWhiteSpace(runtime.InstallationOptions.VerificationId))
                {
                    VerificationId.Text = runtime.InstallationOptions.VerificationId;
                }
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex);
                Logger.Error(ex.Message, ex);
                throw;
            }
        }

        private void Submit_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The verification ID should be 8 characters in length.
                string verificationId = VerificationId.Text.Trim();
                // Only the length is checked here. For example, " ab12cd34 " trims to eight
                // characters and proceeds, while a seven-character entry goes to the invalid-ID
                // message in the else branch.
                if (verificationId.Length == 8)
                {
                    // Set the verification ID for logging.
                    SentrySdk.ConfigureScope(scope => { scope.SetTag("VerificationId", verificationId.ToLowerInvariant().Trim()); });

                    InstallerRuntime runtime = App.GetInstallerRuntimeFromResources();
                    // When no runtime is available, the click changes nothing on the page.
                    if (runtime != null)
                    {
                        // A null result means the ID matched no installation.
                        // SetInstallationInProperties is called before that test, so it also
                        // receives null.
                        _installation = runtime.GetInstallation(verificationId);

                        // Set common installation properties
                        App.SetInstallationInProperties(_installation);

                        if (_installation == null)
                        {
                            VerificationIdBorder.BorderBrush = Brushes.Red;
                            VerificationIdErrorImage.Visibility = Visibility.Visible;
                            VerificationIdPageBody.Text = InvalidVerificationIdPageBody;
                        }
                        else
                        {
                            // Validate that agent install directory doesn't already exists, warn customer if it does
                            try
                            {
                                // The directory comes from the manifest's "agent.installLocation"
                                // entry and is saved on App before the existence check.
                                string agentInstallDirectory = DynamicHelper.GetValueOrDefault<string>(_installation.Manifest, "agent.installLocation");

                                // Set the Agent installation directory
                                App.AgentInstallationDirectory = agentInstallDirectory;

                                // The dialog appears only if the directory exists. Answering No
                                // ends the process with exit code -1.
                                if (Directory.Exists(agentInstallDirectory) && MessageBox.Show($"WARNING: The Agent directory {agentInstallDirectory} already exists. Thus, it seems there was a previous command center installation on this machine. \n\nDo you want to continue this installation? Press \"Yes\" to continue the installation, or \"No\" to exit.",
                                        "Agent install directory already exists", MessageBoxButton.YesNo) == MessageBoxResult.No)
                                {
                                    Environment.Exit(-1);
                                }
                            }
                            catch (Exception ex)
                            {
                                SentryLogger.CaptureException(ex);
                            }

                            // Preflight the installation data
                            // This line will ensure the access key has been aquired
                            Guid authenticationCode = DynamicHelper.GetValueOrDefault<Guid>(_installation.Manifest, "credentials.authenticationCode");
                            // Exchanging the manifest's authentication code also proves the code
                            // is still usable before moving on.
                            var accessToken = runtime.ExchangeAuthCodeForAccessToken(authenticationCode);

                            // No access token means the authorization code is expired
                            if (accessToken == Guid.Empty)
                            {
                                // This branch clears the entry and replaces the message but leaves
                                // the border and error image as they were.
                                VerificationId.Text = "";
                                VerificationIdPageBody.Text = UnauthorizedVerificationIdPageBody;
                            }
                            else
                            {
                                ConfirmAccountPage confirmAccountPage = new ConfirmAccountPage(_installation);
                                // If the page is not hosted in a navigation container,
                                // NavigationService is null and no navigation happens.
                                NavigationService?.Navigate(confirmAccountPage);
                            }
                        }
                    }
                }
                else
                {
                    VerificationIdBorder.BorderBrush = Brushes.Red;
                    VerificationIdErrorImage.Visibility = Visibility.Visible;
                    VerificationIdPageBody.Text = InvalidVerificationIdPageBody;
                }
            }
            catch (Exception ex)
            {
                // When the directory was not set before the exception, it is filled with whatever
                // GetValueOrDefault returns for a null manifest.
                if (App.AgentInstallationDirectory == null)
                {
                    App.AgentInstallationDirectory = DynamicHelper.GetValueOrDefault<string>(null, "agent.installLocation");
                }
                VerificationIdBorder.BorderBrush = Brushes.Red;
                VerificationIdErrorImage.Visibility = Visibility.Visible;
                // The exception message is appended so the user sees the cause on the page.
                VerificationIdPageBody.Text = "A problem occurred while trying to verify verification id. " + ex.Message;
                // Unlike the constructor, this report includes the log file path and the exception
                // is not rethrown.
                SentryLogger.CaptureException(ex, App.LogFilePath);
                Logger.Error(ex.Message, ex);
            }
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // Shuts down the whole application rather than just closing this page.
            Application.Current.Shutdown();
        }

        // Remove spaces from text when focus is lost but only spaces
        private void VerificationId_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Only space characters are removed. Tabs and other whitespace stay until Submit trims
            // the ends.
            if (sender is TextBox textBox)
                textBox.Text = textBox.Text.Replace(" ", string.Empty);
        }
    }
}
