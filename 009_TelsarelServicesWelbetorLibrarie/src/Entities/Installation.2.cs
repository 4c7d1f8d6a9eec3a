/*
 * Validates an installation's manifest and rewrites it into the form the service stores, but only
 * for New and Existing installations. The agent entry gets a default installer location, and each
 * component entry is rebuilt from a Utg default template plus the values the installation type
 * allows. Each rebuilt entry carries a JSON connection string with a loopback listener address, a
 * port and the executable path. For New installations, a second pass over the original entries
 * loads each referenced profile from the data layer and copies its normalized Micros Bridge
 * settings into the manifest. Every validation failure throws, is logged and is rethrown to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Logging;
using Telsarel.Products.Libraries.Contracts;
using Telsarel.Services.Welbetor.Libraries.Contracts;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    public partial class Installation : IAuditedEntity
    {
        /// <summary>
        /// One logger for the class, named after the declaring type found through reflection, so
        /// PreProcess messages can be told apart from other classes' messages.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns true after rewriting the manifest and setting IsPreProcessed, or false with
        /// nothing changed when Type is neither New nor Existing. For the two handled types, any
        /// invalid input ends in an exception rather than a false result.
        /// </summary>
        public bool PreProcess(WelbetorCoreDataLayer dataLayer)
        {
            Logger.Info("Begin");
            // Declared outside the loop and reset on each pass, so no values from one component's
            // entry can carry over into the next.
            dynamic component1 = default(object);

            // validations
            if (Type == InstallationType.New || Type == InstallationType.Existing)
            {
                try
                {
                    // obtain required components
                    if (this.Manifest.agent == null)
                    {
                        // The agent is checked before the components, so a manifest that lacks
                        // both reports the missing agent.
                        throw new ArgumentException("Agent in the Manifest is missing or invalid.");
                    }

                    // download agent installer for later use
                    if (string.IsNullOrWhiteSpace((string)this.Manifest.agent.downloadLocation))
                    {
                        // A download location already given in the manifest is kept; the helper is
                        // only asked for the latest location when the value is null, empty or
                        // whitespace.
                        this.Manifest.agent.downloadLocation = AgentInstallerHelper.GetLatestGeneralAvailabilityDownloadLocation("Agent", true);
                    }

                    if (this.Manifest.components == null)
                    {
                        throw new ArgumentException("Components in the Manifest are missing or invalid.");
                    }

                    // pre-process all components
                    var components = new JArray();
                    var componentsToInstall = new JArray();
                    // This holds a reference to the original manifest array. After
                    // Manifest.components is replaced by the rebuilt array, the Micros Bridge pass
                    // below still walks these original entries, which keep their raw profileId and
                    // profileBusinessEntityId values.
                    componentsToInstall = this.Manifest.components;
                    foreach (dynamic component in componentsToInstall)
                    {
                        // A placeholder that every non-throwing branch below replaces with the
                        // JObject template, so the later member assignments always land on a
                        // JObject.
                        component1 = new
                        {
                        };
                        if (component.type != null)
                        {
                            // Utg is the only accepted component type. Any other non-null type
                            // throws before the entry is built.
                            if (component.type == ComponentType.Utg)
                            {
                                component1 = GetDefaultComponentObjectForUtg();
                                if (Type == InstallationType.New)
                                {
                                    // Profile references are copied only for New installations.
                                    // For Existing ones they stay null in the rebuilt entry, and
                                    // the Micros Bridge pass runs only for New anyway.
                                    component1.profileId = component.profileId;
                                    component1.profileBusinessEntityId = component.profileBusinessEntityId;
                                }

                                // resolve value based on installation type
                                if (Type == InstallationType.New && component.runInstall == true)
                                {
                                    // Install settings are copied only when the manifest asks for
                                    // an install on a New installation. An entry with runInstall
                                    // set to "true" as a string, or left null, keeps the template
                                    // defaults.
                                    component1.runInstall = true;

                                    // install latest paradigm 2 version if download location is missing
                                    if (string.IsNullOrWhiteSpace((string)component.downloadLocation))
                                    {
                                        // A blank download location falls back to the latest
                                        // general-availability UTG2 installer, so a New entry such
                                        // as {runInstall: true, installLocation: "D:\\Svc"} still
                                        // gets a download location.
                                        component1.downloadLocation = AgentInstallerHelper.GetLatestGeneralAvailabilityDownloadLocation("UTG2", false);
                                    }
                                    else
                                    {
                                        component1.downloadLocation = component.downloadLocation;
                                    }

                                    component1.installLocation = component.installLocation;
                                }
                                else
                                {
                                    // This branch covers every Existing entry and every New entry
                                    // without runInstall true. The entry keeps runInstall false
                                    // and a null download location from the template.
                                    Logger.Info(" The Installation Type is assumed to be existing. The actual Install Type is:{0}. The run-install value is:{1}", Type, component.runInstall);
                                    // The extra message appears only for the New case, where a
                                    // run-install value other than true is unexpected. Existing
                                    // installations get only the message above.
                                    if ((Type == InstallationType.New && component.runInstall == false) || (Type == InstallationType.New && component.runInstall == null))
                                    {
                                        Logger.Info("The Installation Type is New but found runInstall as false/null. RunInstall should be true for new Installations.");
                                    }
                                }
                            }
                            else
                            {
                                throw new ArgumentException("An unknown Component Type was specified.");
                            }
                        }
                        else
                        {
                            throw new ArgumentException("Component Type is missing or invalid.");
                        }

                        // set type
                        component1.Type = component.type;

                        // required service node - this is the copy that we put into the database which is used
                        // to configure the utg2 instance being installed
                        var innerComponent = new JObject();
                        // The listener settings are fixed values, not read from the manifest, so
                        // every component entry gets the same address and port.
                        innerComponent["WelbetorListenerAddress"] = IPAddress.Loopback.ToString();
                        innerComponent["WelbetorListenerPort"] = 18028;
                        innerComponent["AccessToken"] = Guid.Empty;

                        if (component.installLocation != null && this.Type == InstallationType.New)
                        {
                            // inner component with paths
                            innerComponent["UtgExeFilePath"] = Path.Combine(component.installLocation.ToString(), "utg2", "utg2.exe");
                            component1.InstallLocationRoot = component.installLocation.ToString();
                        }
                        else if (component.installLocation != null && this.Type == InstallationType.Existing)
                        {
                            // inner component with paths
                            innerComponent["UtgExeFilePath"] = Path.Combine(component.installLocation.ToString(), "utg2.exe");
                            // Existing entries get their installLocation only here, because the
                            // copy earlier in the loop happens only for New run-install entries.
                            component1.installLocation = component.installLocation.ToString();
                        }
                        else
                        {
                            // A null install location, or a New entry whose path branch did not
                            // match, ends preprocessing here.
                            throw new ArgumentException("Component Installation Location is missing or invalid.");
                        }

                        // The inner object is stored as a serialized JSON string, not as a nested
                        // object, so readers of connectionString must parse it again.
                        component1.connectionString = JsonConvert.SerializeObject(innerComponent);
                        // Each entry is stamped with the installation's own BusinessEntityId, not
                        // a value taken from the manifest entry.
                        component1.BusinessEntityId = BusinessEntityId;
                        components.Add(component1);
                    }

                    // replace JSON
                    this.Manifest.components = components;

                    // if a new installation, inject Micros Bridge settings
                    if (Type == InstallationType.New)
                    {
                        Logger.Info($"Installation type is {Type}. Attempting to inject Micros Bridge settings.");
                        // Only Utg entries with a non-null profileId that is not 0 are considered.
                        // Entries with bad profile IDs are logged and skipped rather than treated
                        // as errors.
                        foreach (dynamic component in componentsToInstall)
                        {
                            // orignally the manifest may not have contained all settings this service needs, so we'll set them now
                            if (component.type != null && (ComponentType)component.type == ComponentType.Utg && component.profileId != null && (int)component.profileId != 0)
                            {
                                // the info we need now is the microsBridge section of the profile document...
                                if (int.TryParse((string)component.profileId, out var profileId))
                                {
                                    // Both IDs go through their string form, so "42" and "7" lead
                                    // to GetComponentProfile(7, 42), with the business entity ID
                                    // passed first.
                                    if (int.TryParse((string)component.profileBusinessEntityId, out var profileBusinessEntityId))
                                    {
                                        Logger.Info($"Retrieving profile info: profileBusinessEntityId={profileBusinessEntityId}, profileId={profileId}");
                                        var componentProfile = dataLayer.GetComponentProfile(profileBusinessEntityId, profileId);
                                        Logger.Info($"Profile retrieved successfully.");
                                        // The settings are read from the profile's Config under
                                        // the "microsBridge" key. A null result means the profile
                                        // has no bridge section.
                                        var profileMicrosBridgeSettings = DynamicHelper.GetValueOrDefault<object>(componentProfile.Config, "microsBridge");
                                        if (profileMicrosBridgeSettings == null)
                                        {
                                            Logger.Info($"This profile does not contain a MicrosBridge settings element. profileBusinessEntityId={profileBusinessEntityId}, profileId={profileId}");
                                            // Moves on to the next component and leaves any
                                            // microsBridge value already written to the manifest
                                            // in place.
                                            continue;
                                        }
                                        else
                                        {
                                            // Nothing is written for this component when
                                            // installMicrosBridge is false. The manifest then
                                            // keeps whatever an earlier component set, or has no
                                            // microsBridge at all.
                                            try
                                            {
                                                // injection of Micros Bridge settings only occurs with new installations
                                                if (DynamicHelper.GetValueOrDefault<bool>(profileMicrosBridgeSettings, "installMicrosBridge"))
                                                {
                                                    // make sure the service has all the settings it needs:
                                                    Telsarel.Services.Welbetor.Libraries.Entities.Enumerations.MicrosProduct product = DynamicHelper.GetValueOrDefault<Telsarel.Services.Welbetor.Libraries.Entities.Enumerations.MicrosProduct>(profileMicrosBridgeSettings, "product");
                                                    // An Unknown (missing or unreadable) product is treated as fatal. The
                                                    // exception passes through both catch blocks and
                                                    // aborts preprocessing.
                                                    if (product == MicrosProduct.Unknown)
                                                    {
                                                        throw new InvalidOperationException($"The Micros product specified in the profile is invalid. Original value: {profileMicrosBridgeSettings.product}");
                                                    }

                                                    // default vendor installer download path
                                                    string microsInstallLocation = DynamicHelper.GetValueOrDefault<string>(profileMicrosBridgeSettings, "microsInstallLocation");
                                                    // Blank locations fail here instead of reaching the
                                                    // manifest, so every injected settings element
                                                    // carries both locations.
                                                    if (string.IsNullOrWhiteSpace(microsInstallLocation))
                                                    {
                                                        throw new InvalidOperationException($"The Micros install location specified in the profile is null or whitespace.");
                                                    }

                                                    // default bridge installer download path
                                                    string microsBridgeInstallLocation = DynamicHelper.GetValueOrDefault<string>(profileMicrosBridgeSettings, "microsBridgeInstallLocation");
                                                    if (string.IsNullOrWhiteSpace(microsBridgeInstallLocation))
                                                    {
                                                        throw new InvalidOperationException($"The Micros Bridge install location specified in the profile is null or whitespace.");
                                                    }

                                                    // The installer download URI depends on the product,
                                                    // while the include-file URI is the same for every
                                                    // product. When several Utg components have profiles
                                                    // with installMicrosBridge set, each one overwrites
                                                    // Manifest.microsBridge, so the last one processed
                                                    // wins.
                                                    var microsBridgeInstallerLocation = MicrosBridgeHelper.GetMicrosBridgeInstallerDownloadUri(product);
                                                    var microsBridgeIncludeFileLocation = MicrosBridgeHelper.GetMicrosBridgeIncludeFileDownloadUri();

                                                    // create new settings element
                                                    dynamic normalizedMicrosBridgeSettings = new JObject();

                                                    // set install flag
                                                    normalizedMicrosBridgeSettings.installMicrosBridge = DynamicHelper.GetValueOrDefault<bool>(profileMicrosBridgeSettings, "installMicrosBridge");

                                                    // set product
                                                    normalizedMicrosBridgeSettings.product = product;

                                                    // set vendor installer download path
                                                    normalizedMicrosBridgeSettings.microsInstallLocation = microsInstallLocation;

                                                    // set bridge installer download path
                                                    normalizedMicrosBridgeSettings.microsBridgeInstallLocation = microsBridgeInstallLocation;

                                                    // default system installer location
                                                    normalizedMicrosBridgeSettings.installerDownloadUri = microsBridgeInstallerLocation;

                                                    // default system include file location
                                                    normalizedMicrosBridgeSettings.includeFileDownloadUri = microsBridgeIncludeFileLocation;

                                                    // log
                                                    Logger.Info("Inserting Micros Bridge settings into the installation manifest: {0}", normalizedMicrosBridgeSettings);

                                                    // inject settings
                                                    this.Manifest.microsBridge = normalizedMicrosBridgeSettings;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Logs this failure before rethrowing. The outer
                                                // catch then logs the same exception a second time.
                                                Logger.Info($"An error occurred while inserting the Micros Bridge settings from the profile into the installation manifest. The installation may not have all the Micros Bridge settings.", ex);
                                                throw;
                                            }
                                        }
                                    }
                                    else
                                        Logger.Info($"The profile business entity ID is not a valid integer. Value: {component.profileBusinessEntityId}");
                                }
                                else
                                    Logger.Info($"The profile ID is not a valid integer. Value: {component.profileId}");
                            }
                        }
                    }
                    else
                        Logger.Info($"Installation type is {Type}. Skipping Micros Bridge settings.");

                    // set flag so we don't double down on preprocessing
                    this.IsPreProcessed = true;
                    // PreProcess never reads this flag itself. It is set only after both passes
                    // finish without throwing.
                    return this.IsPreProcessed;
                }
                catch (Exception ex)
                {
                    Logger.Info($"An error occurred while preprocessing the manifest file.", ex);
                    // This handler receives the argument and invalid-operation failures thrown
                    // above, and data-layer errors as well. It logs them and rethrows the same
                    // exception, so the caller sees the original type.
                    throw;
                }
                finally
                {
                    // Runs on both success and failure, so every handled-type call logs "End"
                    // after its "Begin".
                    Logger.Info("End");
                }
            }

            // Reached only for installation types other than New and Existing. The manifest and
            // IsPreProcessed are left unchanged, and no "End" message is logged.
            return false;
        }

        /// <summary>
        /// A Utg component entry with the defaults PreProcess starts from: nothing to install, no profile and no
        /// locations. The caller fills in what the manifest entry and the installation type allow.
        /// </summary>
        private dynamic GetDefaultComponentObjectForUtg()
        {
            // Type is stored as the enum's integer value. PreProcess later replaces it with the
            // manifest's own type value.
            return new JObject
            {
                ["Type"] = (int)ComponentType.Utg,
                ["runInstall"] = false,
                ["downloadLocation"] = null,
                ["installLocation"] = null,
                ["profileId"] = null,
                ["profileBusinessEntityId"] = null
            };
        }
    }
}
