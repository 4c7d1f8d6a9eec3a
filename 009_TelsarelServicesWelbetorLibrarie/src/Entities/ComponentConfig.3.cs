/*
 * Merges partial JSON configurations into a full component configuration using Json.NET. The
 * static MergePartialConfigJson first merges every section except API interfaces and devices in
 * one generic pass. It then merges API interfaces, matched by cdType and taskDesc, and devices,
 * matched by deviceType and terminalList, and returns the whole result as indented JSON. The
 * instance methods MergeComponentConfigApiInterface and MergeComponentConfigDevice validate both
 * documents against a JSON Schema and merge only interfaces by cdType, or only devices by
 * deviceType, into a parsed copy of this instance's config. They return a new ComponentConfig, or
 * null when a step fails. All three share the private helpers JObjRemove, JObjGetStr and
 * JObjGetInt, which catch their own exceptions and default their outputs to an empty string or
 * zero.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Telsarel.Products.Libraries.Contracts;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    public partial class ComponentConfig : DynamicConfigBase, IAuditedEntity
    {
        /// <summary>
        /// This method will merge a valid, partial JSON config into a destination configuration. Use whenever the external client requests that a config be updated.
        /// </summary>
        /// <param name="partialConfigJson"></param>
        /// <param name="destinationConfig"></param>
        /// <param name="requireIdsToMatch">(Optional)
        /// Set to true (default) to prevent API interfaces and devices that exist in the partial
        /// config that have NO ID from being merged. Effectively requiring that any partial config
        /// that needs to be merged has an ID on the API interface or device. Only set this to false
        /// with caution if you really know what you're doing. Could result in unexpected merges.
        /// </param>
        /// <returns>Returns the new merged state of the config as a valid, partial JSON config.</returns>
        public static string MergePartialConfigJson(string partialConfigJson, string destinationConfig, bool requireIdsToMatch = true)
        {
            // PartialConfigCore, PartialConfigDevice and partialFixed only feed the log output
            // below; the merge itself works on the JObjects.
            string PartialConfigCore = null;
            string PartialConfigDevice = null;
            string partialFixed = null;

            // Both inputs must be JSON objects; invalid JSON makes JObject.Parse throw, and this
            // method lets that exception, like its rethrown cast errors, reach the caller.
            JObject partialJson = JObject.Parse(partialConfigJson);
            if (partialJson == null)
            {
                string msg = "Error: Unable to parse partialConfigJson.";
                Logger.Error(msg);
                throw new Exception(msg);
            }

            Logger.Info("Successfully parsed partial json...");

            JObject destConfigJson = JObject.Parse(destinationConfig);
            if (destConfigJson == null)
            {
                var msg = "Unable to parse destinationConfig. Therefore, there is no destination config to merge the partial config into.";
                Logger.Error(msg);
                throw new Exception(msg);
            }

            Logger.Info("Successfully parsed destination config json...");

            // Try to parse API interface config from the patial config.
            JObject PartialConfigApiInterface = null;
            try
            {
                // Value<JObject> returns null when the key is absent; a present key holding an
                // array or another non-object fails the cast, which is logged and rethrown.
                PartialConfigApiInterface = partialJson.Value<JObject>("apiInterfaceConfig");
            }
            catch (InvalidCastException wrongTypeException)
            {
                Logger.Error("Error when trying to extract apiInterfaceConfig from partial config. Make sure that the root apiInterfaceConfig element is of JSON type complexObject (e.g. \"apiInterfaceConfig\": { ... }) and not of type array (e.g. \"apiInterfaceConfig\": [ ... ]), string, or number.", wrongTypeException);
                throw;
            }

            if (PartialConfigApiInterface != null)
            {
                PartialConfigCore = $"{{\r\n\"apiInterfaceConfig\":{PartialConfigApiInterface}\r\n}}";
                // Removing the section keeps the generic merge below away from apiInterfaceConfig;
                // with Replace array handling that merge would swap the whole destination
                // apiInterface array for the partial one instead of matching elements.
                partialJson.Remove("apiInterfaceConfig");
                Logger.Info("Found element apiInterfaceConfig in the partial config... Extracted into a separate temporary object.");
                Logger.Info(PartialConfigCore ?? "");
            }

            // Try to parse device config from the patial config.
            JObject PartialConfigDeviceObj = null;
            try
            {
                // Same extraction as for apiInterfaceConfig, but this catch takes any exception
                // type before rethrowing.
                PartialConfigDeviceObj = partialJson.Value<JObject>("deviceConfig");
            }
            catch (Exception deviceConfigTypeException)
            {
                Logger.Error("Error when trying to extract deviceConfig from partial config. Make sure that the root deviceConfig element is of JSON type complexObject (e.g. \"apiInterfaceConfig\": { ... }) and NOT of type array (e.g. \"apiInterfaceConfig\": [ ... ]), string, or number.", deviceConfigTypeException);
                throw;
            }

            if (PartialConfigDeviceObj != null)
            {
                PartialConfigDevice = $"{{\r\n\"deviceConfig\":{PartialConfigDeviceObj}\r\n}}";
                // Removed for the same reason as apiInterfaceConfig: devices are matched one by
                // one further down instead of having their array replaced.
                partialJson.Remove("deviceConfig");
                Logger.Info("Found deviceConfig in the partial config... Extracted into a separate temporary object.");
                Logger.Info(PartialConfigDevice ?? "");
            }

            //Remove deviceConfig and apiInterfaceConfig from the partial config before performing a general purpose override of the base config
            partialFixed = partialJson.ToString();
            // This snapshot is taken before the id removals below, so the logged JSON can still
            // show the partial's root ids.
            Logger.Info("Below is the JSON after removing any found sub-elements:");
            Logger.Info($"{partialFixed}\n\n");

            // We intentionally wipe out the IDs in the partial config so they do not override IDs we have
            JObjRemove("id", ref partialJson);
            // Dotted paths go through SelectToken, so a nested id is removed only when the whole
            // path exists; missing keys are simply ignored.
            JObjRemove("utgGlobal.id", ref partialJson);
            JObjRemove("utgGlobal.4Go.id", ref partialJson);

            Logger.Debug("\nBelow is the destination JSON before merging core (e.g. coreGlobal, utgGlobal) config:");
            Logger.Debug($"{destConfigJson}\n");

            //****** Merge the partial JSON with the entire destination configuration
            // NOTE: This is a generic merge. It does NOT respect CdType. Therefore, it will
            //       merge ANY field it sees, regardless of the cdType. This means, that in the
            //       case of the apiInterface element, we can't merge into it because we can't
            //       match the cdType in the destination's apiInterface array. Therefore, we
            //       handle the API interface merge logic separately.
            destConfigJson.Merge(partialJson, new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Replace
            });

            // After the merge, scalars in the partial have overwritten the destination's, nested
            // objects are merged key by key, and any array in the partial has replaced the
            // destination array at the same path. Null values in the partial are ignored under
            // Json.NET's default null handling.
            Logger.Debug("\nBelow is the destination JSON after merging core (e.g. coreGlobal, utgGlobal) config:");
            Logger.Debug($"{destConfigJson}\n");

            // Handle API interface merge
            JArray destApiInterfaceArray = destConfigJson.SelectToken("apiInterfaceConfig.apiInterface") as JArray;
            // SelectToken plus the as-cast gives null when apiInterfaceConfig is missing, when
            // apiInterface is missing, or when apiInterface is not an array, so all three count as
            // having no interfaces.
            bool DestinationConfigHasNoApiInterfaces = false;
            if (destApiInterfaceArray == null)
            {
                DestinationConfigHasNoApiInterfaces = true;
                Logger.Warn("Destination config has no interfaces. Will completely overwrite apiInterfaces array in destination.");
            }

            try
            {
                // The result is discarded; the call only checks that a present apiInterfaceConfig
                // is an object, so a wrong type stops the merge here with a logged, rethrown
                // exception.
                destConfigJson.Value<JObject>("apiInterfaceConfig");
            }
            catch (InvalidCastException wrongTypeException)
            {
                Logger.Error("Error when trying to extract apiInterfaceConfig from destination config. Expected the root apiInterfaceConfig element to be of JSON type complexObject (e.g. \"apiInterfaceConfig\": { ... }) and of type array (e.g. \"apiInterfaceConfig\": [ ... ]), string, or number. Cannot complete merge.", wrongTypeException);
                throw;
            }

            // Try to get partial config api interface array (not entire element, must be array)
            JArray partialApiInterfaceArray = PartialConfigApiInterface?.SelectToken("apiInterface") as JArray;
            // This means destination does not have, but does not mean that partial is missing
            if (partialApiInterfaceArray == null && DestinationConfigHasNoApiInterfaces)
            {
                // Four cases follow: neither side has interfaces, only the destination does, only
                // the partial does, or both do; only the last case matches elements one by one.
                Logger.Warn("No apiInterfaceConfig element was found in the destination nor in the partial config. This UTG is missing API interfaces. Will continue merge...");
            }
            else if (partialApiInterfaceArray == null && !DestinationConfigHasNoApiInterfaces)
            {
                Logger.Info("No api interfaces were found on the partial config. Skipping merge of API interfaces.");
            }
            else if (DestinationConfigHasNoApiInterfaces)
            {
                Logger.Warn("API interfaces were found on the partial config, but none on the destination config. Overwriting the interfaces array on the destination config with the values from the partial config.");
                // The partial array is attached whole; if the destination lacks
                // apiInterfaceConfig, an empty object is created and added first.
                JObject destApiInterfaceConfig = destConfigJson.Value<JObject>("apiInterfaceConfig");
                if (destApiInterfaceConfig == null)
                {
                    destApiInterfaceConfig = new JObject();
                    destConfigJson.Add("apiInterfaceConfig", destApiInterfaceConfig);
                }

                // apiInterface array does not exist in destination, but we can overwrite
                // it entirely
                destApiInterfaceConfig.Add("apiInterface", partialApiInterfaceArray);
            }
            else
            {
                Logger.Info("Both partial config and destination config have the apiInterfaceConfig element. Will attempt to merge the two arrays.");
                // Each partial element must be a JSON object, or the cast throws. An element's
                // identity is its integer cdType plus, when requireIdsToMatch is true, its
                // taskDesc string.
                foreach (JToken token in partialApiInterfaceArray)
                {
                    var JObjPartialApiInterface = (JObject)token;
                    var partialCdType = 0;
                    string partialApiInterfaceTaskDesc = null;
                    // The helpers default to 0 and an empty string, so a missing cdType is treated
                    // like an explicit 0, and a missing taskDesc like a blank one.
                    JObjGetInt("cdType", JObjPartialApiInterface, ref partialCdType);
                    JObjGetStr("taskDesc", JObjPartialApiInterface, ref partialApiInterfaceTaskDesc);

                    // Unlike the instance merge methods, which skip untyped elements, this method
                    // aborts the whole merge with an exception, so no partially merged result is
                    // returned.
                    if (partialCdType.Equals(0))
                    {
                        var msg = "API interface loaded from partial config has no cdType. This is invalid as we don't know which API interfaces in the destination config should be merged.";
                        Logger.Error(msg);
                        Logger.Info(JsonConvert.SerializeObject(JObjPartialApiInterface));
                        throw new Exception(msg);
                    }
                    else if (requireIdsToMatch && string.IsNullOrWhiteSpace(partialApiInterfaceTaskDesc))
                    {
                        var msg = $"API interface loaded from partial config has no taskDesc, but {nameof(requireIdsToMatch)}={requireIdsToMatch}. Without an ID we are unable to match the partial config API interface to an interface in the destination config.";
                        Logger.Error(msg);
                        Logger.Info(JsonConvert.SerializeObject(JObjPartialApiInterface));
                        throw new Exception(msg);
                    }

                    Logger.Info("Iterating over API interfaces in the destination to config to see if any match the current API interface");
                    // Every destination interface is visited even after a match, so one partial
                    // element can merge into several destinations. Example: with requireIdsToMatch
                    // false, a partial with cdType 3 merges into each destination interface whose
                    // cdType is 3, whatever their taskDesc.
                    foreach (JObject JObjDestApiInterface in destApiInterfaceArray)
                    {
                        var destCdType = 0;
                        string destTaskDesc = null;

                        // A missing destination taskDesc comes back as an empty string rather than
                        // null, so the ToLower comparison below still runs and simply fails to
                        // match a non-blank partial taskDesc.
                        JObjGetInt("cdType", JObjDestApiInterface, ref destCdType);
                        JObjGetStr("taskDesc", JObjDestApiInterface, ref destTaskDesc);

                        // Remove from partial, regardless if it gets merged. Can't have ID in both partil and dest config
                        JObjRemove("id", ref JObjPartialApiInterface);

                        // Ensure valid destination API interface. It must have Cd Type. Possible that it does NOT have Task Desc.
                        if (destCdType.Equals(0))
                        {
                            // An untyped destination interface is skipped rather than treated as
                            // fatal, so the remaining interfaces can still merge.
                            Logger.Warn("API interface in the destination config has an API interface with no cdType. This is invalid. Skipping interface. However, this destination config seems to be in an invalid state.");
                            Logger.Info(JsonConvert.SerializeObject(JObjDestApiInterface));
                            continue;
                        }
                        // Check for matching cdType. Not matching cdType is valid, will skip merge.
                        else if (!destCdType.Equals(partialCdType))
                        {
                            // A cdType mismatch is normal here; the partial element moves on to
                            // the next destination interface.
                            Logger.Info("Config interface types are not the same. Skipping interface.");
                            Logger.Debug(JsonConvert.SerializeObject(JObjDestApiInterface));
                            continue;
                        }

                        // IF we do not care about matching the task desc (requireIdsToMatch == false) then we'll merge when it location is just null. Typical behavior for windows services and TCP msg feeds.
                        // If we DO care about task desc (most typical and the DEFAULT behavior), then we'll only perform the MERGE if the task descriptions EXACTLY match, ignoring case.
                        else if (!requireIdsToMatch || destTaskDesc.ToLower().Equals(partialApiInterfaceTaskDesc.ToLower()))
                        {
                            // Matching ignores case, so a partial taskDesc "Feed" matches a
                            // destination "FEED". The taskDesc test runs only when
                            // requireIdsToMatch is true, and then the partial's taskDesc is known
                            // to be non-blank.
                            Logger.Info("A match was found. Merging these two api interfaces");
                            Logger.Debug("Partial Config API Interface: " + JsonConvert.SerializeObject(JObjPartialApiInterface, Formatting.Indented));
                            Logger.Debug("Destination Config API Interface: " + JsonConvert.SerializeObject(JObjDestApiInterface, Formatting.Indented));
                            // cdType and taskDesc are stripped before merging so the destination
                            // keeps its own values, including its taskDesc casing. The locals
                            // partialCdType and partialApiInterfaceTaskDesc still hold them, so
                            // later destination elements are still compared correctly.
                            JObjRemove("cdType", ref JObjPartialApiInterface);
                            JObjRemove("taskDesc", ref JObjPartialApiInterface);
                            // Arrays inside a matched interface are replaced by the partial's
                            // arrays, not unioned as in MergeComponentConfigApiInterface.
                            JObjDestApiInterface.Merge(JObjPartialApiInterface, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                        }
                    }
                }
            }

            //Merge Devices
            bool DestinationConfigHasNoDevices = false;

            // Attempt to parse the device array from the destination config
            JArray destDeviceArray = destConfigJson.SelectToken("deviceConfig.device") as JArray;
            // As with interfaces, a missing deviceConfig, a missing device key or a non-array
            // device value all count as having no devices.
            if (destDeviceArray == null)
            {
                DestinationConfigHasNoDevices = true;
                Logger.Warn("Destination config has no device array.");
            }

            // Check if valid device Config. Could be invalid from legacy configurations.
            try
            {
                // Type check only; the result is discarded. A deviceConfig that is present but not
                // an object is logged and rethrown.
                destConfigJson.Value<JObject>("deviceConfig");
            }
            catch (InvalidCastException wrongTypeException)
            {
                Logger.Error("Error when trying to extract deviceConfig from destination config. Expected the root deviceConfig element to be of JSON type complexObject (e.g. \"deviceConfig\": { ... }) and not of type array (e.g. \"deviceConfig\": [ ... ]), string, or number. Cannot complete merge.", wrongTypeException);
                throw;
            }

            // The same four cases as for API interfaces follow, keyed on deviceType and
            // terminalList instead of cdType and taskDesc.
            JArray partialDeviceArray = PartialConfigDeviceObj?.SelectToken("device") as JArray;
            if (partialDeviceArray == null && DestinationConfigHasNoDevices)
            {
                Logger.Warn("No devices were found in the destination and none in the partial config. This UTG will have no devices.");
            }
            else if (partialDeviceArray == null && !DestinationConfigHasNoDevices)
            {
                Logger.Info("No devices were found on the partial config. Skipping merge of devices.");
            }
            else if (DestinationConfigHasNoDevices)
            {
                Logger.Info("Devices were found on the partial config, but none on the destination config. Will overwrite the devices array on the destination config with the values from the partial config.");
                // deviceConfig is created when absent, and then the partial device array is
                // attached whole.
                JObject deviceConfig = destConfigJson.Value<JObject>("deviceConfig");
                if (deviceConfig == null)
                {
                    deviceConfig = new JObject();
                    destConfigJson.Add("deviceConfig", deviceConfig);
                }

                deviceConfig.Add("device", partialDeviceArray);
            }
            else
            {
                Logger.Info("Both partial config and destination config have the deviceConfig element. Will attempt to merge the two arrays.");

                // Each partial device must be a JSON object, or the cast throws. Both identifying
                // keys are strings, and JObjGetStr leaves an empty string when either is missing.
                foreach (JToken token in partialDeviceArray)
                {
                    var JObjPartialDevice = (JObject)token;
                    string partialDeviceType = null;
                    string partialDeviceTerminalList = null;
                    JObjGetStr("deviceType", JObjPartialDevice, ref partialDeviceType);
                    JObjGetStr("terminalList", JObjPartialDevice, ref partialDeviceTerminalList);

                    // Ensure that both deviceType and terminalList are not null or empty.
                    if (string.IsNullOrWhiteSpace(partialDeviceType))
                    {
                        // A blank deviceType aborts the whole merge, and so does a blank
                        // terminalList when requireIdsToMatch is true.
                        string msg = "A device was found in partial config that has no deviceType. Unable to use this partial config.";
                        Logger.Error(msg);
                        Logger.Info(JsonConvert.SerializeObject(JObjPartialDevice));
                        throw new Exception(msg + " See log file for details.");
                    }
                    else if (requireIdsToMatch && string.IsNullOrWhiteSpace(partialDeviceTerminalList))
                    {
                        string msg = $"A device was found in partial config that has no terminalList and {nameof(requireIdsToMatch)}={requireIdsToMatch}. Unable to use this partial config.";
                        Logger.Error(msg);
                        Logger.Info(JsonConvert.SerializeObject(JObjPartialDevice));
                        throw new Exception(msg + " See log file for details.");
                    }

                    // Iterate over the devices in the destination array to find a merge target. Outer loop is for partialDeviceArray
                    foreach (JObject JObjDestDevice in destDeviceArray)
                    {
                        // All destination devices are checked, so with requireIdsToMatch false a
                        // partial device merges into every destination device of the same
                        // deviceType.
                        string destDeviceType = null;
                        string destDeviceTerminalList = null;

                        JObjGetStr("deviceType", JObjDestDevice, ref destDeviceType);
                        JObjGetStr("terminalList", JObjDestDevice, ref destDeviceTerminalList);

                        // Ensure valid destination device. It must have Device Type. Possible that it does NOT have Terminal list.
                        if (string.IsNullOrEmpty(destDeviceType))
                        {
                            // The destination check uses IsNullOrEmpty, so only a missing or empty
                            // deviceType is skipped here.
                            Logger.Warn("Destination device was found with no deviceType. This is invalid because it isn't clear if we're trying to merge with this typeless device. Skipping.");
                            Logger.Info(JsonConvert.SerializeObject(JObjDestDevice));
                            continue;
                        }
                        // Check for matching device types. Not matching device type is valid, will skip merge.
                        else if (!destDeviceType.ToLower().Equals(partialDeviceType.ToLower()))
                        {
                            // deviceType comparison ignores case; a mismatch just moves to the
                            // next destination device.
                            Logger.Warn("Config device types are not the same. Moving to next destination device.");
                            Logger.Info(JsonConvert.SerializeObject(JObjDestDevice));
                            continue;
                        }
                        // IF we do not care about matching the terminalList on the device (requireIdsToMatch == false) then we'll merge when it location is just null. Typical behavior for windows services and TCP msg feeds.
                        // If we DO care about terminalList (most typical and the DEFAULT behavior), then we'll only perform the MERGE if the terminalList EXACTLY match, ignoring case.
                        else if (!requireIdsToMatch || destDeviceTerminalList.ToLower().Equals(partialDeviceTerminalList.ToLower()))
                        {
                            // Only deviceType is stripped before merging, so a terminalList
                            // present on the partial is written onto the destination; when the two
                            // matched only ignoring case, e.g. "T1" against "t1", the destination
                            // takes the partial's casing. No id is stripped from partial devices,
                            // so any id they carry is copied too.
                            Logger.Info("Found matching device. Merging...");
                            Logger.Debug("Partial config device: " + JsonConvert.SerializeObject(JObjPartialDevice));
                            Logger.Debug("Destination config device: " + JsonConvert.SerializeObject(JObjDestDevice));
                            JObjRemove("deviceType", ref JObjPartialDevice);
                            JObjDestDevice.Merge(JObjPartialDevice, new JsonMergeSettings
                            {
                                MergeArrayHandling = MergeArrayHandling.Replace
                            });
                        }
                    }
                }
            }

            // The whole destination is returned as indented JSON, core sections included, not just
            // the changed parts.
            var finalMergedConfig = JsonConvert.SerializeObject(destConfigJson, Formatting.Indented);
            Logger.Info("\nBelow is the final merged config:");
            Logger.Info(finalMergedConfig);

            return finalMergedConfig;
        }

        /// <summary>
        /// Merges API interfaces from a partial config into a parsed copy of this instance's config
        /// and returns a new ComponentConfig, leaving this instance unchanged. It returns null when
        /// either argument is null or empty, the stored config is empty, the partial fails the
        /// schema, or either side lacks an apiInterfaceConfig.apiInterface array. Any exception,
        /// such as unparseable JSON, is logged and also yields null.
        /// </summary>
        public ComponentConfig MergeComponentConfigApiInterface(string partialInterfaceConfigJson, string jsonSchema)
        {
            Logger.Info("Begin");
            JSchema JsonConfigSchema = null;
            JObject JObjDestinationConfig = null;
            JObject JObjPartialInterfaceConfig = null;
            JArray JArrayPartialInterface;
            JObject JObjPartialInterface;
            JArray JArrayDestinationInterface;
            ComponentConfig MergedCompConfig = null;
            string DestConfigJson = string.Empty;
            string erroringToJson = string.Empty;
            IList<string> ValidationErrors = null;
            int PartialCdType = 0;
            int DestCdType = 0;

            try
            {
                if (string.IsNullOrEmpty(partialInterfaceConfigJson) || string.IsNullOrEmpty(jsonSchema))
                {
                    Logger.Error("Error: Missing JSON or schema.");
                    return MergedCompConfig;
                }

                // The schema is parsed before the empty-config check, so a bad schema throws into
                // the catch and yields null whatever the stored config holds.
                JsonConfigSchema = JSchema.Parse(jsonSchema);

                if (IsConfigEmpty())
                {
                    Logger.Error("Error: Internal config is empty.");
                    return MergedCompConfig;
                }

                Logger.Debug("Partial json: " + partialInterfaceConfigJson);
                Logger.Debug("JSON Config Schema: " + jsonSchema);

                if (IsProtected)
                {
                    // A protected config is decrypted before parsing; the merged result is stored
                    // without protection, as the new instance below shows.
                    DestConfigJson = GetDecryptedConfigString();
                }
                else
                {
                    // Config may already hold JSON text or an object to serialize. Either way a
                    // fresh JObject is parsed from a string, so edits never reach this instance's
                    // Config.
                    DestConfigJson = Config is string
                      ? Config
                      : JsonConvert.SerializeObject(Config);
                }

                JObjDestinationConfig = JObject.Parse(DestConfigJson);

                ValidationErrors = new List<string>();
                // A stored config that fails the schema only produces warnings, and the merge
                // still goes ahead. Each error is appended to one running message that is logged
                // again each time, so errors A and B log "... | A" and then "... | A | B".
                if (!JObjDestinationConfig.IsValid(JsonConfigSchema, out ValidationErrors))
                {
                    erroringToJson = string.Format("Warning: Invalid configuration");
                    foreach (var error in ValidationErrors)
                    {
                        erroringToJson = string.Format("{0} | {1}", erroringToJson, error);
                        Logger.Warn(erroringToJson);
                    }
                }

                //Validate the partial config against the schema.
                JObjPartialInterfaceConfig = JObject.Parse(partialInterfaceConfigJson);

                ValidationErrors = new List<string>();
                // The partial is checked against the same schema as the stored config, and any
                // error stops the merge with null.
                if (!JObjPartialInterfaceConfig.IsValid(JsonConfigSchema, out ValidationErrors))
                {
                    erroringToJson = string.Format("Error: Invalid partial configuration");
                    foreach (var error in ValidationErrors)
                    {
                        erroringToJson = string.Format("{0} | {1}", erroringToJson, error);
                        Logger.Error(erroringToJson);
                    }
                    return MergedCompConfig;
                }

                JArrayDestinationInterface = JObjDestinationConfig.SelectToken("apiInterfaceConfig.apiInterface") as JArray;
                if (JArrayDestinationInterface == null)
                {
                    Logger.Warn("Warning: Config has no interfaces.");

                    //Nothing to update.
                    return MergedCompConfig;
                }

                JArrayPartialInterface = JObjPartialInterfaceConfig.SelectToken("apiInterfaceConfig.apiInterface") as JArray;
                if (JArrayPartialInterface == null)
                {
                    Logger.Error("Error: Invalid config partial, no interface(s) found.");
                    return MergedCompConfig;
                }

                // A partial element with cdType 0 or no cdType is skipped with an error log rather
                // than thrown, and the loop moves to the next element.
                foreach (JToken token in JArrayPartialInterface)
                {
                    JObjPartialInterface = (JObject)token;

                    // JObjGetInt resets PartialCdType to 0 on each call, so a value from a
                    // previous element can't carry over.
                    JObjGetInt("cdType", JObjPartialInterface, ref PartialCdType);
                    if (PartialCdType.Equals(0))
                    {
                        Logger.Error("Error: Interface partial has no type.");
                        continue;
                    }

                    // These keys are stripped so the merge can't overwrite the destination's id,
                    // cdType, taskDesc, hostAddress or a nested apiInterfaceConfig.
                    JObjRemove("id", ref JObjPartialInterface); //Partials don't lie, external clients interfaces could be out of sink.
                    JObjRemove("cdType", ref JObjPartialInterface);
                    JObjRemove("taskDesc", ref JObjPartialInterface);
                    JObjRemove("hostAddress", ref JObjPartialInterface);
                    JObjRemove("apiInterfaceConfig", ref JObjPartialInterface);

                    // Matching uses cdType alone, with no taskDesc check, so a partial interface
                    // merges into every destination interface of that type. Example: two
                    // destination interfaces with cdType 5 both receive the fields of one partial
                    // with cdType 5.
                    foreach (JObject JObjCurrentInterface in JArrayDestinationInterface)
                    {
                        JObjGetInt("cdType", JObjCurrentInterface, ref DestCdType);

                        if (DestCdType.Equals(0) || !DestCdType.Equals(PartialCdType))
                        {
                            Logger.Warn("Warning: Config interface types are not the same.");
                            continue;
                        }

                        // Union adds partial array items that are not already present, so this
                        // method never removes existing array entries.
                        JObjCurrentInterface.Merge(JObjPartialInterface, new JsonMergeSettings
                        {
                            MergeArrayHandling = MergeArrayHandling.Union
                        });
                    }
                }

                // The new object copies the identity and state flags from this instance and stores
                // the merged JSON compactly with IsProtected false. It also clears Hash and stamps
                // the current UTC time with LastUpdatedBy 1.
                MergedCompConfig = new ComponentConfig
                {
                    Id = Id,
                    ComponentId = ComponentId,
                    RevisionId = RevisionId,
                    InternallyManagedRevisionId = InternallyManagedRevisionId,
                    Hash = string.Empty,
                    Config = JsonConvert.SerializeObject(JObjDestinationConfig),
                    IsCommitted = IsCommitted,
                    LastUpdatedAt = DateTime.UtcNow,
                    LastUpdatedBy = 1,
                    IsApplied = IsApplied,
                    IsProtected = false
                };

                return MergedCompConfig;
            }
            catch (Exception e)
            {
                // Any exception, including a parse error or a non-object array element failing the
                // cast, is logged here and the method returns null.
                Logger.Error("There was an exception during merge", e);
                return MergedCompConfig;
            }
            finally
            {
                Logger.Info("End");
            }
        }
        /// <summary>
        /// Device counterpart of MergeComponentConfigApiInterface, with the same argument checks,
        /// schema validation, null returns and new-instance result. Partial and destination devices
        /// under deviceConfig.device are matched only by case-insensitive deviceType.
        /// </summary>
        public ComponentConfig MergeComponentConfigDevice(string partialConfigJson, string jsonSchema)
        {
            JSchema JsonConfigSchema = null;
            JObject JObjDestinationConfig = null;
            JObject JObjPartialConfig = null;
            JArray JArrayPartialDevice;
            JObject JObjPartialDevice;
            JArray JArrayDestinationDevice;
            ComponentConfig MergedCompConfig = null;
            string DestConfigJson = string.Empty;
            string partialDeviceType = string.Empty;
            string destinationDeviceType = string.Empty;
            string erroringToJson = string.Empty;
            IList<string> ValidationErrors = null;

            try
            {
                Logger.Info("Begin");

                if (string.IsNullOrEmpty(partialConfigJson) || string.IsNullOrEmpty(jsonSchema))
                {
                    Logger.Error("Error: Missing JSON or schema.");
                    return MergedCompConfig;
                }

                JsonConfigSchema = JSchema.Parse(jsonSchema);

                if (IsConfigEmpty())
                {
                    Logger.Error("Error: Internal config is empty.");
                    return MergedCompConfig;
                }

                Logger.Debug("Partial json: " + partialConfigJson);
                Logger.Debug("JSON Config Schema: " + jsonSchema);

                if (IsProtected)
                {
                    DestConfigJson = GetDecryptedConfigString();
                }
                else
                {
                    DestConfigJson = Config is string
                      ? Config
                      : JsonConvert.SerializeObject(Config);
                }

                JObjDestinationConfig = JObject.Parse(DestConfigJson);

                ValidationErrors = new List<string>();
                // If the stored config fails the schema, the errors are logged as warnings and the
                // merge continues; only a failing partial stops it.
                if (!JObjDestinationConfig.IsValid(JsonConfigSchema, out ValidationErrors))
                {
                    erroringToJson = string.Format("Error: Invalid configuration");
                    foreach (var error in ValidationErrors)
                    {
                        erroringToJson = erroringToJson + " | " + error;
                        Logger.Warn(erroringToJson);
                    }
                }

                //Validate the partial config against the schema.
                JObjPartialConfig = JObject.Parse(partialConfigJson);

                ValidationErrors = new List<string>();
                if (!JObjPartialConfig.IsValid(JsonConfigSchema, out ValidationErrors))
                {
                    erroringToJson = string.Format("Error: Invalid partial configuration");
                    foreach (var error in ValidationErrors)
                    {
                        erroringToJson = erroringToJson + " | " + error;
                        Logger.Error(erroringToJson);
                    }
                    return MergedCompConfig;
                }

                JArrayDestinationDevice = JObjDestinationConfig.SelectToken("deviceConfig.device") as JArray;
                if (JArrayDestinationDevice == null)
                {
                    Logger.Warn("Warning: Config has no devices.");
                    return MergedCompConfig;
                }

                JArrayPartialDevice = JObjPartialConfig.SelectToken("deviceConfig.device") as JArray;
                if (JArrayPartialDevice == null)
                {
                    Logger.Error("Error: Invalid config partial, no device(s) found.");
                    return MergedCompConfig;
                }

                foreach (JToken token in JArrayPartialDevice)
                {
                    JObjPartialDevice = (JObject)token;

                    // JObjGetStr resets partialDeviceType to an empty string first, so a device
                    // without a deviceType is detected and skipped instead of reusing the previous
                    // element's type.
                    JObjGetStr("deviceType", JObjPartialDevice, ref partialDeviceType);
                    if (string.IsNullOrEmpty(partialDeviceType))
                    {
                        Logger.Error("Error: Device partial has no type.");
                        continue;
                    }

                    // The type is lowercased once here, so each destination type only needs
                    // lowercasing in the comparison. deviceType is then stripped so the
                    // destination keeps its own casing: a partial "Printer" matches a destination
                    // "PRINTER", which stays "PRINTER".
                    partialDeviceType = partialDeviceType.ToLower();
                    JObjRemove("deviceType", ref JObjPartialDevice);

                    // No terminalList or id check is made, so every destination device of the same
                    // type receives the partial's fields, including any id the partial carries.
                    foreach (JObject JObjDestinationDevice in JArrayDestinationDevice)
                    {
                        JObjGetStr("deviceType", JObjDestinationDevice, ref destinationDeviceType);

                        if (string.IsNullOrEmpty(destinationDeviceType) || !destinationDeviceType.ToLower().Equals(partialDeviceType))
                        {
                            Logger.Warn("Warning: Config device types are not the same.");
                            continue;
                        }

                        // As in the interface method, Union only adds array items not already
                        // present in the destination device.
                        JObjDestinationDevice.Merge(JObjPartialDevice, new JsonMergeSettings
                        {
                            MergeArrayHandling = MergeArrayHandling.Union
                        });
                    }
                }

                // Built the same way as in MergeComponentConfigApiInterface: identity copied, Hash
                // cleared, JSON stored compactly with IsProtected false.
                MergedCompConfig = new ComponentConfig
                {
                    Id = Id,
                    ComponentId = ComponentId,
                    RevisionId = RevisionId,
                    InternallyManagedRevisionId = InternallyManagedRevisionId,
                    Hash = string.Empty,
                    Config = JsonConvert.SerializeObject(JObjDestinationConfig),
                    IsCommitted = IsCommitted,
                    LastUpdatedAt = DateTime.UtcNow,
                    LastUpdatedBy = 1,
                    IsApplied = IsApplied,
                    IsProtected = false
                };

                return MergedCompConfig;
            }
            catch (Exception e)
            {
                // Any exception ends the merge here with a logged error and a null result.
                Logger.Error("There was an exception during merge", e);
                return MergedCompConfig;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Removes a property by plain name or by dotted path. For a dotted path, SelectToken finds
        /// the value and its parent, the JProperty holding it, is removed, so key and value go
        /// together. A missing path does nothing and still returns true; false comes only from a
        /// logged exception.
        /// </summary>
        private static bool JObjRemove(string path, ref JObject jobj)
        {
            JToken Token = null;

            try
            {
                // The pattern matches a literal dot, which is what selects path lookup over a
                // direct property removal.
                if (Regex.IsMatch(path, "\\."))
                {
                    Token = jobj.SelectToken(path);
                    if (Token != null)
                    {
                        Token.Parent.Remove();
                    }
                }
                else
                {
                    jobj.Remove(path);
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred", e);
                return false;
            }
        }

        /// <summary>
        /// Reads the value at a SelectToken path as a string. strOut is set to an empty string
        /// first, so callers get an empty string rather than null when the inputs are null or
        /// empty, the path is missing, the value is null, or reading throws. True means a string
        /// was read.
        /// </summary>
        private static bool JObjGetStr(string path, JObject jobj, ref string strOut)
        {
            JToken Token = null;
            string s = string.Empty;

            try
            {
                strOut = string.Empty;

                if (jobj == null || string.IsNullOrEmpty(path))
                {
                    return false;
                }

                Token = jobj.SelectToken(path);
                if (Token == null)
                {
                    return false;
                }

                s = Token?.Value<string>();
                if (s == null)
                {
                    return false;
                }

                strOut = s;

                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred", e);
                return false;
            }
        }

        /// <summary>
        /// Reads the value at a SelectToken path as an int after first setting intOut to 0. Null
        /// inputs, a missing path or a failed conversion all leave 0, the same as an explicit 0,
        /// and the callers treat 0 as "no cdType".
        /// </summary>
        private static bool JObjGetInt(string path, JObject jobj, ref int intOut)
        {
            JToken Token = null;
            int? i = null;

            try
            {
                intOut = 0;

                if (jobj == null || string.IsNullOrEmpty(path))
                {
                    return false;
                }

                Token = jobj.SelectToken(path);
                if (Token == null)
                {
                    return false;
                }

                i = Token?.Value<int>();
                if (!i.HasValue)
                {
                    return false;
                }

                intOut = i.Value;

                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred", e);
                return false;
            }
        }
    }
}
