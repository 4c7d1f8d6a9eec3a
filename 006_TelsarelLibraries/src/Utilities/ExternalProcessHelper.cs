/*
 * Runs external executables and manages Windows services, reporting outcomes as bools.
 * RunAndWaitForExit starts a windowless process, streams its stdout and stderr lines into the log
 * through the two handlers, and succeeds only on exit code 0. The service methods work through
 * ServiceController and ServiceInstaller, and UninstallWindowsService first calls
 * StopWindowsService when the service is not stopped. Every public method catches its own errors,
 * logs them and returns false, so false can mean either a failed operation or an exception.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration.Install;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Telsarel.Libraries.Logging;

namespace Telsarel.Libraries.Utilities {

    public static class ExternalProcessHelper {

        #region Locals

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Milliseconds between polls in the wait loop of RunAndWaitForExit.
        /// </summary>
        internal const int ProcessLoopSleepTime     = 100;
        /// <summary>
        /// Default wait in seconds for StartWindowsService to reach Running.
        /// </summary>
        internal const int DefaultServiceStartTimeout = 60;
        /// <summary>
        /// Default wait in seconds for StopWindowsService, also passed by UninstallWindowsService.
        /// </summary>
        internal const int DefaultServiceStopTimeout  = 60;
        #endregion

        #region Public Methods

        /// <summary>
        /// Runs an external process at the specified location, waiting until the process exits
        /// to return the result.
        /// </summary>
        /// <param name="executableFileLocation"></param>
        /// <param name="arguments"></param>
        /// <param name="timeoutSeconds"></param>
        /// <param name="killOnTimeout"></param>
        /// <returns></returns>
        public static bool RunAndWaitForExit(string executableFileLocation, string arguments = null, int timeoutSeconds = 0, bool killOnTimeout = false) {
            // A timeoutSeconds of zero or less waits with no limit. A timeout returns false
            // whether or not the process is killed, and a failure to start returns false through
            // the catch.
            Logger.Info($"Begin: Parameters: {nameof(executableFileLocation)}={executableFileLocation}, {nameof(arguments)}={arguments}, {nameof(timeoutSeconds)}={timeoutSeconds}, {nameof(killOnTimeout)}={killOnTimeout}");
            bool result = false;

            try {
                Process process = new Process {
                    StartInfo = {
                        FileName = executableFileLocation,
                        Arguments = arguments ?? string.Empty,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    }
                };

                // Hook up handlers for process console output to surface messages in our logs.
                process.OutputDataReceived += StandardOutputDataReceivedHandler;
                // These handlers run as lines arrive; the final event for each stream carries null
                // Data, which logs just the prefix.
                process.ErrorDataReceived += StandardErrorDataReceivedHandler;

                // Start the external process.
                process.Start();

                // Start reading console output for the process.
                process.BeginOutputReadLine();
                // Asynchronous reads must begin after Start; they keep the redirected pipes
                // drained so the child does not block on full output buffers.
                process.BeginErrorReadLine();

                // Wait forever or for the specified timeout.
                if (timeoutSeconds > 0 && !process.WaitForExit(timeoutSeconds*1000)) {
                    // WaitForExit takes milliseconds, so a timeoutSeconds of 30 waits 30000 ms;
                    // this point means that wait elapsed.
                    Logger.Info("Process " + executableFileLocation + " with args: " + (arguments ?? "(no args)") + " exceed the execution timeout");

                    // Kill the process when the timeout is exceeded, if requested.
                    if (killOnTimeout) {
                        try {
                            Logger.Info("As requested, will attempt to kill process.");
                            // A failed kill, for example because the process exited in between, is
                            // only logged; the method returns false either way.
                            process.Kill();
                        }
                        catch (Exception ex) {
                            Logger.Warn("Error killing process", ex);
                        }
                    }

                    return result;
                }

                // If the process is still active, wait for it to end, 
                // since we want to get valid results from the process.
                if (!process.HasExited && process.Responding) {
                    // This is reached only with timeoutSeconds of zero or less, since a successful
                    // timed WaitForExit means the process has exited. The loop also stops once
                    // Responding turns false.
                    Logger.Warn($"Process {process.Id} has not exited. Will loop and wait for process to exit.");
                    
                    while (!process.HasExited && process.Responding) {
                        Thread.Sleep(ProcessLoopSleepTime);
                    }

                    Logger.Info($"Process {process.Id} has exited.");                        
                }

                // ExitCode can be read only after exit; if the loop ended on Responding alone,
                // this throws and the catch returns false.
                result = (process.ExitCode == 0);
                return result;
            }
            catch (Exception ex) {
                Logger.Warn("An error occurred while running the external process.", ex);
                result = false;
                return result;
            }
            finally {
                Logger.Info("End: Result={0}", result);
            }
        }

        static void StandardOutputDataReceivedHandler(object sender, DataReceivedEventArgs e) {
            // Write each line of data received.
            Logger.Info("EXTERNAL PROCESS OUTPUT >>> " + e.Data);
        }

        static void StandardErrorDataReceivedHandler(object sender, DataReceivedEventArgs e) {
            // Write each line of data received.
            Logger.Error("EXTERNAL PROCESS ERROR  >>> " + e.Data);
        }


        /// <summary>
        /// Names are compared with ordinal, case-sensitive ==, so a name in different case counts
        /// as not installed; an error while listing services also returns false.
        /// </summary>
        public static bool IsWindowsServiceInstalled(string serviceName) {
            Logger.Info("Begin: Parameters: {0}={1}", nameof(serviceName), serviceName);
            bool result = false;

            try {
                ServiceController[] services = ServiceController.GetServices();
                foreach (ServiceController sc in services) {
                    if (sc.ServiceName == serviceName) {
                        string message = string.Format("The service is already installed. Current status: {0}", sc.Status);
                        Logger.Info(message);
                        result = true;
                        return result;
                    }
                }

                return result;
            }
            catch (Exception ex) {
                Logger.Info("An error has occurred while checking if a Windows service is installed.", ex);
                result = false;
                return result;
            }
            finally {
                Logger.Info("End: Result={0}", result);
            }
        }


        public static bool InstallWindowsService(string executableFileLocation, string serviceName, string serviceDisplayName) {
            Logger.Info("Begin: Parameters: executableFileLocation={0}, serviceName={1}, serviceDisplayName={2}", executableFileLocation, serviceName, serviceDisplayName);
            bool result = false;

            try {
                // Create the service installation parameters explicitly.                
                ServiceProcessInstaller serviceProcessInstaller = new ServiceProcessInstaller {
                    Account = ServiceAccount.LocalSystem
                };

                // Install the service.
                ServiceInstaller serviceInstaller = new ServiceInstaller();
                // The "/assemblypath=" context parameter tells ServiceInstaller which executable
                // the service runs.
                string arguments = "/assemblypath=" + executableFileLocation;
                string[] argArray = new[] { arguments };
                InstallContext ctx = new InstallContext("", argArray);
                serviceInstaller.Context = ctx;
                serviceInstaller.DisplayName = serviceDisplayName;
                serviceInstaller.ServiceName = serviceName;
                serviceInstaller.StartType = ServiceStartMode.Automatic;
                // Linking the parent ServiceProcessInstaller supplies the LocalSystem account the
                // service runs under.
                serviceInstaller.Parent = serviceProcessInstaller;
                IDictionary state = new ListDictionary();
                // Installs the service with automatic start but does not start it;
                // StartWindowsService does that.
                serviceInstaller.Install(state);

                result = true;
                return result;
            }
            catch (Exception ex) {
                Logger.Info("An error has occurred while installing a Windows service.", ex);
                result = false;
                return result;
            }
            finally {
                Logger.Info("End: Result={0}", result);
            }
        }
        /// <summary>
        /// Removes a Windows service with the specified name. Runs synchronously.
        /// </summary>
        /// <param name="serviceName"></param>
        public static bool UninstallWindowsService(string serviceName) {
            Logger.Info("Begin: Parameters: serviceName={0}", serviceName);

            try {
                // Reading Status for a name with no installed service throws, which ends in the
                // catch and returns false.
                ServiceController sc = new ServiceController(serviceName);

                // Make sure the service is stopped before attempting to uninstall.
                if (sc.Status != ServiceControllerStatus.Stopped) {
                    // The stop result is not checked, so uninstalling proceeds even if the stop
                    // timed out.
                    StopWindowsService(serviceName, DefaultServiceStopTimeout);
                }

                ServiceInstaller serviceInstaller = new ServiceInstaller {
                    Context = new InstallContext(),
                    ServiceName = serviceName
                };

                serviceInstaller.Uninstall(null);

                return true;
            }
            catch (Exception ex) {
                Logger.Info("An error occurred while uninstalling a Windows service.", ex);
                return false;
            }
            finally {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// An already-running service returns true without a new Start call; otherwise a wait that
        /// times out throws and returns false. TimeSpan(0, 0, 0, timeoutSeconds) is days, hours,
        /// minutes and seconds, so the default 60 waits one minute.
        /// </summary>
        public static bool StartWindowsService(string serviceName, int timeoutSeconds = DefaultServiceStartTimeout) {
            Logger.Info("Begin: Parameters: serviceName={0}, timeoutSeconds={1}", serviceName, timeoutSeconds);
            bool result = false;

            try {
                Logger.Info("Attempting to start the service.");
                ServiceController sc = new ServiceController(serviceName);

                if (sc.Status == ServiceControllerStatus.Running) {
                    Logger.Info("The service is already running.");
                    result = true;
                    return true;
                }
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 0, timeoutSeconds));
                sc.Refresh();

                result = true;
                return result;
            }
            catch (Exception ex) {
                Logger.Info("An error occurred while starting the " + serviceName + " service.", ex);
                result = false;
                return result;
            }
            finally {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Mirrors StartWindowsService for the Stopped state: an already-stopped service returns
        /// true at once, and a stop not reached within timeoutSeconds returns false.
        /// </summary>
        public static bool StopWindowsService(string serviceName, int timeoutSeconds = DefaultServiceStopTimeout) {
            Logger.Info("Begin: Parameters: serviceName={0}, timeoutSeconds={1}", serviceName, timeoutSeconds);
            bool result = false;

            try {
                Logger.Info("Attempting to stop the service.");
                ServiceController sc = new ServiceController(serviceName);

                if (sc.Status == ServiceControllerStatus.Stopped) {
                    Logger.Info("The service is already stopped.");
                    result = true;
                    return true;
                }

                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 0, timeoutSeconds));
                sc.Refresh();

                result = true;
                return result;
            }
            catch (Exception ex) {
                Logger.Info("An error occurred while stopping the " + serviceName + " service.", ex);
                result = false;
                return result;
            }
            finally {
                Logger.Info("End: Result={0}", result);
            }
        }

        #endregion
    }
}
