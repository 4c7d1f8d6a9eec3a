/*
 * Serves business entity settings and access-token checks by calling the data-access layer given
 * to the constructor. Both settings methods validate their arguments, then read the setting stored
 * for the top-level root organization rather than for the entity passed in. The two settings
 * methods and the token check each wrap their body in the same two catch blocks: a ServiceFault
 * fault is logged and rethrown with its type kept, and any other exception becomes a ServiceFault
 * whose type follows the exception class. The session timeout and the trigger switch are fixed at
 * construction and read only by the token check.
 */
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.ServiceModel;
using Telsarel.Communication.Hosting;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Fortress.Libraries.Contracts;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Utilities;
using Telsarel.Products.Libraries.Entities;

namespace Telsarel.Fortress.Libraries
{
    public class BusinessEntityProvisions
    {
        /// <summary>
        /// One logger for the class, named after the declaring type found by reflection.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// When true, the token check answers four fixed tokens with canned faults before any data
        /// lookup.
        /// </summary>
        private readonly bool              _enableTriggers;
        /// <summary>
        /// Passed unchanged to the data layer with each token validation.
        /// </summary>
        private readonly int               _sessionTimeout;
        private readonly FortressDataAccess _daLayer;

        /// <summary>
        /// Only stores its arguments; enableTriggers defaults to false, so the trigger tokens stay
        /// off unless asked for.
        /// </summary>
        public BusinessEntityProvisions(FortressDataAccess dataAccess, int sessionTimeout, bool enableTriggers = false)
        {
            _daLayer        = dataAccess;
            _sessionTimeout = sessionTimeout;
            _enableTriggers = enableTriggers;
        }

