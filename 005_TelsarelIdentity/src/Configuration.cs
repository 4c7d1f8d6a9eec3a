using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telsarel.Communication.Endpoints;
using Telsarel.Fortress.Libraries.Contracts;
using Telsarel.Libraries.Logging;

namespace Telsarel.Identity
{
    /// <summary>
    /// Static settings for the Identity clients. The static constructor chooses between a requestor
    /// the caller supplies and one built from appSettings.
    /// </summary>
    public class Configuration
    {
        #region Settings
        public const int CHECK_INTERVAL_MILLISECONDS = 100;
        /// <summary>
        /// This is in milliseconds, matching CHECK_INTERVAL_MILLISECONDS, so it allows 5000 / 100 =
        /// 50 polls.
        /// </summary>
        public const int MAX_WAIT_TIME = 5000;
        // Bayonet.Fortress application id
        public const int FORTRESS_APPLICATION_ID = 1;

        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private static RequestorEndpoint _requestor;

        public static List<string> RequiredRequestorMessageTypes
        {
            get 
            {
                var ssoServiceMessageType = typeof(ISsoService).Name;
                var securityServiceMessageType = typeof(ISecurityService_Deprecated).Name;
                return new List<string> {ssoServiceMessageType, securityServiceMessageType};
            }
        }

        /// <summary>
        ///     Gets a value that specifies whether Telsarel.Identity has been configured to use a user provided requestor.
        ///     A user provided requestor is any requestor that is explicitly set using the Requestor instance property.
        /// </summary>
        public static bool UseUserProvidedRequestor
        {
            get; private set;
        }

        /// <summary>
        ///     Gets a requestor endpoint to use for communication with the Fortress services or sets the requestor directly.
        /// </summary>
        /// <value>
        ///     A requestor endpoint to use for communication.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">
        ///         Thrown when the user-provided requestor setter is invoked, but the provided requestor's
        ///         HandledMessageTypes property contains none of the required message types. The error message will
        ///         list the required message types. The user should consult the error message and try creating
        ///         a requestor with all required HandledMessageTypes properties.
        /// </exception>
        public static RequestorEndpoint Requestor
        {
            get
            {
                return _requestor;
            }
            set
            {
                // The setter throws only when the requestor handles neither message type. A
                // requestor with just one of them is accepted, and the proxy for the other then
                // waits out MAX_WAIT_TIME. A null value throws NullReferenceException.
                if (!value.MessageTypesHandled.Any(s => s == typeof(ISecurityService_Deprecated).Name))
                {
                    if (!value.MessageTypesHandled.Any(s => s == typeof(ISsoService).Name))
                    {
                        throw new ArgumentOutOfRangeException(
                            $"The provided requestor does not implement one or more of the required types: " +
                            $"{typeof(ISsoService).Name}, {typeof(ISecurityService_Deprecated).Name}");
                    }
                }

                _requestor = value;
            }
        }
        #endregion

        /// <summary>
        ///     Configures the Telsarel.Identity through static constructor.
        /// </summary>
        static Configuration()
        {
           _requestor = null;

            // Load setting
            try
            {
                Logger.Debug("Loading UseUserProvidedRequestor flag.");
                // If the flag is missing the constructor returns early. UseUserProvidedRequestor
                // stays false and Requestor stays null until a caller sets it.
                UseUserProvidedRequestor = SettingsHelper.GetUserProvidedRequestorFlag();
                Logger.Debug("UseUserProvidedRequestor flag read successfully.");
            }
            catch (Exception ex)
            {
                Logger.Info("Configuration of Telsarel.Identity failed. Unable to load setting.", ex);
                return;
            }

            try
            {
                if (UseUserProvidedRequestor)
                {
                    Logger.Info($"Telsarel.Identity has been configured to use a user provided requestor.");
                }
                else
                {
                    // Failures here are only logged. The first proxy initialization then sees a
                    // null Requestor and throws.
                    SetupRequestor();
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed trying to setup requestor for Telsarel.Identity.", ex);
            }
        }

        /// <summary>
        ///     If Telsarel.Identity has been configured to be in charge of setting up it's own message infrastructure, this
        ///     method is called during the static constructor, Configuration(). This method reads the listener address
        ///     and port from the appconfig, creates a new requestor and starts it listening. If
        ///     there is a problem, this method will throw an exception.
        /// </summary>
        private static void SetupRequestor()
        {
            Logger.Info("Telsarel.Identity is configured to use it's own requestor. Will attempt to create a new requestor.");

            // We're responsible for the requestor instances if no requestor has been specified.
            Logger.Info("Creating new requestor.");
            var requestor = new RequestorEndpoint(
                SettingsHelper.GetRequestorListeningAddress(), SettingsHelper.GetRequestorListeningPort(), RequiredRequestorMessageTypes,
                "Telsarel.Identity Requestor", 256);
            // The requestor is started before it is published in _requestor, so readers never get
            // one that is not listening.
            requestor.Listen(CHECK_INTERVAL_MILLISECONDS);
            Logger.Info("Requestor is listening. Returning requestor.");

            _requestor = requestor;
        }
    }
}
