/*
 * Applies a component profile to a working-copy component config by merging the profile's settings
 * with the config's current ones. ApplyProfile first clones the working copy's sections and reads
 * the profile's sections, then replaces Config with the profile's config and writes the merged
 * sections back into it. CoreGlobal and ExpressManager are merged field by field, the existing
 * WebServer section is carried over, and devices and API interfaces are either merged item by item
 * or taken wholesale from the profile, depending on the profile's override flags. The clones must
 * be taken before Config is replaced, or the working copy's values would be lost.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telsarel.Products.Libraries.Contracts;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    public partial class ComponentConfig : DynamicConfigBase, IAuditedEntity
    {
        /// <summary>
        /// Applies the profile on the config.
        /// </summary>
        public void ApplyProfile(ComponentProfile profile, InstallationType installationType)
        {
            Logger.Info("Begin: Parameters: profile={0}, installationType={1}", new object[] { profile, installationType });
            try
            {
                // Only a working copy may be changed. The message reports IsCommitted and
                // IsApplied so the caller can see why this config was refused.
                if (!IsWorkingCopy())
                {
                    throw new ArgumentException($"A profile can only be applied to a working copy. The current config has IsCommitted={IsCommitted} and IsApplied={IsApplied}.");
                }
                // thisWebServer starts as null because its catch block below only logs. The later
                // null check then tells a missing WebServer section apart from a present one.
                dynamic thisCoreGlobal, thisExpressManager, thisWebServer = null;
                dynamic thisDevice, thisApiInterface;
                dynamic profileCoreGlobal, profileExpressManager;
                dynamic profileDevice, profileApiInterface;
                // Each section is read through dynamic member access, and a RuntimeBinderException
                // is treated as the section being absent. CoreGlobal and ExpressManager are
                // required, so their absence aborts the apply.
                try
                {
                    thisCoreGlobal = CloneObject(Config.coreGlobal);
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    var message = "CoreGlobal is undefined in the component. This is invalid.";
                    Logger.Warn(message);
                    throw new InvalidOperationException(message);
                }
                try
                {
                    thisExpressManager = CloneObject(Config.expressManager);
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    var message = "ExpressManager is undefined in the component. This is invalid.";
                    Logger.Warn(message);
                    throw new InvalidOperationException(message);
                }
                try
                {
                    thisWebServer = CloneObject(Config.webServer);
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    Logger.Info("WebServer is undefined in the component. Skipping this section.");
                }
                try
                {
                    // A missing device list becomes an empty JArray, so the merge below sees no
                    // existing devices and takes every device from the profile.
                    thisDevice = CloneObject(Config.deviceConfig.device);
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    Logger.Info("Device config is undefined in the component. Creating an empty list of devices on the component config, and applying all devices from profile.");
                    thisDevice = JArray.FromObject(new object[] { });
                }
                try
                {
                    thisApiInterface = CloneObject(Config.apiInterfaceConfig.apiInterface);
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    Logger.Info("API interface config is undefined in the component. Creating an empty list of API interfaces on the component config, and applying all API interfaces from profile.");
                    thisApiInterface = JArray.FromObject(new object[] { });
                }
                try
                {
                    // Profile sections are read but not cloned, because the profile's config
                    // becomes Config at the replacement below.
                    profileCoreGlobal = profile.Config.coreGlobal;
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    var message = "CoreGlobal is undefined in the profile. This is invalid.";
                    Logger.Warn(message);
                    throw new InvalidOperationException(message);
                }
                try
                {
                    profileExpressManager = profile.Config.expressManager;
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    var message = "ExpressManager is undefined in the profile. This is invalid.";
                    Logger.Warn(message);
                    throw new InvalidOperationException(message);
                }
                try
                {
                    profileDevice = profile.Config.deviceConfig.device;
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    Logger.Info("Device config is undefined in the profile. Leaving devices as is on the component config, since there is nothing on the profile to apply from.");
                    // An empty array gives Count 0, so the device step further down is skipped
                    // entirely.
                    profileDevice = JArray.FromObject(new object[] { });
                }
                try
                {
                    profileApiInterface = profile.Config.apiInterfaceConfig.apiInterface;
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    Logger.Info("API interface config is undefined in the profile. Leaving API interfaces as is on the component config, since there is nothing on the profile to apply from.");
                    profileApiInterface = JArray.FromObject(new object[] { });
                }

                // From here on, Config holds the profile's config. The working copy's own values
                // survive only in the this* clones taken above.
                Config = profile.Config;

                Logger.Info("Applying CoreGlobal settings from the profile with the working copy.");
                // Any profile value that is null or excluded falls back to the working copy's
                // value. The merge passes installationType so that rules can
                // depend on the install.
                dynamic finalCoreGlobal = MergeSingleObjectConfigFromProfile(profileCoreGlobal, thisCoreGlobal, installationType, ComponentProfile.CoreGlobalProfileExcludedFields);
                // The merged result is converted with JObject.FromObject before it is stored back
                // into the config.
                Config.coreGlobal = JObject.FromObject(finalCoreGlobal);
                Logger.Info("Applied CoreGlobal settings from profile successfully.");

                Logger.Info("Applying ExpressManager settings from the profile with the working copy.");
                dynamic finalExpressManager = MergeSingleObjectConfigFromProfile(profileExpressManager, thisExpressManager, installationType, ComponentProfile.ExpressManagerProfileExcludedFields);
                Config.expressManager = JObject.FromObject(finalExpressManager);
                Logger.Info("Applied ExpressManager settings from profile successfully.");

                // WebServer is never taken from the profile. The working copy's section is
                // restored only if it existed. Otherwise Config keeps whatever the profile's
                // config holds.
                if (thisWebServer != null)
                {
                    Logger.Info("Keeping existing WebServer settings in the working copy.");
                    Config.webServer = thisWebServer;
                }

                // Devices are touched only when the profile has at least one. For example, a
                // profile with 0 devices skips both the merge and the override.
                if (profileDevice.Count > 0)
                {
                    if (!profile.IsDeviceOverrideEnabled)
                    {
                        Logger.Info("Device override is disabled. Merging devices from the profile with the working copy.");
                        // Both lists are materialised with ToList before the assignment below
                        // replaces the device list they were read from.
                        var profileObjectConfigs = ((IEnumerable)profile.Config.deviceConfig.device).Cast<object>().ToList();
                        var thisObjectConfigs = ((IEnumerable)thisDevice).Cast<object>().ToList();
                        // Profile devices are combined with the working copy's devices. Fields in
                        // DeviceProfileExcludedFields are kept from the working copy, and
                        // installationType is passed through to the merge.
                        dynamic finalObjectConfigs = CombineAndMergeObjectConfigsFromProfile(profileObjectConfigs, thisObjectConfigs, installationType, ComponentProfile.DeviceProfileExcludedFields);
                        Config.deviceConfig.device = finalObjectConfigs;
                    }
                    else
                    {
                        Logger.Info("Device override is enabled. Copying all devices from the profile to working copy and overwriting all existing devices.");
                        // With override enabled, the profile's whole device section is used, and
                        // the working copy's devices are dropped.
                        Config.deviceConfig = profile.Config.deviceConfig;
                    }
                    Logger.Info("Applied devices from profile successfully.");
                }

                // API interfaces follow the same rules as devices, using
                // ApiInterfaceProfileExcludedFields and the IsApiInterfaceOverrideEnabled flag.
                if (profileApiInterface.Count > 0)
                {
                    if (!profile.IsApiInterfaceOverrideEnabled)
                    {
                        Logger.Info("API interface override is disabled. Merging API interfaces from the profile with the working copy.");
                        var profileObjectConfigs = ((IEnumerable)profile.Config.apiInterfaceConfig.apiInterface).Cast<object>().ToList();
                        var thisObjectConfigs = ((IEnumerable)thisApiInterface).Cast<object>().ToList();
                        dynamic finalObjectConfigs = CombineAndMergeObjectConfigsFromProfile(profileObjectConfigs, thisObjectConfigs, installationType, ComponentProfile.ApiInterfaceProfileExcludedFields);
                        Config.apiInterfaceConfig.apiInterface = finalObjectConfigs;
                    }
                    else
                    {
                        Logger.Info("API interface override is enabled. Copying all API interfaces from the profile to working copy and overwriting all existing API interfaces.");
                        Config.apiInterfaceConfig = profile.Config.apiInterfaceConfig;
                    }
                    Logger.Info("Applied API interfaces from profile successfully.");
                }
            }
            catch (Exception e)
            {
                // The failure is logged at Info level and rethrown with throw;, so callers receive
                // the original exception and stack trace. Config may already be replaced at this
                // point if the failure came after that step.
                Logger.Info("An error has occurred while applying the profile.", e);
                throw;
            }
            finally
            {
                // "End" is logged on every exit, whether the method returns normally or throws.
                Logger.Info("End");
            }
        }
    }
}