        /// <summary>
        /// Builds the single sign-on theme settings. The theme is always read from the top-level
        /// root organization under fixed keys; the caller's applicationGroupId is only checked, and
        /// businessEntityId is checked and echoed back in the result. Errors leave as
        /// FaultException&lt;ServiceFault&gt;.
        /// </summary>
        public SingleSignOnGeneralSettings retrieveBusinessEntitySingleSignOnGeneralSettingsProvisioned
        (
                Func<string, string, string, bool, List<ProvisionedActivity>> getProvisionedActivitiesFunc,
                string accessToken,
                int businessEntityId,
                int applicationGroupId,
                string billableProductKey4tress,
                string billableActivityKeySingleSignOnTheme
        )
        {
            // Starts empty, so when no theme is stored the caller gets default values plus
            // BusinessEntityId.
            SingleSignOnGeneralSettings result = new SingleSignOnGeneralSettings();

            try
            {
                Logger.Info("Begin: Parameters: AccessToken={0}, BusinessEntityId={1}, ApplicationGroupId={2}, billableProductKey4tress={3}, billableActivityKeySingleSignOnTheme={4}", accessToken.MaskGuid(), businessEntityId, applicationGroupId, billableProductKey4tress, billableActivityKeySingleSignOnTheme);
                

                // Checks run in order, so the first failing argument decides the message; each
                // throws ArgumentException, which the general catch turns into an Argument fault.
                if (string.IsNullOrWhiteSpace(accessToken))
                {
                    throw new ArgumentException("Access Token is missing.");
                }
                if (businessEntityId <= 0)
                {
                    throw new ArgumentException("Business Entity Id is missing or invalid.");
                }
                if (applicationGroupId <= 0)
                {
                    throw new ArgumentException("Application Id is missing or invalid.");
                }
                // Keeps the caller's id before the lookup overwrites it. Example: a call for
                // entity 57 when the top-level root is 1 reads the settings of 1, yet returns
                // BusinessEntityId 57 and ProvisionedBusinessEntityId 1.
                var businessEntityIdOrg = businessEntityId;
                businessEntityId = _daLayer.retrieveTopLevelRootOrganization().Id;

                // Reads with fixed keys: application group 1, setting group SingleSignOnTheme and
                // name Settings.
                BusinessEntitySettings tempBusinessEntitySettings = _daLayer.retrieveBusinessEntitySettings(businessEntityId, 1, "SingleSignOnTheme", "Settings");
                Logger.Debug("tempBusinessEntitySettings={0}", tempBusinessEntitySettings);
                // A BusinessEntityId of 0 is taken to mean no stored theme; the returned object
                // itself is dereferenced without a null check.
                if (tempBusinessEntitySettings.BusinessEntityId != 0)
                {
                    // Loaded for the root id, not the caller's entity, so the image URL below is
                    // built from the root's path and GUID.
                    BusinessEntity tempBE = _daLayer.retrieveBusinessEntity(businessEntityId);
                    // The setting value holds the theme as JSON; malformed JSON throws and ends up
                    // as an Unhandled fault.
                    BusinessEntityTheme tempBusinessEntityTheme = Newtonsoft.Json.JsonConvert.DeserializeObject<BusinessEntityTheme>(tempBusinessEntitySettings.Value);

                    // Appends the entity GUID to its base image path through the
                    // AppendUriWithString extension.
                    result.BaseImageUrl = tempBE.BaseImagePath.AppendUriWithString(tempBE.GUID.ToString(), true);
                    
                    result.Id = tempBusinessEntityTheme.Id;

                    // Id of the entity the setting row belongs to, which can differ from the
                    // BusinessEntityId set below.
                    result.ProvisionedBusinessEntityId = tempBusinessEntitySettings.BusinessEntityId;
                    result.ApplicationGroupId          = tempBusinessEntityTheme.ApplicationGroupId;
                    result.PrimaryColor                = tempBusinessEntityTheme.PrimaryColor;
                    result.SecondaryColor              = tempBusinessEntityTheme.SecondaryColor;
                    result.AccentColor                 = tempBusinessEntityTheme.AccentColor;
                    result.PageTitle                   = tempBusinessEntityTheme.PageTitle;
                    // VersionKey is sent as text.
                    result.VersionKey                  = tempBusinessEntitySettings.VersionKey.ToString();
                }
                
                // Set on both paths, whether or not a theme was found.
                result.BusinessEntityId = businessEntityIdOrg;

                Logger.Info("End: Result={0}", result);
            }
            catch (FaultException<Communication.Hosting.ServiceFault> sfEx)
            {
                // A ServiceFault raised inside the try keeps its type and message; only a new
                // fault object is built around the same detail. This catch sits ahead of the
                // general one, which would otherwise remap it.
                Logger.Info("ServiceFault Exception - " + sfEx.Detail.Type.ToString() + " : " + sfEx.Detail.Message);
                throw new FaultException<Communication.Hosting.ServiceFault>(new Communication.Hosting.ServiceFault { Type = sfEx.Detail.Type, Message = sfEx.Detail.Message, StackTrace = sfEx.Detail.StackTrace, TargetSite = sfEx.Detail.TargetSite }, new FaultReason(sfEx.Detail.Message));
            }
            catch (Exception ex)
            {
                // Maps exception types to fault types. The order matters: any subclass of
                // ArgumentException, including ArgumentNullException, falls into Argument.
                Communication.Hosting.ServiceFault fault = new Communication.Hosting.ServiceFault();

                if (ex is AuthenticationException) { fault.Type = Communication.Hosting.FaultType.Authentication;  Logger.Info("Authentication Exception - " + ex.Message); }
                else if (ex is AccessViolationException) { fault.Type = Communication.Hosting.FaultType.Access;    Logger.Info("Access Violation - " + ex.Message); }
                else if (ex is ArgumentException)        { fault.Type = Communication.Hosting.FaultType.Argument;       Logger.Info("Argument Exception - " + ex.Message); }
                else                                     { fault.Type = Communication.Hosting.FaultType.Unhandled; Logger.Info("Unhandled Exception - " + ex.Message); }

                // Message and stack trace come from the caught exception, and the FaultReason
                // repeats the message.
                fault.Message    = ex.Message;
                fault.StackTrace = ex.StackTrace;
                fault.TargetSite = ex.TargetSite.ToString();

                throw new FaultException<Communication.Hosting.ServiceFault>(fault, new FaultReason(ex.Message));
            }

            // Reached only when no exception was thrown.
            return result;
        }

