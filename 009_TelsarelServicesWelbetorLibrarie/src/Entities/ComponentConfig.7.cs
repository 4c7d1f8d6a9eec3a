/*
 * Sets host address fields in this component's dynamic config from a component profile and a
 * machine IP address. The method rejects an empty config and makes sure expressManager exists. It
 * then sets expressManager.hostAddress to the given address or the loopback address, chosen by the
 * profile's ipAddressType. Next it rebuilds apiInterfaceConfig.apiInterface from the profile's
 * entries, matching existing config entries by taskDesc and setting each host address the same
 * way. Missing dynamic members raise RuntimeBinderException, which is logged instead of thrown;
 * any other exception is logged and rethrown.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using Newtonsoft.Json.Linq;
    using Enumerations;

    using Telsarel.Libraries.Logging;
    using Telsarel.Libraries.Utilities;

    using Telsarel.Products.Libraries.Contracts;

    public partial class ComponentConfig : DynamicConfigBase, IAuditedEntity
    {
        /// <summary>
        /// Returns this same instance, so the call can be chained. ipAddress is read only when an
        /// ipAddressType parses to Machine. A null componentProfile fails on its first member
        /// access, and that failure reaches the outer catch and is rethrown.
        /// </summary>
        public ComponentConfig InitializeProfileControlledFields(
            ComponentProfile componentProfile,
            IPAddress       ipAddress)
        {
            Logger.Info("Begin: Parameters: componentProfile={0}, ipAddress={1}", 
                componentProfile, 
                ipAddress);

            try
            {
                // An empty config is rejected with an ArgumentException, which the outer catch
                // logs and rethrows; the finally block still logs the end.
                if (IsConfigEmpty())
                {
                    const string error = "Config cannot be null and must be a valid config.";

                    Logger.Info(error);
                    throw new ArgumentException(error);
                }

                //
                // Host Address
                //

                try
                {
                    // Both a null result and a binder exception mean the member is missing. Each
                    // path installs an empty object so the hostAddress assignments below have a
                    // target.
                    if (Config.expressManager == null)
                    {
                        Logger.Info("Config.expressManager is null or undefined. Since it is null or undefined, the value of ipAddressType is unknown, the IP address will not be populated.");

                        Config.expressManager = JObject.FromObject(new { });
                    }
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException e)
                {
                    Logger.Info("Config.expressManager is null or undefined. Since it is null or undefined, the value of ipAddressType is unknown, the IP address will not be populated.", e);

                    Config.expressManager = JObject.FromObject(new { });
                }

                try
                {
                    // The profile side is only read, never created. If the profile lacks
                    // expressManager, the binder exception is caught below and
                    // Config.expressManager keeps its current contents.
                    if (componentProfile.Config.expressManager.ipAddressType == null)
                    {
                        Logger.Info("componentProfile.Config.expressManager.ipAddressType is null or undefined. Since it is null or undefined, the IP address will not be populated.");
                    }
                    else
                    {
                        try
                        {
                            // A value that fails to parse is handled by the ArgumentException
                            // catch below, which logs it and leaves hostAddress unset.
                            var ipAddressType = ((string)componentProfile.Config.expressManager.ipAddressType).Parse<IpAddressType>();

                            switch (ipAddressType)
                            {
                                case IpAddressType.Machine:
                                    Config.expressManager.hostAddress = ipAddress.ToString();

                                    break;

                                case IpAddressType.Loopback:
                                    Config.expressManager.hostAddress = IPAddress.Loopback.ToString();
                                    break;

                                // Enum members other than Machine and Loopback reach this branch;
                                // hostAddress is left unchanged.
                                default:
                                    Logger.Info($"componentProfile.Config.expressManager.ipAddressType is not a supported {typeof(IpAddressType)}. Value found: {ipAddressType}.");
                                    break;
                            }
                        }
                        catch (ArgumentException e)
                        {
                            Logger.Info($"componentProfile.Config.expressManager.ipAddressType is not a valid {typeof(IpAddressType)}. Value found: {componentProfile.Config.expressManager.ipAddressType}.", e);
                        }
                    }
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException e)
                {
                    Logger.Info("componentProfile.Config.expressManager.ipAddressType is null or undefined. Since it is null or undefined, the IP address will not be populated.", e);
                }

                try
                {
                    if (Config.apiInterfaceConfig == null)
                    {
                        Logger.Info("Config.apiInterfaceConfig is null or undefined. Since it is null or undefined, the value of ipAddressType is unknown, the IP address will not be populated.");

                        // The placeholder carries an empty apiInterface array so the lookup below
                        // can cast it to IEnumerable and find no matches.
                        Config.apiInterfaceConfig = JObject.FromObject(new { apiInterface = new JArray() });
                    }
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException e)
                {
                    Logger.Info("Config.apiInterfaceConfig is null or undefined. Since it is null or undefined, the value of ipAddressType is unknown, the IP address will not be populated.", e);

                    Config.apiInterfaceConfig = JObject.FromObject(new { apiInterface = new JArray() });
                }
                   
                try
                {
                    // Collects the entries that will replace the config's array. Profile entries
                    // with a missing or unparsable ipAddressType are never added, and config
                    // entries whose taskDesc matches no profile entry are dropped.
                    List<dynamic> apiInterface = new List<dynamic>();

                    for (var i = 0; i < componentProfile.Config.apiInterfaceConfig.apiInterface.Count; i++)
                    {
                        try
                        {
                            // Each profile entry is matched to a config entry by taskDesc. If none
                            // matches, a JObject built from the profile entry is used. Two config
                            // entries with the same taskDesc make SingleOrDefault throw
                            // InvalidOperationException, which reaches the outer catch and is
                            // rethrown. Example: config holds A and B, profile holds A and C, both
                            // with parsable types; the result is the updated A plus a new C, and B
                            // is gone.
                            dynamic profileApiInterface = componentProfile.Config.apiInterfaceConfig.apiInterface[i],
                                    configApiInterface = ((IEnumerable)Config
                                                           .apiInterfaceConfig
                                                           .apiInterface)
                                                           .Cast<dynamic>()
                                                           .ToList()
                                                           .SingleOrDefault(
                                                               c => c.taskDesc == profileApiInterface.taskDesc) ?? JObject.FromObject(profileApiInterface);

                            dynamic apiInterfaceConfig = configApiInterface;

                            if (profileApiInterface.ipAddressType == null)
                            {
                                Logger.Info($"componentProfile.Config.apiInterfaceConfig.apiInterface[{i}].ipAddressType is null or undefined. Since it is null or undefined, the IP address will not be populated.");
                            }
                            else
                            {
                                try
                                {
                                    var ipAddressType = ((string)profileApiInterface.ipAddressType).Parse<IpAddressType>();

                                    switch (ipAddressType)
                                    {
                                        case IpAddressType.Machine:
                                            apiInterfaceConfig.hostAddress = ipAddress.ToString();

                                            break;

                                        case IpAddressType.Loopback:
                                            apiInterfaceConfig.hostAddress = IPAddress.Loopback.ToString();
                                            break;

                                        default:
                                            Logger.Info($"componentProfile.Config.apiInterfaceConfig.apiInterface[{i}].ipAddressType is not a supported {typeof(IpAddressType)}. Value found: {ipAddressType}.");
                                            break;
                                    }

                                    // Entries with an unsupported but parsable type are still
                                    // kept, with their hostAddress as it was.
                                    apiInterface.Add(apiInterfaceConfig);
                                }
                                catch (ArgumentException e)
                                {
                                    Logger.Info($"componentProfile.Config.apiInterfaceConfig.apiInterface[{i}].ipAddressType is not a valid {typeof(IpAddressType)}. Value found: {componentProfile.Config.apiInterfaceConfig.apiInterface[i].ipAddressType}.", e);
                                }
                            }
                        }
                        catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException e)
                        {
                            // This catch covers a single entry, so a binder failure on one index
                            // skips that entry and the loop goes on with the next.
                            Logger.Info($"componentProfile.Config.apiInterfaceConfig.apiInterface[{i}].ipAddressType is null or undefined. Since it is null or undefined, the IP address will not be populated.", e);
                        }
                    }

                    // This runs only when the loop finishes. If the profile has no
                    // apiInterfaceConfig, the binder exception skips this assignment and the
                    // config's array stays as it was.
                    Config.apiInterfaceConfig.apiInterface = JArray.FromObject(apiInterface);
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException e)
                {
                    Logger.Info("componentProfile.Config.apiInterfaceConfig.apiInterface is null or undefined. Since it is null or undefined, the IP address will not be populated.", e);
                }
            }
            catch (Exception e)
            {
                Logger.Info("An error has occurred while populating the IP address fields.", e);
                
                // A bare throw rethrows the original exception with its stack trace, after it has
                // been logged here.
                throw;
            }
            finally
            {
                // Logs the end in both the normal and the exception path, showing this object's
                // state at that point.
                Logger.Info("End: Result={0}", 
                    this);
            }

            return this;
        }
    }
}
