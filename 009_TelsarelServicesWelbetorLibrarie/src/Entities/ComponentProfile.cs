using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Encryption;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Settings;
using Telsarel.Products.Libraries.Contracts;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    /// <summary>
    /// A profile for one component kind, carrying its configuration in Config from
    /// DynamicConfigBase; Config is stored encrypted and must be decrypted before use.
    /// </summary>
    [Serializable]
    [DataContract]
    [JsonObject]
    public class ComponentProfile : DynamicConfigBase, IAuditedEntity
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Names of app settings that hold the key material, not the keys themselves.
        /// </summary>
        public const string AesKeySettingName = "Service:AesKey";
        public const string AesIVSettingName = "Service:AesIV";
        public const string KeyContainerSettingName = "Service:KeyContainerName";

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public BusinessEntitySummary BusinessEntitySummary { get; set; }

        /// <summary>
        /// DataMember marks each property for DataContract serialization; the class is also opted
        /// into Json.NET via JsonObject.
        /// </summary>
        [DataMember]
        public int Version { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ComponentType Type { get; set; }

        [DataMember]
        public DateTime LastUpdatedAt { get; set; }

        [DataMember]
        public DateTime CreatedAt { get; set; }

        [DataMember]
        public DateTime LastAppliedAt { get; set; }

        /// <summary>
        /// When set, device-level settings may override this profile.
        /// </summary>
        [DataMember]
        public bool IsDeviceOverrideEnabled { get; set; }

        /// <summary>
        /// When set, API-interface-level settings may override this profile.
        /// </summary>
        [DataMember]
        public bool IsApiInterfaceOverrideEnabled { get; set; }

        /// <summary>
        /// Holds a user id, matching IAuditedEntity.
        /// </summary>
        [DataMember]
        public int LastUpdatedBy { get; set; }

        /// <summary>
        /// Encrypts the object into a ciphertext string value and returns that string value
        /// </summary>
        /// <param name="keyContainerName"></param>
        /// <returns></returns>
        public string GetEncryptedConfigString(string keyContainerName)
        {
            // if not a string, need to serialize. If already string, no need
            dynamic intermediate = !(Config is string) ? JsonConvert.SerializeObject(Config) : Config;
            Logger.Debug("encrypting config.");
            // A null Config serializes to the string "null", so only a string-typed null Config
            // reaches this early return.
            if (intermediate == null)
                return null;
            // Setting names, not values, are passed; the AES helper resolves them. The
            // keyContainerName argument is not used.
            return AES.EncryptWithAutoSalt(intermediate, KeyContainerSettingName, AesKeySettingName, AesIVSettingName);
        }

        /// <summary>
        /// Decrypts the config value and sets that decrypted value back to Config
        /// </summary>
        /// <param name="keyContainerName"></param>
        public void GetDecryptedConfig(string keyContainerName)
        {
            // The {0} placeholder gets no argument here, so the parameter value is never logged.
            Logger.Info("Begin. Parameters: keyContainerName: {0}");
            // A blank container name is rejected here, though the decryption itself reads the
            // container from app settings rather than from this argument.
            if (string.IsNullOrWhiteSpace(keyContainerName))
                throw new ArgumentNullException(nameof(keyContainerName), "Argument cannot be null or whitespace.");
            try
            {
                if ((Config != null))
                {
                    Logger.Debug("Config is Protected. Unprotecting.");
                    // The decrypted text replaces the ciphertext in Config, so calling this twice
                    // would try to decrypt plaintext; any failure is logged and rethrown with
                    // Config left unchanged.
                    string decryptedObject = (string)GetDecryptedConfigString(keyContainerName);
                    // sets the value back to Config property
                    Config = decryptedObject;
                }
                else
                {
                    Logger.Info("Config is null. There is no config to unprotect.");
                }
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred during the operation.", ex);
                throw;
            }
            finally { Logger.Info("End."); }
        }

        /// <summary>
        /// Decrypts the ciphertext in Config and returns that string without changing Config
        /// </summary>
        /// <param name="keyContainerName"></param>
        /// <returns></returns>
        public string GetDecryptedConfigString(string keyContainerName)
        {
            // Each required setting is checked before any decryption so a missing one fails with a
            // message naming the exact setting rather than failing inside AES.
            if (string.IsNullOrWhiteSpace(SettingsHelper.GetStringSetting("Service:KeyContainerName")))
            {
                Logger.Error("No key container setting was found at: {0}. Config cannot be encrypted / decrypted without this setting in the app.config file.",
                    (object)"Service:KeyContainerName");
                throw new InvalidOperationException(string.Format("No key container setting was found at: {0}. Config cannot be encrypted / decrypted without this setting in the app.config file.",
                    (object)"Service:KeyContainerName"));
            }
            if (string.IsNullOrWhiteSpace(SettingsHelper.GetStringSetting("Service:AesKey")))
            {
                Logger.Error("No key container encrypted AES Key setting was found at: {0}. Config cannot be encrypted / decrypted without this setting in the app.config file.",
                    (object)"Service:AesKey");
                throw new InvalidOperationException(string.Format("No key container encrypted AES Key setting was found at: {0}. Config cannot be encrypted / decrypted without this setting in the app.config file.",
                    (object)"Service:AesKey"));
            }
            if (string.IsNullOrWhiteSpace(SettingsHelper.GetStringSetting("Service:AesIV")))
            {
                Logger.Error("No key container encrypted AES IV setting was found at: {0}. Config cannot be encrypted / decrypted without this setting in the app.config file.",
                    (object)"Service:AesIV");
                throw new InvalidOperationException(string.Format("No key container encrypted AES IV setting was found at: {0}. Config cannot be encrypted / decrypted without this setting in the app.config file.",
                    (object)"Service:AesIV"));
            }
            // Config must already hold a string (the ciphertext); any other object throws. A null
            // Config also fails this check, so the null return below is never reached from here.
            if (!(Config is string))
                throw new InvalidOperationException("The value Config is not a base64 encoded string ciphertext, thus the string cannot be decrypted.");
            if (Config == null)
                return null;
            // This writes the ciphertext, not the plaintext, to the debug log.
            Logger.Debug("decrypting: {0}", (string)Config);
            // The setting names are passed, not their values; the three checks above guarantee
            // each name resolves to a non-blank setting before decryption is attempted.
            dynamic decrypted = AES.DecryptWithAutoSalt(Config, "Service:KeyContainerName", "Service:AesKey", "Service:AesIV");
            return decrypted;
        }

        /// <summary>
        /// Reports whether Config lists at least one device; an empty list counts as none.
        /// </summary>
        public bool HasDevices()
        {
            bool result = false;
            // deviceConfig.device must be a collection with Count; a missing deviceConfig yields
            // false, while a deviceConfig without a device member would raise a binder error.
            dynamic device = DynamicHelper.GetValueOrDefault<object>(Config, "deviceConfig");
            if (device != null && device.device.Count > 0)
            {
                result = true;
            }
            return result;
        }

        #region Excluded Fields

        /// <summary> All profile types are checked with this dictionary. If the profile type is found here and the field is found in the profile type dickey, skip it.</summary>
        public static readonly Dictionary<string, ProfileFieldExclusionType> DeviceProfileExcludedFields
            = new Dictionary<string, ProfileFieldExclusionType>
            {
                { "taskDesc", ProfileFieldExclusionType.All },
                { "sourceSerialNumber", ProfileFieldExclusionType.All },
                { "terminalList", ProfileFieldExclusionType.All },
                { "connection", ProfileFieldExclusionType.Existing }
            };

        /// <summary> All profile types are checked with this dictionary. If the profile type is found here and the field is found in the profile type dickey, skip it.</summary>
        public static readonly Dictionary<string, ProfileFieldExclusionType> ApiInterfaceProfileExcludedFields
            = new Dictionary<string, ProfileFieldExclusionType>
            {
                { "taskDesc", ProfileFieldExclusionType.All },
                { "clientIPList", ProfileFieldExclusionType.All },
                { "hostAddress", ProfileFieldExclusionType.All },
                { "listenPort", ProfileFieldExclusionType.Existing },
                { "securePassphrase", ProfileFieldExclusionType.All }
            };

        /// <summary> All profile types are checked with this dictionary. If the profile type is found here and the field is found in the profile type dickey, skip it.</summary>
        public static readonly Dictionary<string, ProfileFieldExclusionType> ExpressManagerProfileExcludedFields
            = new Dictionary<string, ProfileFieldExclusionType>
            {
                { "taskDesc", ProfileFieldExclusionType.All },
                { "serial", ProfileFieldExclusionType.All },
                { "slot", ProfileFieldExclusionType.All },
                { "hostAddress", ProfileFieldExclusionType.All },
                { "location", ProfileFieldExclusionType.All },
                { "guidText", ProfileFieldExclusionType.All },
                { "apiSerialNumber", ProfileFieldExclusionType.All },
                { "apiPassword", ProfileFieldExclusionType.All },
                { "serialSlotPassword", ProfileFieldExclusionType.All }
            };

        /// <summary> All profile types are checked with this dictionary. If the profile type is found here and the field is found in the profile type dickey, skip it.</summary>
        public static readonly Dictionary<string, ProfileFieldExclusionType> CoreGlobalProfileExcludedFields
            = new Dictionary<string, ProfileFieldExclusionType>
            {
                { "taskDesc", ProfileFieldExclusionType.All },
                { "hostAddressList", ProfileFieldExclusionType.All }
            };

        #endregion
    }
}