        /// <summary>
        /// Returns the setting stored under the given application group, setting group and name for
        /// the top-level root organization, whatever businessEntityId was passed; that id is only
        /// checked. The object comes back as the data layer returns it, with no check on its
        /// contents.
        /// </summary>
        public BusinessEntitySettings RetrieveProvisionedBusinessEntitySettings
        (
                Func<string, string, string, bool, List<ProvisionedActivity>> getProvisionedActivitiesFunc,
                string accessToken,
                int businessEntityId,
                int applicationGroupId,
                string billableProductKey,
                string billableActivityKey,
                string settingGroup,
                string settingName
        )
        {
            // Initialised so the return after the try compiles; every path that reaches the return
            // has replaced it with the data layer's answer.
            BusinessEntitySettings result = null;

            try
            {
                Logger.Info("Begin: Parameters: AccessToken={0}, BusinessEntityId={1}, ApplicationGroupId={2}, billableProductKey={3}, billableActivityKey={4}, settingGroup={5}, settingName={6}", accessToken.MaskGuid(), businessEntityId, applicationGroupId, billableProductKey, billableActivityKey, settingGroup, settingName);
                

                if (string.IsNullOrWhiteSpace(accessToken))
                {
                    throw new ArgumentException("Access Token is missing.");
                }
                if (businessEntityId <= 0)
                {
                    throw new ArgumentException("Business Entity Id is missing or invalid.");
                }
                if (applicationGroupId <= 0)
                {
                    throw new ArgumentException("Application Id is missing or invalid.");
                }

                // The root is looked up again on each call; no value is cached.
                var topLevel = _daLayer.retrieveTopLevelRootOrganization();
                result = _daLayer.retrieveBusinessEntitySettings(topLevel.Id, applicationGroupId, settingGroup, settingName);

                Logger.Info("End: Result={0}", result);
            }
            catch (FaultException<Communication.Hosting.ServiceFault> sfEx)
            {
                Logger.Info("ServiceFault Exception - " + sfEx.Detail.Type.ToString() + " : " + sfEx.Detail.Message);
                throw new FaultException<Communication.Hosting.ServiceFault>(new Communication.Hosting.ServiceFault { Type = sfEx.Detail.Type, Message = sfEx.Detail.Message, StackTrace = sfEx.Detail.StackTrace, TargetSite = sfEx.Detail.TargetSite }, new FaultReason(sfEx.Detail.Message));
            }
            catch (Exception ex)
            {
                // Same exception-to-fault mapping as in the theme method.
                Communication.Hosting.ServiceFault fault = new Communication.Hosting.ServiceFault();

                if (ex is AuthenticationException) { fault.Type = Communication.Hosting.FaultType.Authentication;  Logger.Info("Authentication Exception - " + ex.Message); }
                else if (ex is AccessViolationException) { fault.Type = Communication.Hosting.FaultType.Access;    Logger.Info("Access Violation - " + ex.Message); }
                else if (ex is ArgumentException)        { fault.Type = Communication.Hosting.FaultType.Argument;       Logger.Info("Argument Exception - " + ex.Message); }
                else                                     { fault.Type = Communication.Hosting.FaultType.Unhandled; Logger.Info("Unhandled Exception - " + ex.Message); }

                fault.Message    = ex.Message;
                fault.StackTrace = ex.StackTrace;
                fault.TargetSite = ex.TargetSite.ToString();

                throw new FaultException<Communication.Hosting.ServiceFault>(fault, new FaultReason(ex.Message));
            }

            return result;
        }

        /// <summary>
        /// Overwrites the company name, sender address, support phone, support email and domain on
        /// the given theme in place with fixed values; other fields are left as they are and
        /// nothing is returned.
        /// </summary>
        internal void SetDefaultSettings(BusinessEntityTheme businessEntityTheme)
        {
            businessEntityTheme.CompanyName = "Example Payments Inc.";
            businessEntityTheme.EmailFrom   = "support@pos-vendor.example";
            businessEntityTheme.SupportPhone = "555.010.0000, option 2";
            businessEntityTheme.SupportEmail = "support@pos-vendor.example";
            businessEntityTheme.Domain       = "pos.pos-vendor.example";
        }

