/*
 * Keeps a component's Config payload either encrypted or in clear text, and merges partial JSON
 * updates into it. GetDecryptedConfigString checks that three key settings exist. It then returns
 * Config unchanged, or decrypts it with AES, depending on IsProtected. Protect and Unprotect
 * change Config and IsProtected together, so IsProtected always says whether Config holds cipher
 * text. MergeComponentConfig reads the current config as plain JSON and validates both it and the
 * partial against the schema. It strips keys that must not change and merges, then returns a new
 * unprotected instance, or null on any failure.
 */
using Telsarel.Libraries.Encryption;
using Telsarel.Libraries.Logging;
using Telsarel.Products.Libraries.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Telsarel.Libraries.Settings;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    public partial class ComponentConfig : DynamicConfigBase, IAuditedEntity
    {
		public string GetDecryptedConfigString(string keyContainerName = null)
		{
			// All three setting checks run before Config is inspected, so a missing setting throws
			// even when Config is null or not protected.
			if (string.IsNullOrWhiteSpace(SettingsHelper.GetStringSetting(KEY_CONTAINER_SETTING_NAME)))
			{
				Logger.Error("No key container setting was found at: {0}. Config cannot be encrypted / decrypted without this setting in the app.config file.", KEY_CONTAINER_SETTING_NAME);
				throw new InvalidOperationException(string.Format("No key container setting was found at: {0}. Config cannot be encrypted / decrypted without this setting in the app.config file.", KEY_CONTAINER_SETTING_NAME));
			}
			if (string.IsNullOrWhiteSpace(SettingsHelper.GetStringSetting(AES_KEY_SETTING_NAME)))
			{
				Logger.Error("No key container encrypted AES Key setting was found at: {0}. Config cannot be encrypted / decrypted without this setting in the app.config file.", AES_KEY_SETTING_NAME);
				throw new InvalidOperationException(string.Format("No key container encrypted AES Key setting was found at: {0}. Config cannot be encrypted / decrypted without this setting in the app.config file.", AES_KEY_SETTING_NAME));
			}
			if (string.IsNullOrWhiteSpace(SettingsHelper.GetStringSetting(AES_IV_SETTING_NAME)))
			{
				Logger.Error("No key container encrypted AES IV setting was found at: {0}. Config cannot be encrypted / decrypted without this setting in the app.config file.", AES_IV_SETTING_NAME);
				throw new InvalidOperationException(string.Format("No key container encrypted AES IV setting was found at: {0}. Config cannot be encrypted / decrypted without this setting in the app.config file.", AES_IV_SETTING_NAME));
			}
			// Config must be null or a string; any other object throws here before the null check
			// below is reached.
			if (Config != null && !( Config is string))
			{
				throw new InvalidOperationException ("The value Config is not a base64 encoded string ciphertext, thus the string cannot be decrypted.");
			}

			if (Config == null)
			{
				return null;
			}
			else
			{
				// An unprotected string is returned as it is; no decryption is attempted.
				if (!(IsProtected))
				{
					Logger.Info("The caller requested a decrypted config from a config that is not encrypted anyway. Will let this proceed, although this could represent a logical error in calling code.");
					return (string)(Config);
				} else
				{
					Logger.Debug("decrypting: {0}", (string)(Config));
					// The key container, AES key and IV are looked up by the setting names in the
					// constants checked above.
					var s = AES.DecryptWithAutoSalt(Config, keyContainerNameSettingName: KEY_CONTAINER_SETTING_NAME, secretKeySettingName: AES_KEY_SETTING_NAME, ivSettingName: AES_IV_SETTING_NAME);
					return s;
				}
			}
		}

		public void Protect(string keyContainerName)
		{
			Logger.Info("Begin. Parameters: keyContainerName: {0}", keyContainerName);

			// The argument check sits outside the try block, so this exception is not logged by
			// the catch below.
			if (string.IsNullOrWhiteSpace(keyContainerName))
			{
				throw new ArgumentNullException("keyContainerName", "Argument cannot be null or whitespace.");
			}

			try
			{
				//Only protect if not already protected
				if (!IsProtected)
				{
					if (Config != null)
					{
						Logger.Debug("Config is not protected. Protecting.");
						// The cipher text is computed before either field changes, so if
						// encryption throws, Config and IsProtected keep their old values.
						var cipherText = GetEncryptedConfigString(keyContainerName);
						// IsProtected and Config are updated together; GetDecryptedConfigString
						// relies on IsProtected to decide whether Config is cipher text.
						IsProtected = true;
						Config = cipherText;
					}
					else
					{
						Logger.Info("Config is null. There is no config to protect.");
					}
				}
				else
				{
					Logger.Info("Config is already protected.");
				}
			}
			catch (Exception exception)
			{
				Logger.Info("An error occurred during the operation.", exception);
				// The exception is logged and rethrown unchanged, so callers still see the
				// original failure.
				throw;
			}
			finally
			{
				Logger.Info("End.");
			}
		}

		public void Unprotect(string keyContainerName)
		{
			Logger.Info("Begin. Parameters: keyContainerName: {0}", keyContainerName);

			if (string.IsNullOrWhiteSpace(keyContainerName))
			{
				throw new ArgumentNullException("keyContainerName", "Argument cannot be null or whitespace.");
			}

			try
			{
				//Only unprotect if protected
				if (IsProtected)
				{
					if (Config != null)
					{
						Logger.Debug("Config is Protected. Unprotecting.");
						// Decryption runs before the fields change, so a failed decrypt leaves the
						// config still marked protected.
						var clearText = GetDecryptedConfigString(keyContainerName);
						Config = clearText;
						IsProtected = false;
					}
					else
					{
						Logger.Info("Config is null. There is no config to unprotect.");
					}
				}
				else
				{
					Logger.Warn("Config is not protected. There is nothing to unprotect. However, this may represent a severe logical flaw in security sensitive code. The caller must believe this config should be protected, but the indication is that it is not.");
				}
			}
			catch (Exception exception)
			{
				Logger.Info("An error occurred during the operation.", exception);
				throw;
			}
			finally
			{
				Logger.Info("End.");
			}
		}

		public ComponentConfig MergeComponentConfig(string partialConfigJson, string jsonSchema)
		{
			JSchema schemaObject = null;
			JObject baseConfigJObject = null;
			JObject partialConfigJObject = null;
			ComponentConfig mergedComponentConfig = null;

			string sValidationMsg = string.Empty;
			IList<string> configErrors = null;

			try
			{
				Logger.Info("Begin");
				// Empty or null inputs return null rather than throwing.
				if (string.IsNullOrEmpty(partialConfigJson) || string.IsNullOrEmpty(jsonSchema))
				{
					Logger.Error("One or more args are null! Null is invalid!");
					return mergedComponentConfig;
				}

				// An unparsable schema throws, which the catch below turns into a null result.
				schemaObject = JSchema.Parse(jsonSchema);

				if (this.IsConfigEmpty())
				{
					Logger.Error("Component config is empty.");
					return mergedComponentConfig;
				}

				Logger.Debug("Partial json: " + partialConfigJson);
				Logger.Debug("JSON Config Schema: " + jsonSchema);

				//The Config Column may be encrypted, and thus if so, needs to be decrypted
				Logger.Info("Decrypting config...");
				var olddecryptedConfig = string.Empty;
				// The current config is turned into JSON text in one of three ways: decrypted if
				// protected, used directly if already a string, or serialized if it is an object.
				if (this.IsProtected)
				{
					olddecryptedConfig = GetDecryptedConfigString(null);
				}
				else
				{
					if ((this.Config is string))
					{
						olddecryptedConfig = this.Config;
					}
					else {
						olddecryptedConfig = JsonConvert.SerializeObject(this.Config);						
					}
				}

				// The text must hold a JSON object at the top level; anything else throws and ends
				// in a null result.
				baseConfigJObject = JObject.Parse(olddecryptedConfig);

				//For each missing or invalid json config property, let the list know and add it to the log
				configErrors = new List<string>();
				// An invalid base config only logs warnings and the merge still goes ahead. The
				// message grows with each error, so every log line repeats all earlier errors.
				if (!(baseConfigJObject.IsValid(schemaObject, out configErrors)))
				{
					sValidationMsg = "Warning: Invalid configuration";
					foreach (string configError in configErrors)
					{
						sValidationMsg = sValidationMsg + " | " + configError;
						Logger.Warn(sValidationMsg);
					}
				}

				partialConfigJObject = JObject.Parse(partialConfigJson);

				//For each missing or invalid json config property, let the list know and add it to the log
				configErrors = new List<string>();
				// Unlike the base config, an invalid partial stops the merge and returns null.
				if (!(partialConfigJObject.IsValid(schemaObject, out configErrors)))
				{
					sValidationMsg = "Error: Invalid partial configuration";
					foreach (string configError in configErrors)
					{
						sValidationMsg = string.Format("{0} | {1}", sValidationMsg, configError);
						Logger.Error(sValidationMsg);
					}

					return mergedComponentConfig; // return null
				}

				//Remove the properties that must not be merged from the partialConfigJObject
				JObjRemove("id", ref partialConfigJObject);
				JObjRemove("apiInterfaceConfig", ref partialConfigJObject);
				JObjRemove("deviceConfig", ref partialConfigJObject);
				JObjRemove("utgGlobal.id", ref partialConfigJObject);
				JObjRemove("utgGlobal.4Go.id", ref partialConfigJObject);

				//Merge the base (old) config with the partial config
				baseConfigJObject.Merge(partialConfigJObject, new JsonMergeSettings
				{
					MergeArrayHandling = MergeArrayHandling.Union,
				});

				// A new instance is built and this object is not modified. Its Config holds the
				// merged JSON as clear text, so IsProtected is false even when the source was
				// protected. Hash is reset to empty and the update time is set to the current UTC
				// time.
				mergedComponentConfig = new ComponentConfig
				{
					Id = this.Id,
					ComponentId = this.ComponentId,
					RevisionId = this.RevisionId,
					InternallyManagedRevisionId = this.InternallyManagedRevisionId,
					Hash = string.Empty,
					Config = JsonConvert.SerializeObject(baseConfigJObject),
					IsCommitted = this.IsCommitted,
					LastUpdatedAt = DateTime.UtcNow,
					LastUpdatedBy = 1,
					IsApplied = this.IsApplied,
					IsProtected = false
				};

				return mergedComponentConfig;
			}
			catch (Exception ex)
			{
				// Parse, decrypt and merge failures all end here as null, the same result a
				// validation failure gives.
				Logger.Error("There was an error during merge", ex);
				return mergedComponentConfig;
			}
			finally
			{
				Logger.Info("End");
			}
		}

	}
}
