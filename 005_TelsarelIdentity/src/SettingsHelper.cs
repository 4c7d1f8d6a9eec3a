/*
 * Reads the appSettings values that set up how the identity clients reach their services, one
 * getter per key, through ConfigurationManager.AppSettings. Every getter treats a missing, empty
 * or whitespace-only value as an error and throws rather than falling back to a default.
 * Configuration's static constructor reads the user-provided-requestor flag first. When that flag
 * is false, it reads the address and port for the requestor it builds. The setting names also
 * appear in the clients' error messages.
 */
using System;
using System.Configuration;
using System.Reflection;
using Telsarel.Libraries.Logging;

namespace Telsarel.Identity
{
    internal static class SettingsHelper
    {
        /// <summary>
        /// These are the exact appSettings key names. Renaming one changes what configuration files
        /// must contain and what the error messages tell users to set.
        /// </summary>
        internal const string REQUESTOR_LISTENING_ADDRESS_SETTING_NAME = "Telsarel.Identity:ListenerAddress";
        internal const string REQUESTOR_LISTENING_PORT_SETTING_NAME = "Telsarel.Identity:ListenerPort";
        internal const string USE_USER_PROVIDED_REQUESTOR_SETTING_NAME = "Telsarel.Identity:UseUserProvidedRequestor";
        internal const string TEST_MODE_SETTING_NAME = "Telsarel.Identity:TestMode";

        private const bool DEFAULT_USE_USER_PROVIDED_REQUESTOR = false;
        
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the setting text as read. A missing or whitespace-only value throws from the
        /// else branch.
        /// </summary>
        internal static string GetRequestorListeningPort()
        {
            // The setting is looked up once for this test and again inside the try.
            if (!String.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[REQUESTOR_LISTENING_PORT_SETTING_NAME]))
            {
                try
                {
                    Logger.Debug($"Loading listener port setting. Looking for setting name=\"{REQUESTOR_LISTENING_PORT_SETTING_NAME}\"");
                    var appSettingRequestorPort = ConfigurationManager.AppSettings[REQUESTOR_LISTENING_PORT_SETTING_NAME];
                    Logger.Info($"Listener port setting = {appSettingRequestorPort}");

                    return appSettingRequestorPort;
                }
                catch (Exception ex)
                {
                    throw new Exception(
                        $"Please check the appSettings section in the App.Config file. Unable to read the port from the app setting, " +
                        $"'{REQUESTOR_LISTENING_PORT_SETTING_NAME}' an integer value is expected.", ex);
                }
            }
            else
            {
                throw new Exception(
                    $"Requestor listening port is not defined. Please check the appSettings section in the App.Config file. Unable to read the port from the app setting, '{REQUESTOR_LISTENING_PORT_SETTING_NAME}'.");
            }
        }

        /// <summary>
        /// Same shape as the port getter but without a try. The value is returned as text, and a
        /// missing or blank one throws.
        /// </summary>
        internal static string GetRequestorListeningAddress()
        {
            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[REQUESTOR_LISTENING_ADDRESS_SETTING_NAME]))
            {
                Logger.Debug($"Loading listener port setting. Looking for setting name=\"{REQUESTOR_LISTENING_ADDRESS_SETTING_NAME}\"");
                var appSettingRequestorAddress = ConfigurationManager.AppSettings[REQUESTOR_LISTENING_ADDRESS_SETTING_NAME];
                Logger.Info($"Listener address setting = {appSettingRequestorAddress}");

                return appSettingRequestorAddress;
            }
            else
            {
                throw new Exception(
                    $"Requestor listening address is not defined. Please check the appSettings section in the App.Config file. Unable to read the IP address from the app setting, '{REQUESTOR_LISTENING_ADDRESS_SETTING_NAME}'.");
            }
        }

        /// <summary>
        /// Convert.ToBoolean on a string accepts only "true" or "false" in any letter case,
        /// ignoring surrounding whitespace. A value such as "1" or "yes" raises FormatException,
        /// which is wrapped in the exception below. When this method throws, Configuration's static
        /// constructor logs the error and leaves Configuration.Requestor null.
        /// </summary>
        internal static bool GetUserProvidedRequestorFlag()
        {
            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[USE_USER_PROVIDED_REQUESTOR_SETTING_NAME]))
            {
                try
                {
                    Logger.Debug($"Loading use user provided requestor setting. Looking for setting name=\"{USE_USER_PROVIDED_REQUESTOR_SETTING_NAME}\"");
                    var useUserProvidedRequestorRaw = ConfigurationManager.AppSettings[USE_USER_PROVIDED_REQUESTOR_SETTING_NAME];
                    Logger.Info($"UseUserProvidedRequestor flag = {useUserProvidedRequestorRaw}");

                    return Convert.ToBoolean(useUserProvidedRequestorRaw);
                }
                catch (Exception ex)
                {
                    throw new Exception(
                        $"Please check the appSettings section in the App.Config file. Unable to read the UserProvidedRequestorFlag from the app setting, " +
                        $"'{USE_USER_PROVIDED_REQUESTOR_SETTING_NAME}' a Boolean value is expected.", ex);
                }
            }
            else
            {
                // A missing or blank flag is an error here, not false.
                throw new Exception(
                    $"Telsarel.Identity: UserProvidedRequestorFlag is not defined." +
                    $" Please check the appSettings section in the App.Config file. Unable to read the UserProvidedRequestorFlag from the app setting, " +
                    $"'{USE_USER_PROVIDED_REQUESTOR_SETTING_NAME}'.");
            }
        }

        /// <summary>
        /// Parses the TestMode setting the same way as the flag above, accepting only true or false
        /// text. A missing or blank setting throws InvalidOperationException instead of returning
        /// false, so callers get a value only when the key is present.
        /// </summary>
        internal static bool GetTestModeFlag()
        {
            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[TEST_MODE_SETTING_NAME]))
            {
                try
                {
                    Logger.Debug($"Loading use user provided requestor setting. Looking for setting name=\"{TEST_MODE_SETTING_NAME}\"");
                    var useUserProvidedRequestorRaw = ConfigurationManager.AppSettings[TEST_MODE_SETTING_NAME];
                    Logger.Info($"TestMode flag = {useUserProvidedRequestorRaw}");

                    return Convert.ToBoolean(useUserProvidedRequestorRaw);
                }
                catch (Exception ex)
                {
                    throw new Exception(
                        $"Please check the appSettings section in the App.Config file. Unable to read the UserProvidedRequestorFlag from the app setting, " +
                        $"'{TEST_MODE_SETTING_NAME}' a Boolean value is expected.", ex);
                }
            }
            else
            {
                throw new InvalidOperationException(
                    $"This is not a DEBUG build. TestMode is NEVER allowed in Release. Please surround any code that touches test mode in #if DEBUG #endif blocks.");
            }
        }
    }
}