        /// <summary>
        /// Turns an access token into its User. Order: reject blank tokens, then, when triggers are
        /// enabled, throw the canned fault for a trigger token, then ask the data layer with the
        /// session timeout. A null user becomes an Authentication fault.
        /// </summary>
        internal User validateStandardUserAccessToken(string accessToken)
        {
            User us;

            try
            {
                Logger.Info("Begin");
                Logger.Info("Parameter AccessToken: {0}", accessToken.MaskGuid());

                if (string.IsNullOrWhiteSpace(accessToken))
                {
                    throw new ArgumentException("Access Token is missing.");
                }

                // Each of the four tokens below throws a fault of Argument, Authentication, Access
                // or Unhandled type; the first catch rethrows it with that type, and the data
                // layer is never called.
                if (_enableTriggers)
                {
                    if (accessToken == "00000000-0000-0000-0000-000000000400") { throw new FaultException<Communication.Hosting.ServiceFault>(new Communication.Hosting.ServiceFault { Type = Communication.Hosting.FaultType.Argument,       Message = "Triggered 400 exception." }); }
                    if (accessToken == "00000000-0000-0000-0000-000000000401") { throw new FaultException<Communication.Hosting.ServiceFault>(new Communication.Hosting.ServiceFault { Type = Communication.Hosting.FaultType.Authentication, Message = "Triggered 401 exception." }); }
                    if (accessToken == "00000000-0000-0000-0000-000000000403") { throw new FaultException<Communication.Hosting.ServiceFault>(new Communication.Hosting.ServiceFault { Type = Communication.Hosting.FaultType.Access,    Message = "Triggered 403 exception." }); }
                    if (accessToken == "00000000-0000-0000-0000-000000000500") { throw new FaultException<Communication.Hosting.ServiceFault>(new Communication.Hosting.ServiceFault { Type = Communication.Hosting.FaultType.Unhandled, Message = "Triggered 500 exception." }); }
                }

                us = _daLayer.validateStandardUserAccessToken(accessToken, _sessionTimeout);

                if (us == null)
                {
                    // Thrown inside the try, so the general catch maps it to an Authentication
                    // fault.
                    throw new AuthenticationException("Access Token is missing or invalid.");
                }

                // Logs the user through its ToLog form.
                Logger.Info("User: {0}", us.ToLog());
                Logger.Info("End");
            }
            catch (FaultException<Communication.Hosting.ServiceFault> sfEx)
            {
                Logger.Info("ServiceFault Exception - " + sfEx.Detail.Type.ToString() + " : " + sfEx.Detail.Message);
                throw new FaultException<Communication.Hosting.ServiceFault>(new Communication.Hosting.ServiceFault { Type = sfEx.Detail.Type, Message = sfEx.Detail.Message, StackTrace = sfEx.Detail.StackTrace, TargetSite = sfEx.Detail.TargetSite }, new FaultReason(sfEx.Detail.Message));
            }
            catch (Exception ex)
            {
                Communication.Hosting.ServiceFault fault = new Communication.Hosting.ServiceFault();

                if      (ex is AuthenticationException) { fault.Type = Communication.Hosting.FaultType.Authentication;  Logger.Info("Authentication Exception - " + ex.Message); }
                else if (ex is AccessViolationException){ fault.Type = Communication.Hosting.FaultType.Access;    Logger.Info("Access Violation - " + ex.Message);         }
                else if (ex is ArgumentException)       { fault.Type = Communication.Hosting.FaultType.Argument;       Logger.Info("Argument Exception - " + ex.Message);       }
                else                                    { fault.Type = Communication.Hosting.FaultType.Unhandled; Logger.Info("Unhandled Exception - " + ex.Message);       }

                fault.Message    = ex.Message;
                fault.StackTrace = ex.StackTrace;
                fault.TargetSite = ex.TargetSite.ToString();

                throw new FaultException<Communication.Hosting.ServiceFault>(fault, new FaultReason(ex.Message));
            }

            return us;
        }
    }
}
