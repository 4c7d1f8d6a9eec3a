using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Types;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    /// <summary>
    /// Interaction logic for ProcessInstallationPage.xaml
    /// </summary>
    public partial class ProcessInstallationPage : BasePage
    {
        #region Private members

        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Loading text. Changes Installing to Installing., to Installing.., Installing..., and loops.
        /// </summary>
        private readonly string[] _loadingText = { "Installing", "Installing.", "Installing..", "Installing..." };

        /// <summary>
        /// Interval between changing the LoadingText.Text, in milliseconds.
        /// </summary>
        private const int LoadingTextChangeInterval = 800;

        /// <summary>
        /// Forces the loading text animation to stop. That is, toggles true after job is finished.
        /// </summary>
        private bool _finished = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor. This method processes the activities to actually execute the installation.
        /// It loads the installer runtime and runs it as an asynchronous task, gathering success or
        /// failure notifications, while LoadingText.Text is animated until the installation finishes.
        /// </summary>
        public ProcessInstallationPage()
        {
            // Exceptions while building the page are reported to Sentry and rethrown. Failures
            // inside the install task are handled by the task and its continuation instead.
            try
            {
                Logger.Info($"Constructing ProcessInstallationPage. Will start the installer runtime...");

                #region Initializing

                // Initializes the user interface.
                InitializeComponent();

                Logger.Debug($"Starting loading text animation");
                
                // Starts the thread. 
                new Thread(AnimateLoadingText)
                {
                    // A background thread never keeps the process alive after Shutdown. Its loop
                    // ends only through _finished.
                    IsBackground = true
                }.Start();

                #endregion

                #region Installation

                // This must run here on the UI thread. The continuation below is queued on this
                // scheduler so it can touch the page and NavigationService. Without a
                // synchronization context, FromCurrentSynchronizationContext throws.
                Logger.Info("Extracting STAThread scheduler from TaskScheduler.FromCurrentSynchronizationContext...");

                // Gets a reference for the STAThread Context Scheduler.
                var taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

                Logger.Info("Obtained scheduler... Preparing to execute the install as an asynchronous task...");

                // Start (under the hood) the installation as a separate task.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    try
                    {
                        Logger.Info($"Loading installer runtime from Application.Current resources...");

                        var installerRuntime = App.GetInstallerRuntimeFromResources();

                        // A missing runtime becomes an exception so it takes the faulted path:
                        // logged, sent to Sentry and shown on the error page.
                        if (installerRuntime == null)
                        {
                            Logger.Error("ERROR: installerRuntime == null");
                            throw new InvalidOperationException("Installer runtime is null. Please report this problem to Telsarel.");
                        }

                        Logger.Info($"Loading installation details from Appplication.Current properties...");

                        // Loads the installation details.
                        var installationDetails = App.GetInstallationFromProperties();

                        Logger.Info($"Preparing to execute runInstallation...");

                        // Executes the installation, using the installation object to retrieve extra details like the artifacts URL.
                        var result = installerRuntime.RunInstallation(installationDetails,
                            new Dictionary<string, string>
                            {
                                { "base64EncodedMasterKeyPublicKey", App.MasterKeyPublicKey },
                                { "sentryIoEnvironment", "production" } // set to development for use during development and uat.
                            });

                        // A null result skips the reporting block below. The continuation then
                        // treats it as a failure with no message.
                        Logger.Info($"Finished runInstallation...");

                        // If the installation did not complete successfully, we need to collect telemetry, report it to Sentry and move on.
                        if (result?.Result == false)
                        {
                            // The same result object is returned to the continuation, so the error
                            // page also gets this message instead of an empty one.
                            if (string.IsNullOrEmpty(result.Message))
                            {
                                result.Message = "Installation failed without a failure message. Attaching log to this Sentry message.";
                            }

                            // Stops the log writing, updates the install log file, emits a Sentry messages and attaches the full log with the install activity
                            Logger.CloseFile();

                            // The first of two Sentry messages carries the log. A second one with
                            // the extended-info file follows, so each failed result yields two
                            // messages.
                            SentryLogger.CaptureMessage(result.Message, App.LogFilePath);

                            // 2019-04-29: We're making an effort to capture this data because the client is requested to do so
                            // to help our support team during troubleshooting activities. We will need to progressively add 
                            // more components as they become available.
                            var agentInstallLocationPath = string.Empty;
                            // Both paths stay empty when there is no manifest. CaptureExtendedInfo
                            // is still called with them.
                            var nodeJsInstallLocationPath = string.Empty;

                            if (installationDetails?.Manifest != null)
                            {
                                agentInstallLocationPath = DynamicHelper.GetValueOrDefault<string>(installationDetails.Manifest, "agent.installLocation");
                                // Only components[0] is consulted. Its InstallLocationRoot is
                                // preferred over its installLocation.
                                nodeJsInstallLocationPath = DynamicHelper.GetValueOrDefault<string>(installationDetails.Manifest, "components[0].InstallLocationRoot");

                                // 2019-04-30: In the case the installer selects to use pre-existing Node.js... the setting
                                // will be available at components[0].installLocation from the Node.js component.
                                if (string.IsNullOrEmpty(nodeJsInstallLocationPath))
                                {
                                    nodeJsInstallLocationPath = DynamicHelper.GetValueOrDefault<string>(installationDetails.Manifest, "components[0].installLocation");
                                }
                            }

                            // Captures information about the executables.
                            var extendedInfoPath = SentryLogger.CaptureExtendedInfo(agentInstallLocationPath, nodeJsInstallLocationPath, "Extended information file");

                            // Captures the error message.
                            SentryLogger.CaptureMessage(result.Message, extendedInfoPath);

                            Logger.Info($"Install log and extra-data attached to Sentry messages.");
                        }

                        // Captures the install log and moves it to the install destinations.
                        App.CopyInstallationLogFiles();

                        // Returns the value from the installer.
                        return result;
                    }
                    catch (Exception e)
                    {
                        // This covers anything thrown in the task, including the null-runtime
                        // check. Rethrowing keeps the task faulted so the continuation shows the
                        // error page.
                        Logger.Error($"Task Exception: {e.Message}", e);

                        // Reports the exception to Sentry.
                        SentryLogger.CaptureException(e);

                        throw;
                    }
                }
                // Notifies the interface once the task is done.
                ).ContinueWith((t) =>
                {
                    // Runs after both success and fault, on the UI scheduler captured above, so
                    // FinishInstallation can navigate.
                    if (t.IsFaulted)
                    {
                        // GetBaseException unwraps the AggregateException, so the page shows the
                        // original exception and its message rather than the wrapper's.
                        var exception = t.Exception?.GetBaseException();
                        FinishInstallation(false, exception?.Message, exception);
                    }
                    else
                    {
                        // Only a non-null result whose Result is true counts as success. Anything
                        // else, including a null result, goes to the error page.
                        FinishInstallation(t.Result?.Result == true, t.Result?.Message);
                    }
                }, taskScheduler);

                #endregion
            }
            catch (Exception e)
            {
                // Logs the error.
                Logger.Error($"Exception: {e.Message}", e);

                // Reports the exception to Sentry.
                SentryLogger.CaptureException(e);

                // Throws the exception, let it crash.
                throw;
            }
        }

        /// <summary>
        /// Animates the loading text. Toggles between the wait cycles. After LoadingText.Text updating, 
        /// the thread goes in wait mode until the next call.
        /// </summary>
        private void AnimateLoadingText()
        {
            // _finished is checked only between full cycles, so the label can keep changing for up
            // to 4 s after it is set.
            while (!_finished)
            {
                try
                {
                    // Dispatches the value...
                    DispatcherOperation dispatcherOperation = null;
                    
                    // Goes through each cycle...
                    foreach (var text in _loadingText)
                    {
                        try
                        {
                            // Attempts to dispatch the information...
                            if (dispatcherOperation == null || dispatcherOperation.Status == DispatcherOperationStatus.Completed)
                            {
                                // A new update is queued only after the previous one completed, so
                                // a busy UI thread never builds a backlog. A text whose turn comes
                                // while one is pending is skipped.
                                Action action = delegate
                                {
                                    LoadingText.Text = text;
                                };

                                dispatcherOperation = Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
                            }
                        }
                        finally
                        {
                            // Each text keeps its 800 ms slot whether or not its update was
                            // queued.
                            Thread.Sleep(LoadingTextChangeInterval);
                        }
                    }
                }
                finally
                {
                    // This extra pause holds "Installing..." for 1.6 s before the cycle restarts.
                    Thread.Sleep(LoadingTextChangeInterval);
                }
            }
        }
        
        /// <summary>
        /// Called by the asynchronous task once the installation is completed.
        /// </summary>
        /// <param name="isSuccessful"></param>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        private void FinishInstallation(bool isSuccessful, string message, Exception exception = null)
        {
            // This runs on the UI thread through the continuation. Errors here are reported to
            // Sentry and rethrown on the dispatcher.
            try
            {
                Logger.Info($"User clicked Finish... Processing data and moving to next step in the wizard.");

                // Stops the loading text.
                _finished = true;

                // Moves to the next step in the process: installation success... or installation error.
                if (isSuccessful)
                {
                    var success = new InstallationSuccessPage();

                    // NavigationService is null when the page has no navigation host. Nothing then
                    // happens and this page stays shown.
                    NavigationService?.Navigate(success);
                }
                else
                {
                    // message is null when the result was null or the fault carried no exception.
                    var error = new InstallationErrorPage(message, exception);

                    NavigationService?.Navigate(error);
                }
            }
            catch (Exception e)
            {
                // Logs the error.
                Logger.Error($"Exception: {e.Message}", e);

                // Reports the exception to Sentry.
                SentryLogger.CaptureException(e);

                // Throws the exception, let it crash.
                throw;
            }
        }

        /// <summary>
        /// Cancel button click event handler. Kills the application.
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // Shutdown ends the process. _finished is read only by the animation loop.
            Logger.Info($"Cancel button clicked.");

            // Kills the install thread (In case the User clicked on the X to close the window.)
            _finished = true;

            // Kills the installer.
            System.Windows.Application.Current.Shutdown();
        }
        #endregion
    }
}
