using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Telsarel.Communication.Hosting.Exceptions;
using Telsarel.Libraries.Arguments;
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Utilities;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceProcess;
using System.Timers;

namespace Telsarel.Services.Welbetor.Installer
{
    public partial class InstallerRuntime
    {
        #region Public Methods

        public string GetAwsApiKey()
        {
            Logger.Info("Begin");
            string awsApiKey = string.Empty;

            // All failures, including the not-logged-in case, are reported to Sentry and rethrown
            // to the caller.
            try
            {
                // Validate if the user has been logged in.
                if (!RuntimeApi.IsLoggedIn)
                {
                    // Throw an exception if the user has not been logged in.
                    string exceptionMessage = @"Retrieving the AWS API key requires that the user is authenticated, but the authentication code was either not provided or the token exchange has failed.";
                    Logger.Info(exceptionMessage);
                    throw new UnauthorizedException(exceptionMessage);
                }

                awsApiKey = RuntimeApi.GetAwsApiKey();

                // A null key means the key was not found. That is logged and returned as null
                // rather than raised as an error.
                Logger.Info(awsApiKey == null ? "The AWS API key was not found." : "Retrieved the AWS API key successfully.");

                return awsApiKey;
            }
            catch (Exception e)
            {
                string errorMessage = @"An error has occurred while retrieving the business entity summary.";
                SentryLogger.CaptureException(new Exception(errorMessage, e));
                Logger.Info(errorMessage, e);
                throw;
            }
            finally
            {
                // The key itself never reaches the log; only whether it was null is written.
                Logger.Info(@"End: Result={0}", awsApiKey == null ? "<null>" : "<redacted>");
            }
        }

        /// <summary>
        /// Runs the installer for Micros Bridge.
        /// </summary>
        /// <param name="microsBridgeInstallationDirectory">Specifies the directory where the installer is.</param>
        /// <param name="microsBridgeInstallerFullPath">Specifies the file name of the installer.</param>
        /// <param name="microsBridgeTargetInstallLocation">Specifies the folder path to install Micros Bridge to.</param>
        /// <returns>true if the installer has successfully installed version of Micros Bridge; else false.</returns>
        public bool InstallMicrosBridge(string microsBridgeInstallationDirectory, string microsBridgeInstallerFullPath, string microsBridgeTargetInstallLocation)
        {
            Logger.Info(@"Begin: Parameters: microsBridgeInstallationDirectory={0}, microsBridgeInstallerFullPath={1}, microsBridgeTargetInstallLocation={2}", microsBridgeInstallationDirectory, microsBridgeInstallerFullPath, microsBridgeTargetInstallLocation);
            bool success = false;

            try
            {
                string logPath = Path.Combine(microsBridgeInstallationDirectory, "installation-log.txt");
                // Distinct() drops only exact duplicate strings, and every switch here differs, so
                // it keeps them all and their order. /quiet and /qn suppress all msiexec UI and
                // /norestart stops the installer from rebooting the point-of-sale machine. The
                // verbose /l*v log goes next to the installer package.
                var args = new List<string>() { $@"/i ""{microsBridgeInstallerFullPath}""", "/quiet", "/qn", "/norestart", $@"/l*v ""{logPath}""", $@"/TARGETDIR=""{microsBridgeTargetInstallLocation}""" }.Distinct();
                string arguments = string.Join(" ", args);

                // Success depends only on what RunAndWaitForExit reports for msiexec within
                // MicrosBridgeInstallTimeout. Exceptions from starting the process are logged and
                // rethrown, not turned into false.
                success = ExternalProcessHelper.RunAndWaitForExit(@"msiexec", arguments, MicrosBridgeInstallTimeout);
                return success;
            }
            catch (Exception e)
            {
                string errorMessage = "An error has occurred while running the Micros Bridge installer.";
                SentryLogger.CaptureException(new Exception(errorMessage, e));
                Logger.Info(errorMessage, e);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", success);
            }
        }

