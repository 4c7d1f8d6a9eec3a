/*
 * Holds one revision of a component's configuration together with audit and state flags. It can
 * check the config against a JSON schema, compute a Base64 SHA-512 hash of it and produce an
 * AES-encrypted string form. Each of these reads the inherited Config the same way: a string is
 * used as is, and any other value is first serialized to JSON. Working-copy state is held only in
 * the IsApplied and IsCommitted flags.
 */
using System;
using System.Collections.Generic;
using Telsarel.Libraries.Encryption;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using System.Runtime.Serialization;
using Telsarel.Products.Libraries.Contracts;
using Telsarel.Libraries.Logging;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [Serializable]
    [DataContract]
    [JsonObject(MemberSerialization.OptOut)]
    public partial class ComponentConfig : DynamicConfigBase, IAuditedEntity
   {
        /// <summary>
        /// These are setting names, not key material; the AES helper receives them when encrypting.
        /// </summary>
        public const string AES_KEY_SETTING_NAME = "Service:AesKey";
        public const string AES_IV_SETTING_NAME = "Service:AesIV";
        public const string KEY_CONTAINER_SETTING_NAME = "Service:KeyContainerName";

        [JsonIgnore] public const int WORKING_COPY_REVISION_ID = 0;

        [JsonIgnore] public const int INITIAL_REVISION_ID = 1;

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int ComponentId { get; set; }

        [DataMember]
        public int RevisionId { get; set; }

        [DataMember]
        public int InternallyManagedRevisionId { get; set; }

        [DataMember]
        public string Hash { get; set; }
        
        [DataMember]
        public bool IsCommitted { get; set; }

        [DataMember]
        public bool IsApplied { get; set; }

        [DataMember]
        public bool IsProtected { get; set; }

        [DataMember]
        public DateTime LastUpdatedAt { get; set; }

        [DataMember]
        public int LastUpdatedBy { get; set; }

        /// <summary>
        /// Any exception is logged and yields false instead of being thrown, including a missing or
        /// unparseable schema and config text that cannot be parsed. Config text that is a JSON
        /// array or scalar also fails, because JObject.Parse rejects it.
        /// </summary>
        public bool IsValidConfig(ComponentConfigSchema schema)
        {
            var schemaErrors = string.Empty;
            IList<string> validationResults;
            JSchema componentSchema = null;
            var isValid = false;

            try
            {
                componentSchema = JSchema.Parse(schema.Schema);

                string stringConfigToValidate = null;

                // A non-blank internal text form takes priority over Config, so the held text is
                // what gets checked.
                if (string.IsNullOrWhiteSpace(this._internalConfigRepresentation))
                {
                    stringConfigToValidate = JsonConvert.SerializeObject(this.Config);
                }
                else
                {
                    stringConfigToValidate = this._internalConfigRepresentation;
                }

                isValid = JObject.Parse(stringConfigToValidate).IsValid(componentSchema, out validationResults);

                if (!isValid)
                {
                    // Each schema failure reason is logged at info level; only the boolean goes
                    // back to the caller.
                    foreach (string errorMessage in validationResults)
                    {
                        Logger.Info("Error: Validation failure reason: " + errorMessage);
                    }
                }

                return isValid;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred", ex);

                return isValid;
            }
        }

        /// <summary>
        /// Clearing both flags makes IsWorkingCopy return true afterwards.
        /// </summary>
        public void MakeValidAsAWorkingCopy()
        {
            IsApplied = false;
            IsCommitted = false;
        }

        /// <summary>
        /// A revision counts as a working copy only when it is neither applied nor committed.
        /// </summary>
        public bool IsWorkingCopy()
        {
            return IsApplied == false && this.IsCommitted == false;
        }

        public bool IsConfigEmpty()
        {
            // Because && binds tighter than ||, this reads as null, or a blank string. A
            // non-string object is never empty.
            return this.Config == null || this.Config is string == true && string.IsNullOrWhiteSpace(this.Config);
        }

        /// <summary>
        /// The hash is SHA-512 over the UTF-8 bytes, stored in Base64, so it is always 88
        /// characters. A null Config serializes to the text "null" and is hashed as that.
        /// </summary>
        public void ComputeHash()
        {
            string serializedConfig = "";

            if (this.Config is string)
            {
                serializedConfig = this.Config;
            }
            else
            {
                serializedConfig = JsonConvert.SerializeObject(this.Config);
            }

            HashAlgorithm securityHash = this.WelbetorConfigHashingAlgorithm();
            byte[] configToByteArray = Encoding.UTF8.GetBytes(serializedConfig);
            var eachBase64Hash = Convert.ToBase64String(securityHash.ComputeHash(configToByteArray));

            this.Hash = eachBase64Hash;
        }

        public HashAlgorithm WelbetorConfigHashingAlgorithm()
        {
            return new SHA512CryptoServiceProvider();
        }

        /// <summary>
        /// A protected config is returned without re-encrypting, as its string or serialized form.
        /// Otherwise the serialized text goes to the AES helper.
        /// </summary>
        public string GetEncryptedConfigString(string keyContainerName)
        {
            var configIsString = false;

            if(this.Config is string)
            {
                configIsString = true;
            }

            var configToEncrypt = configIsString == false ? JsonConvert.SerializeObject(this.Config) : this.Config;

            if (this.IsProtected)
            {
                Logger.Info("The caller requested an encrypted config from a config that is already encrypted. Will let this proceed, although this could represent a logical error in calling code.");

                return configToEncrypt;
            }

            Logger.Debug("encrypting config");

            if (configToEncrypt == null)
            {
                return null;
            }

            // Only the setting names are passed; the helper resolves the key container, key and IV
            // from them.
            string encryptedConfig = AES.EncryptWithAutoSalt(configToEncrypt, KEY_CONTAINER_SETTING_NAME, AES_KEY_SETTING_NAME, AES_IV_SETTING_NAME);

            return encryptedConfig;
        }
    }
}
