using System;
using System.Net;
using System.Linq;
using System.Security.Cryptography;
using System.Configuration;
using Telsarel.Libraries.Encryption;
using RSA = Telsarel.Libraries.Encryption.RSA;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using Telsarel.Libraries.Logging;

namespace Telsarel.Libraries.Settings
{
    /// <summary>
    /// A thin layer over ConfigurationManager.AppSettings. Getters read the cached settings;
    /// setters write the executable's own .config file and then refresh the cache.
    /// </summary>
    public class SettingsHelper
    {
        #region members (properties)
        private static readonly ILog Logger = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Members (Constants)

        /// <summary>
        /// The setting name in the configuration section that contains the listener hosting addresses for all Telsarel components.
        /// </summary>
        public const string REQUESTOR_ADDRESSES_SETTING_NAME = "Telsarel:RequestorAddresses";

        public const string COMMON_REQUESTOR_ADDRESS_SETTING_NAME = "Requestor:ListenerAddress";
        public const string COMMON_REQUESTOR_PORT_SETTING_NAME = "Requestor:ListenerPort";

        #endregion

        #region Methods (Public)

        /// <summary>
        /// Get a setting from the configuration as a boolean
        /// </summary>
        /// <param name="settingName">name of the setting, as it appears in the config file</param>
        /// <exception cref="System.Exception">An error occurred while attempting to retrieve the specified setting from the configuration.</exception>
        /// <returns>requested value in the config file as a nullable bool. If setting not found or could not parse, returns null.</returns>
        public static bool? GetBooleanSetting(string settingName)
        {
            Logger.Info("Begin: Parameters: settingName={0}", settingName);
            try
            {
                string setting = FindSetting(settingName);
                bool val;
                if (!string.IsNullOrWhiteSpace(setting))
                {
                    // bool.TryParse accepts only "true" or "false", in any letter case. "1" or
                    // "yes" gives null, the same as a missing key.
                    if (bool.TryParse(setting, out val))
                    {
                        return val;
                    }
                    else //could not parse the value in the config setting to bool
                    {
                        return null;
                    }
                }
                else // no setting found or setting empty
                {
                    return null;
                }
            }
            catch (System.Exception e)
            {
                // relay any exceptions that have occurred to the caller
                Logger.Info("An error occurred.", e);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Get a setting from the configuration as a boolean
        /// </summary>
        /// <param name="settingName">name of the setting, as it appears in the config file</param>
        /// <param name="_default">default boolean value to return if the setting is not found or is otherwise not valid</param>
        /// <exception cref="System.Exception">An error occurred while attempting to retrieve the specified setting from the configuration.</exception>
        /// <returns>requested value in the config file as a boolean, or the default value if setting value was invalid or not found</returns>
        public static bool GetBooleanSetting(string settingName, bool _default)
        {
            Logger.Info("Begin: Parameters: settingName={0}, _default={1}", settingName, _default);
            try
            {
                // Missing, empty and unparsable values all give _default, so callers can't tell
                // them apart here.
                bool? setting = GetBooleanSetting(settingName);
                if (setting != null)
                {
                    return (bool)setting;
                }
                else 
                {
                    return _default;
                }
            }
            finally
            {
                Logger.Info("End");            
            }
        }

        /// <summary>
        /// Get a setting from the configuration as an integer
        /// </summary>
        /// <param name="settingName">name of the setting, as it appears in the config file</param>
        /// <exception cref="System.Exception">An error occurred while attempting to retrieve the specified setting from the configuration.</exception>
        /// <returns>requested value in the config file as a nullable integer, or null if value was invalid or not found</returns>
        public static int? GetIntegerSetting(string settingName)
        {
            Logger.Info("Begin: Parameters: settingName={0}", settingName);
            try
            {
                string setting = FindSetting(settingName);
                int val;
                if (!string.IsNullOrWhiteSpace(setting))
                {
                    // Parses with the current culture and an optional sign. "1,000" gives null,
                    // and so does a value past Int32.MaxValue such as "3000000000".
                    if (int.TryParse(setting, out val))
                    {
                        return val;
                    }
                    else //could not parse the value in the config setting to integer
                    {
                        return null;
                    }
                }
                else // no setting found or setting empty
                {
                    return null;
                }
            }
            catch (System.Exception e)
            {
                // relay any exceptions that have occurred to the caller
                Logger.Info("An error occurred.", e);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Get a setting from the configuration as an integer
        /// </summary>
        /// <param name="settingName">name of the setting, as it appears in the config file</param>
        /// <param name="_default">default integer value to return if the setting is not found or is otherwise not valid</param>
        /// <exception cref="System.Exception">An error occurred while attempting to retrieve the specified setting from the configuration.</exception>
        /// <returns>requested value in the config file as an integer, or the default value if setting value was invalid or not found</returns>
        public static int GetIntegerSetting(string settingName, int _default)
        {
            Logger.Info("Begin: Parameters: settingName={0}, _default={1}", settingName, _default);
            try
            {
                // Missing, empty and unparsable values all give _default.
                int? setting = GetIntegerSetting(settingName);
                if (setting != null)
                {
                    return (int)setting;
                }
                else
                {
                    return _default;
                }
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Get a setting from the configuration as a string
        /// </summary>
        /// <param name="settingName">name of the setting, as it appears in the config file</param>
        /// <exception cref="System.Exception">An error occurred while attempting to retrieve the specified setting from the configuration.</exception>
        /// <returns>requested value in the config file as a string, or null if setting was not found</returns>
        public static string GetStringSetting(string settingName)
        {
            Logger.Info("Begin: Parameters: settingName={0}", settingName);
            try
            {
                string setting = FindSetting(settingName);
                // Unlike the bool and int getters, this returns an empty or whitespace value
                // as-is. Only a missing key gives null.
                if (setting != null)
                {
                    return setting;
                }
                else // no setting found
                {
                    return null;
                }
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Get a setting from the configuration as a string
        /// </summary>
        /// <param name="settingName">name of the setting, as it appears in the config file</param>
        /// <param name="_default">default string value to return if the setting is not found or is otherwise not valid</param>
        /// <exception cref="System.Exception">An error occurred while attempting to retrieve the specified setting from the configuration.</exception>
        /// <returns>requested value in the config file as a string, or the default value if setting value was invalid or not found</returns>
        public static string GetStringSetting(string settingName, string _default)
        {
            Logger.Info("Begin: Parameters: settingName={0}, _default={1}", settingName, _default);
            try
            {
                string setting = GetStringSetting(settingName);
                // _default replaces only a missing key, never an empty value.
                if (setting != null) // setting found
                {
                    return setting;
                }
                else // no setting found
                {
                    return _default;
                }
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Retrieves list of ip addresses from configuration that the Telsarel system's components can use for their listening endpoints
        /// </summary>
        /// <param name="addresses">the list of ip addresses to use for listening endpoints</param>
        /// <param name="settingName">name of the appSetting to find the listener ip addresses in</param>
        /// <exception cref="System.Exception">An error occurred while attempting to retrieve the specified setting from the configuration.</exception>
        /// <returns>true if the list was found and validated</returns>
        public static bool ParseHostAddressList(out List<Uri> addresses, string settingName = SettingsHelper.REQUESTOR_ADDRESSES_SETTING_NAME)
        {
            Logger.Info("Begin: Parameters: settingName={0}", settingName);
            bool result = false;
            try
            {
                addresses = new List<Uri>();
                string hostAddresses = ConfigurationManager.AppSettings[settingName].ToString();
                // The expected format is ip:port pairs separated by semicolons. Empty entries,
                // such as the one after a trailing semicolon, are skipped. Each pair becomes an
                // http URI, the default scheme of UriBuilder.
                string[] ipaddresses = hostAddresses.Split(new string[] {";" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string ipaddress in ipaddresses)
                {
                    IPAddress ip = null;
                    int port = 0;
                    // Splits at the first colon: the host is everything before it and the port
                    // everything after it.
                    string ipstr = ipaddress.Substring(0, ipaddress.IndexOf(":")).Trim();
                    string portstr = ipaddress.Substring(ipaddress.IndexOf(":") + 1).Trim();
                    // One bad entry makes the whole list return false. addresses then still holds
                    // the entries parsed before it.
                    if (!IPAddress.TryParse(ipstr, out ip))
                    {
                        Logger.Info("Invalid HostAddressList configuration item: " + hostAddresses);
                        return false;
                    }
                    if (!int.TryParse(portstr, out port))
                    {
                        Logger.Info("Invalid HostAddressList configuration item: " + hostAddresses);
                        return false;
                    }
                    // UriBuilder throws for a port outside -1 to 65535. That exception is logged
                    // and rethrown rather than turned into a false result.
                    UriBuilder baseUriToInterfaceWithHost = new UriBuilder()
                    {
                        Host = ipstr,
                        Port = int.Parse(portstr)
                    };
                    addresses.Add(baseUriToInterfaceWithHost.Uri);
                }
                Logger.Info("addresses={0}", addresses);
                result = true;
                return result;
            }
            catch (System.Exception e)
            {
                // relay any exceptions that have occurred to the caller
                Logger.Info("An error occurred.", e);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Check to see if a setting exists in the configuration, and retrieve it if it does
        /// </summary>
        /// <param name="settingName">name of the setting, as it appears in the config file</param>
        /// <returns>requested value in the config file as a string, or null if setting not found</returns>
        private static string FindSetting(string settingName)
        {
            Logger.Info("Begin: Parameters: settingName={0}", settingName);
            try
            {
                // AppSettings returns null for a missing key; the getters treat that null as "not
                // found".
                string result = ConfigurationManager.AppSettings[settingName];
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Setting name: {0}, found setting value {1}", settingName, result));
                }
                return result;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Save a setting in the app settings of the executable's configuration file.
        /// </summary>
        /// <param name="settingName">name of the setting, as it appears in the config file</param>
        /// <param name="settingValue">string representation of the value to insert in app settings</param>
        /// <exception cref="System.Exception">An error occurred while attempting to persist the specified setting in the configuration.</exception>
        public static void SetSetting(string settingName, string settingValue)
        {
            Logger.Info("Begin: Parameters: settingName={0}, settingValue={1}", settingName, settingValue);
            try
            {
                // ConfigurationUserLevel.None opens the executable's .config file, so the process
                // needs write access to that file.
                Configuration targetConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                if (targetConfig.AppSettings.Settings[settingName] != null)
                {
                    targetConfig.AppSettings.Settings[settingName].Value = settingValue;
                }
                else
                {
                    // Adds the key when it is absent, so SetSetting both inserts and updates.
                    targetConfig.AppSettings.Settings.Add(new KeyValueConfigurationElement(settingName, settingValue));
                }
                targetConfig.Save(ConfigurationSaveMode.Modified);
                // AppSettings is cached after the first read. Without this refresh, later
                // FindSetting calls in this process would still see the old value.
                ConfigurationManager.RefreshSection(targetConfig.AppSettings.SectionInformation.Name);
            }
            catch (System.Exception e)
            {
                // relay any exceptions that have occurred to the caller
                Logger.Info("An error occurred.", e);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Deletes an existing setting in the app settings of the executable's configuration file.
        /// </summary>
        /// <param name="settingName">name of the setting, as it appears in the config file</param>
        /// <exception cref="System.Exception">An error occurred while attempting to delete the specified setting in the configuration.</exception>
        public static void DeleteSetting(string settingName)
        {
            Logger.Info("Begin: Parameters: settingName={0}", settingName);
            try
            {
                Configuration targetConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                // A missing key is not an error; the file is still saved and the section
                // refreshed.
                if (targetConfig.AppSettings.Settings[settingName] != null)
                {
                    targetConfig.AppSettings.Settings.Remove(settingName);
                }
                targetConfig.Save(ConfigurationSaveMode.Modified);
                // The same refresh as in SetSetting, so later reads in this process see the
                // deletion.
                ConfigurationManager.RefreshSection(targetConfig.AppSettings.SectionInformation.Name);
            }
            catch (System.Exception e)
            {
                // relay any exceptions that have occurred to the caller
                Logger.Info("An error occurred while deleting the setting \"" + settingName + "\".", e);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// 
        /// Motivation: This method allows implementing multiple 'instances' of the same configuration setting in the App.Config.
        /// E.g. the matching function might be: "return (s.Contains("RequestorPort"))" The Parsing Function (in this context) 
        /// might combine the relevant settings into a new CustomObject which implements a "Equals" method that the compiler 
        /// can use to identify if an element is 'equal' to another element or different.
        /// 
        /// </summary>
        /// <param name="matchingFunction"></param>
        /// <param name="parsingFunction"></param>
        public static List<T> GetValuesFromConfig<T>(Func<string, bool> matchingFunction, Func<string, T> parsingFunction)
        {
            if (matchingFunction == null)
            {
                throw new ArgumentNullException("matchingFunction");
            }

            if (parsingFunction == null)
            {
                throw new ArgumentNullException("parsingFunction");
            }

            List<T> result = new List<T>();

            // Results keep the order of the keys. Each matching key adds one value, so duplicate
            // values appear more than once.
            string[] keys = ConfigurationManager.AppSettings.AllKeys;

            if (keys != null || keys.Length != 0)
            {
                IEnumerable<string> resultsMatchingFunc;
                try
                {
                    resultsMatchingFunc = keys.Where(s => matchingFunction(s));
                }
                catch (Exception e)
                {
                    throw new Exception("An error occurred in the matching function.", e);
                }

                // Count() and the foreach each enumerate the Where, so matchingFunction runs twice
                // for every key.
                if (resultsMatchingFunc.Count() > 0)
                {
                    foreach (string item in resultsMatchingFunc)
                    {
                        T val;
                        string configSettingValue = ConfigurationManager.AppSettings[item];
                        try
                        {
                            val = parsingFunction(configSettingValue);
                        }
                        catch (Exception e)
                        {
                            // The parser's exception is kept as InnerException. One failing value
                            // aborts the whole call, and no partial list is returned.
                            throw new Exception("An error occurred in the parsing function.", e);
                        }

                        // Successful
                        result.Add(val);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Save a setting in the AppSettings under a strongly encrypted value. Uses the RSA assymetric algorithm.
        /// </summary>
        /// <exception cref="System.Exception">An error occurred while attempting to persist the specified setting in the configuration.</exception>
        public static void SetEncryptedSetting(string containerName, string settingName, byte[] settingValue)
        {
            Logger.Info("Begin: Parameters: containerName={0}, settingName={1}", containerName, settingName);
            try
            {
                string base64Ciphertext = null;

                // A null settingValue is not encrypted; a null setting is written instead.
                if (settingValue != null)
                {
                    RSA rsa = new RSA();

                    byte[] ciphertext = rsa.Encrypt(containerName, settingValue, 100);

                    // Stored as Base64 text because app settings hold strings. The Get methods
                    // decode it before decrypting.
                    base64Ciphertext = Convert.ToBase64String(ciphertext);
                }
                SetSetting(settingName, base64Ciphertext);
            }
            catch (System.Exception e)
            {
                // relay any exceptions that have occurred to the caller
                Logger.Info("An error occurred.", e);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Gets a an encrypted setting from appSettings in the config file. Uses the RSA assymetric algorithm.
        /// </summary>
        /// <param name="settingName">the name of the appSetting to find</param>
        /// <exception cref="System.Exception">An error occurred while attempting to retrieve the specified setting from the configuration.</exception>
        /// <returns>The decrypted setting</returns>
        public static byte[] GetEncryptedSetting(string containerName, string settingName)
        {
            Logger.Info("Begin: Parameters: containerName={0}, settingName={1}", containerName, settingName);
            try
            {
                string ciphertext = FindSetting(settingName);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Found encrypted ciphertext: {0}", ciphertext));
                }
                // Only a missing key returns null. An empty value goes on to Base64 decoding and
                // decryption.
                if (ciphertext != null)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Decrypting ciphertext");
                    }
                    RSA rsa = new RSA();
                    return rsa.Decrypt(containerName, Convert.FromBase64String(ciphertext));
                }
                else
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Ciphertext was null or whitespace, returning null");
                    }
                    return null;
                }
            }
            catch (System.Exception e)
            {
                // relay any exceptions that have occurred to the caller
                Logger.Info("An error occurred.", e);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        public static string GetEncryptedStringSetting(CspParameters csp, string settingName)
        {
            Logger.Info("Begin: Parameters: csp={0}, settingName={1}", csp, settingName);
            try
            {
                string ciphertext = FindSetting(settingName);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Found encrypted ciphertext: {0}", ciphertext));
                }
                // Unlike the other overloads, an empty or whitespace value also returns null here.
                if (!string.IsNullOrWhiteSpace(ciphertext))
                {
                    RSA rsa = new RSA();
                    return rsa.DecryptString(csp, Convert.FromBase64String(ciphertext));
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception e)
            {
                // relay any exceptions that have occurred to the caller
                Logger.Info("An error occurred.", e);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        public static string GetEncryptedStringSetting(RSACryptoServiceProvider rsap, string settingName)
        {
            Logger.Info("Begin: Parameters: rsap={0}, settingName={1}", rsap, settingName);
            try
            {
                string ciphertext = FindSetting(settingName);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Found encrypted ciphertext: {0}", ciphertext));
                }
                if (ciphertext != null)
                {
                    RSA rsa = new RSA();
                    return rsa.DecryptString(rsap, Convert.FromBase64String(ciphertext));
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception e)
            {
                // relay any exceptions that have occurred to the caller
                Logger.Info("An error occurred.", e);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        public static string GetEncryptedStringSetting(string containerName, string settingName)
        {
            Logger.Info("Begin: Parameters: containerName={0}, settingName={1}", containerName, settingName);
            try
            {
                string ciphertext = FindSetting(settingName);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Found encrypted ciphertext: {0}", ciphertext));
                }
                if (ciphertext != null)
                {
                    RSA rsa = new RSA();
                    return rsa.DecryptString(containerName, Convert.FromBase64String(ciphertext));
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception e)
            {
                // relay any exceptions that have occurred to the caller
                Logger.Info("An error occurred.", e);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        public static char[] GetEncryptedStringSettingAsCharArray(string containerName, string settingName)
        {
            Logger.Info("Begin: Parameters: containerName={0}, settingName={1}", containerName, settingName);
            try
            {
                string ciphertext = FindSetting(settingName);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Found encrypted ciphertext: {0}", ciphertext));
                }
                if (ciphertext != null)
                {
                    RSA rsa = new RSA();
                    return rsa.DecryptStringToCharArray(containerName, Convert.FromBase64String(ciphertext));
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception e)
            {
                // relay any exceptions that have occurred to the caller
                Logger.Info("An error occurred.", e);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        #endregion
    }
}