        /// <summary>
        /// Stores the source serial number on every device of the service configuration.
        /// </summary>
        /// <param name="filename">Specifies the filename for the service configuration file.</param>
        /// <param name="sourceSerialNumber">Specifies the serial number of the device where the request was sent.</param>
        /// <param name="configBase">Specifies a copy of the service configuration file in memory.</param>
        /// <returns>true if the source serial number was successfully stored, and false if there were no devices found or if an exception occurred.</returns>
        public bool StoreDeviceSourceSerialNumber(string filename, string sourceSerialNumber, DynamicConfigBase configBase)
        {
            // configBase is logged through the format call, so its string form ends up in the log.
            Logger.Info(@"Begin: Parameters: filename={0}, sourceSerialNumber={1}, configBase={2}", filename, sourceSerialNumber, configBase);
            bool result = false;
            
            try
            {
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(filename, nameof(filename));
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(sourceSerialNumber, nameof(sourceSerialNumber));
                ArgumentHelpers.GuardAgainstNullOrDefault(configBase, nameof(configBase));

                dynamic config = CopyConfigFromConfigBase(configBase);
                // GetDevices makes its own copy, so the devices changed below belong to a
                // different copy than config. They are attached to config before it is written.
                var devices = GetDevices(configBase);

                // A missing devices node returns false and leaves the file unchanged. An empty
                // list is not null, so it still gets written.
                if (devices == null)
                {
                    Logger.Info("No devices found on the config object.");
                    return result;
                }

                // Iterate all items from the devices and update each device.
                foreach (var device in devices)
                {
                    // Each device is set through dynamic binding, so every item must be an expando
                    // or another object that accepts a sourceSerialNumber member. Otherwise the
                    // exception is caught below and the method returns false.
                    device.sourceSerialNumber = sourceSerialNumber;
                }

                // This assumes the config has a deviceConfig node. If it does not, the dynamic
                // access throws and the method returns false without writing the file.
                config.deviceConfig.device = devices;
                // The copy is assigned back before writing, so that WriteConfigFile saves the
                // updated serial numbers rather than the original config.
                configBase.Config = config;

                WriteConfigFile(filename, configBase);
                Logger.Info("Stored the source serial number successfully.");
                result = true;

                return result;
            }
            catch (Exception e)
            {
                // Unlike GetAwsApiKey and InstallMicrosBridge, failures here are swallowed and
                // reported as false instead of being rethrown.
                SentryLogger.CaptureException(e);
                Logger.Info("An error has occurred while storing the source serial number.", e);
                result = false;

                return result;
            }
            finally
            {
                Logger.Info(@"End: Result={0}", result);
            }
        }

        /// <summary>
        /// Stores the list of devices on the service configuration.
        /// </summary>
        /// <param name="filename">Specifies the filename for the service configuration file.</param>
        /// <param name="devices">Specifies the list of devices from the service configuration.</param>
        /// <param name="configBase">Specifies a copy of the service configuration file in memory.</param>
        /// <returns>true if the list of devices on the service configuration was successfully updated and stored, and false if an exception occurred.</returns>
        public bool StoreDeviceConfigurations(string filename, dynamic devices, DynamicConfigBase configBase)
        {
            Logger.Info(@"Begin: Parameters: filename={0}, devices={1}, configBase={2}", filename, devices, configBase);
            bool result = false;
            
            try
            {
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(filename, nameof(filename));
                ArgumentHelpers.GuardAgainstNull(devices, nameof(devices));
                ArgumentHelpers.GuardAgainstNullOrDefault(configBase, nameof(configBase));

                dynamic config = CopyConfigFromConfigBase(configBase);

                // Replace the devices on the service configuration.
                config.deviceConfig.device = devices;
                // configBase is changed in memory even if the write below fails, so the caller's
                // object can differ from the file on disk.
                configBase.Config = config;

                WriteConfigFile(filename, configBase);
                Logger.Info("Stored the device configurations successfully.");
                result = true;

                return result;
            }
            catch (Exception e)
            {
                SentryLogger.CaptureException(e);
                Logger.Info("An error has occurred while storing the device configurations.", e);
                result = false;

                return result;
            }
            finally
            {
                Logger.Info(@"End: Result={0}", result);
            }
        }
       
        #endregion
        #region Helper Methods

        /// <summary>
        /// Used to create a copy of the configuration on the <paramref name="configBase"/>.
        /// </summary>
        /// <param name="configBase">Specifies the service configuration object in memory.</param>
        /// <returns>Returns a dynamic expando object containing a copy of the service configuration.</returns>
        internal dynamic CopyConfigFromConfigBase(DynamicConfigBase configBase)
        {
            // A JSON round trip gives a deep copy as an ExpandoObject, so edits to it never touch
            // configBase.Config until it is assigned back. ExpandoObjectConverter turns nested
            // JSON objects into expandos instead of JObject, so members like deviceConfig.device
            // can be reached dynamically.
            return JsonConvert.DeserializeObject<ExpandoObject>(JsonConvert.SerializeObject(configBase.Config), new ExpandoObjectConverter());
        }

        /// <summary>
        /// Gets the connected devices on the service configuration file.
        /// </summary>
        /// <param name="configBase">Specifies the copy of the service configuration file on memory.</param>
        /// <returns>A dynamic type that represents the list of devices on the service configuration.</returns>
        public dynamic GetDevices(DynamicConfigBase configBase)
        {
            dynamic config = CopyConfigFromConfigBase(configBase);
            // This yields null when nothing is found at DevicesLocationInConfig, which
            // StoreDeviceSourceSerialNumber treats as having no devices.
            dynamic devices = DynamicHelper.GetValueOrDefault<object>(config, DevicesLocationInConfig);
            return devices;
        }
        
        #endregion
    }
}
