/*
 * Looks up configured devices by task description, writes installer configuration to disk, and
 * turns the installation's authentication code into an access token. The device lookup and both
 * config writers catch every exception: they report it to Sentry, log it, and return null or
 * false, so callers only check the return value. The token step keeps its working state in a
 * private struct passed by reference, so the caller sees the message, result and token it sets.
 */
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Telsarel.Libraries.Arguments;
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Types;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;
using File = System.IO.File;

namespace Telsarel.Services.Welbetor.Installer
{
    /// <summary>
    /// Manages installer-specific functionality
    /// </summary>
    public partial class InstallerRuntime
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static readonly Telsarel.Libraries.Logging.ILog Logger =
            Telsarel.Libraries.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="configBase">The configuration base.</param>
        /// <returns>
        /// object
        /// </returns>
        public object GetDeviceByName(string deviceName, DynamicConfigBase configBase)
        {
            Logger.Info("Begin: Parameters: deviceName={0}", deviceName);
            dynamic currentDevice = null;

            try
            {
                deviceName.GuardAgainstNullOrWhiteSpace("deviceName");
                configBase.GuardAgainstNullOrDefault("configBase");
                var devices = GetDevices(configBase);

                // Scans in list order and stops at the first match, so if two devices share a task
                // description, the earlier one wins.
                foreach (dynamic device in devices)
                {
                    // string.Equals here is ordinal and case-sensitive, so "pump" does not match a
                    // device whose taskDesc is "Pump". A device with a null taskDesc throws at
                    // ToString, and the catch then returns null for the whole lookup.
                    if (string.Equals(device.taskDesc.ToString(), deviceName))
                    {
                        currentDevice = device;
                        break;
                    }
                }

                Logger.Info(currentDevice == null
                                ? "Device " + deviceName + " not found."
                                : "Found device " + deviceName + ".");
                // Null means not found. The catch also returns null, so callers cannot tell a
                // missing device from a failed lookup.
                return currentDevice;
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex);
                Logger.Info("An error has occurred while retrieving the device from device list.", ex);
                return null;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Writes the configuration file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="config">The configuration.</param>
        /// <returns>A value indicating whether the configuration file was written.</returns>
        internal bool WriteConfigFile(string filename, DynamicConfigBase config)
        {
            Logger.Info("Begin: Parameters: filename={0}, config={1}", filename, config);
            bool result = false;

            try
            {
                // Only the inner Config object is serialized, not the wrapper. A null config
                // throws here and the method returns false.
                var serializedConfig = JsonConvert.SerializeObject(config.Config);
                // WriteAllText creates the file or overwrites an existing one completely.
                File.WriteAllText(filename, serializedConfig);
                Logger.Info("Wrote the config file successfully.");
                // Assigning result before returning lets the finally block log the real outcome.
                // Without it, the log would always show false.
                return result = true;
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex);
                Logger.Info("An error has occurred while writing the config file.", ex);
                return result = false;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Writes the configuration file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="serializedConfig">The configuration.</param>
        /// <returns>A value indicating whether the configuration file was written.</returns>
        public static bool WriteConfigFile(string filename, string serializedConfig)
        {
            Logger.Info("Begin: Parameters: filename={0}, config={1}", filename, serializedConfig);
            var result = false;

            try
            {
                // The string is written exactly as given, with no JSON check, so the caller is
                // responsible for its format.
                File.WriteAllText(filename, serializedConfig);
                Logger.Info("Wrote the config file successfully.");
                return result = true;
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex);
                Logger.Info("An error has occurred while writing the config file.", ex);
                return result = false;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Reads the authentication code of the installation and exchanges it for an access token.
        /// </summary>
        /// <param name="p">The state shared with the calling method.</param>
        /// <returns>Whether to go on, and the failed result when not.</returns>
        private (bool result, ResultWithMessage<bool> reason) GetDeviceSerialNumber(ref PossibleDeviceTypesStructure p)
        {
            // If this comes back as Guid.Empty, the check below stops before any exchange call is
            // made.
            Guid authenticationCode = DynamicHelper.GetValueOrDefault<Guid>(p.installation.Manifest, "credentials.authenticationCode");

            if (authenticationCode == Guid.Empty)
            {
                p.msg = "The authentication code is null or empty.";
                Logger.Error(p.msg);
                // p is passed by reference, so the message and failed result set here are also
                // visible in the caller's copy.
                p.result.Result = false;
                p.result.Message = p.msg;
                return (false, p.result);
            }

            // The token is stored in p before it is checked, so the caller's state holds it even
            // when it is empty.
            p.accessToken = ExchangeAuthCodeForAccessToken(authenticationCode);

            if (p.accessToken == Guid.Empty)
            {
                p.msg = "The access token is null or empty.";
                Logger.Error(p.msg);
                p.result.Result = false;
                p.result.Message = p.msg;
                return (false, p.result);
            }

            // On success the reason is null, so callers must test the bool before using the
            // reason.
            return (true, null);
        }

        /// <summary>
        /// Auto layout lets the runtime order the fields. The struct is private and only passed by
        /// ref, so the callee's writes go straight into the caller's variable.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct PossibleDeviceTypesStructure
        {
            public Libraries.Entities.Installation installation;
            public string msg;
            public Telsarel.Libraries.Types.ResultWithMessage<bool> result;
            public Guid accessToken;
            public Telsarel.Services.Welbetor.Installer.InstallerRuntime runtime;
        }
    }
}
