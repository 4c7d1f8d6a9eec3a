/*
 * Signs a user in against the SSO service and turns a username and password into an access token
 * Guid. A singleton, created on first use, holds one ISsoService proxy. The proxy is built from
 * the Configuration requestor after polling until that requestor reports it can send SSO messages.
 * Authenticate asks the service for the user's id and then for an authorization token. It replaces
 * an existing session when allowed, and exchanges the resulting authentication code for an access
 * token. The static SetAuthToken only stores a token in the current operation context and never
 * touches the proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Hosting;
using Telsarel.Communication.Hosting.OperationContext;
using Telsarel.Fortress.Libraries.Contracts;
using Telsarel.Fortress.Libraries.Entities.Sso;
using Telsarel.Libraries.Logging;

namespace Telsarel.Identity
{
    public class AuthenticationClient : IAuthenticationClient
    {
        #region Singleton boilerplate
        private static AuthenticationClient _instance;
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private ISsoService _SSOService;
        private readonly ReaderWriterLockSlim _SSOServiceReadWriteLock = new ReaderWriterLockSlim();
        private readonly object _SSOServicePropertyInitializationLock = new object();

        private AuthenticationClient()
        {
            Logger.Info($"{MethodInfo.GetCurrentMethod().Name}: Begin");
            try
            {
            }
            finally
            {
                Logger.Info($"{MethodInfo.GetCurrentMethod().Name}: End");
            }
        }

        public static IAuthenticationClient Instance
        {
            get
            {
                Logger.Debug("Getting singleton instance of the AuthenticationClient.");
                if (_instance == null)
                {
                    Logger.Debug("Instance was null. Generating the singleton instance.");
                    _instance = new AuthenticationClient();
                }

                Logger.Debug("Returning the singleton instance of AuthenticationClient.");
                return _instance;
            }
        }

        public ISsoService SSOService
        {
            get
            {
                // Holding the initialization lock across the null check and
                // InitializeSSOServiceProxy makes concurrent first readers wait while one thread
                // builds the proxy. The others then see a non-null field instead of building
                // another. This lock is a separate object from the reader-writer lock used by the
                // setter.
                lock (_SSOServicePropertyInitializationLock)
                {
                    if (this._SSOService == null)
                    {
                        // The field is assigned only after CreateProxy returns. If initialization
                        // throws before that, the field stays null and the next read of SSOService
                        // starts over.
                        InitializeSSOServiceProxy();
                    }
                }

                return this._SSOService;
            }
            protected set
            {
                Logger.Debug("Obtaining SSO write lock.");
                _SSOServiceReadWriteLock.EnterWriteLock();
                try
                {
                    Logger.Debug("Obtained SSO lock and setting SSO instance.");
                    this._SSOService = value;
                }
                finally
                {
                    _SSOServiceReadWriteLock.ExitWriteLock();
                }
            }
        }
        #endregion

        #region Initialization

        private void InitializeSSOServiceProxy()
        {
            Logger.Info("Begin");
            try
            {
                // This is null when Configuration's static constructor couldn't read its settings
                // or build its own requestor. It is also null when the app is set to supply a
                // requestor but hasn't assigned Configuration.Requestor yet.
                var requestor = Configuration.Requestor;
                if (requestor == null)
                {
                    throw new InvalidOperationException($"An attempt was made to initialize a new " +
                                                        $"SSOService proxy, but there is no requestor. " +
                                                        $"Either explicitly set the requestor using the Configuration Class property: " +
                                                        $"Configuration.Requestor, or set: {SettingsHelper.USE_USER_PROVIDED_REQUESTOR_SETTING_NAME} " +
                                                        $"to false in appSettings. If {SettingsHelper.USE_USER_PROVIDED_REQUESTOR_SETTING_NAME} is set to false (which is the default), " +
                                                        $"you must also set the app settings: {SettingsHelper.REQUESTOR_LISTENING_ADDRESS_SETTING_NAME} and {SettingsHelper.REQUESTOR_LISTENING_PORT_SETTING_NAME}");
                }
                var requiredMessageTypes = new List<string> {typeof(ISsoService).Name};
                var waitTime = 0;
                
                Logger.Info("Checking that requestor can send SSO service messages.");
                // Polls until every required message type can be sent or the wait budget runs out.
                // With CHECK_INTERVAL_MILLISECONDS 100 and MAX_WAIT_TIME 5000, a requestor that
                // never becomes ready is checked 51 times over about 5 seconds. The loop then
                // exits and proxy creation goes ahead anyway. All stops at the first type that
                // can't be sent, so only that type is logged in each round.
                while (!requiredMessageTypes.All(s =>
                       {
                           var result = requestor.CanSend(s);
                           if (!result) Logger.Info($"Unable to send for: {s}");
                           return result;
                       }) && waitTime < Configuration.MAX_WAIT_TIME)
                {
                    // Blocks the calling thread, which holds the initialization lock, so other
                    // first readers of SSOService wait as well.
                    Task.Delay(Configuration.CHECK_INTERVAL_MILLISECONDS).Wait();
                    waitTime += Configuration.CHECK_INTERVAL_MILLISECONDS;
                }
                Logger.Info("Requestor CanSend. Requestor is ready for authentication.");

                var serviceProxyFactory = new ServiceProxyFactory(requestor, "1.0.0");
                // Written straight to the field, not through the setter, so the write lock isn't
                // taken here; the getter's initialization lock covers this path.
                _SSOService = serviceProxyFactory.CreateProxy<ISsoService>(false, false);
                Logger.Info("Finished creating proxy.");
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        ///     Sets the auth token.
        ///     MUST BE CALLED FROM A WCF SERVICE!!!
        ///     ANY CALLS TO AUTHCLIENT BEFORE THIS IS CALLED
        ///     WILL FAIL DUE TO THE USER HAVING NO TOKEN!
        /// </summary>
        /// <param name="token">The authentication token for the user.</param>
        public static void SetAuthToken(Guid token)
        {
            Logger.Info($"{MethodInfo.GetCurrentMethod().Name}: Begin, Args: token: {token.Mask()}");
            try
            {
                // Static, and writes only to the operation context, so it can be called without
                // Instance or SSOService ever being used.
                BayonetOperationContext.SetRequestAuthenticationToken(token);
            }
            finally
            {
                Logger.Info($"{MethodInfo.GetCurrentMethod().Name}: End");
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="user">username</param>
        /// <param name="password">password</param>
        /// <param name="applicationId"></param>
        /// <param name="overrideExistingSessions"></param>
        /// <returns>auth key - for the user</returns>
        /// <exception cref="System.Security.Authentication.AuthenticationException">The user could not be authenticated.</exception>
        public Guid Authenticate(string user, char[] password, int applicationId = Configuration.FORTRESS_APPLICATION_ID, bool overrideExistingSessions = true)
        {
            // Everything in this try, including the InvalidOperationExceptions this method throws
            // itself, is caught at the end. It is rethrown as AuthenticationException with the
            // original as the inner exception, so callers see one exception type.
            try
            {
                Logger.Info($"{MethodInfo.GetCurrentMethod().Name}: Begin, Args: user: {user}, applicationId: {applicationId}, overrideExistingSessions: {overrideExistingSessions}");
                Logger.Debug("Calling GetUserToken.");
                var userToken = this.SSOService.GetUserToken(user);
                Logger.Debug("Successfully called GetUserToken.");

                Logger.Debug("Calling CreateAuthorizationToken.");
                // The first attempt sends the password and no session token. AuthenticationCode
                // and SessionToken from the result are parsed as Guids below.
                var authorizationToken = this.SSOService.CreateAuthorizationToken(userToken.UserId, applicationId, password, null);
                Logger.Debug("Successfully called CreateAuthorizationToken.");

                if (authorizationToken.AuthenticationCode == null && authorizationToken.SessionToken == null)
                {
                    var message = "Both AuthenticationCode and SessionToken are null. This is invalid.";
                    Logger.Warn(message);
                    throw new Exception(message);
                }

                // No code but a session token means the user already has a session. The branch
                // either uses that session to get a new authorization token or refuses.
                if (authorizationToken.AuthenticationCode == null && authorizationToken.SessionToken != null)
                {
                    if (overrideExistingSessions)
                    {
                        Logger.Info($"An existing session was found. overrideExistingSessions is set to {overrideExistingSessions}. Will create a new user session.");
                        var sessionToken = new Guid();
                        // A session token that doesn't parse as a Guid fails the whole sign-in
                        // instead of falling through.
                        if (Guid.TryParse(authorizationToken.SessionToken, out sessionToken))
                        {
                            // The second attempt passes null for the password and the parsed
                            // session token. Its result replaces authorizationToken and goes
                            // through the code parsing below. If it also has no
                            // AuthenticationCode, Guid.TryParse on null returns false and the
                            // method throws.
                            authorizationToken = this.SSOService.CreateAuthorizationToken(userToken.UserId, applicationId, null, sessionToken);
                            Logger.Info($"New session was successfully created.");
                        }
                        else
                        {
                            string message = "The session token is not a valid Guid.";
                            Logger.Info(message);
                            throw new InvalidOperationException(message);
                        }
                    }
                    else
                    {
                        string message =
                            $"An existing session already exists for this username and password but overrideExistingSession is set to: {overrideExistingSessions}.";
                        Logger.Info(message);
                        throw new InvalidOperationException(message);
                    }
                }
                // Reached with the first result when it had a code, or with the second one after a
                // session override. A code that is present but malformed lands in the else branch.
                if (Guid.TryParse(authorizationToken.AuthenticationCode, out var authenticationCodeToken))
                {
                    Logger.Debug("Calling CreateAccessToken.");

                    var accessTokenRequest = new AccessTokenRequest
                    {
                        AuthenticationCode = authenticationCodeToken,
                        ApplicationId = applicationId
                    };
                    var accessToken = this.SSOService.CreateAccessToken(accessTokenRequest);

                    Logger.Debug("Successfully called CreateAccessToken.");
                    // Converted with the Guid constructor. A token that can't be read as a Guid
                    // throws and is wrapped like any other failure below.
                    return new Guid(accessToken.Token);
                }
                else
                {
                    string message = "The authentication code is not a valid Guid.";
                    Logger.Info(message);
                    throw new InvalidOperationException(message);
                }
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred during authentication.", ex);
                throw new System.Security.Authentication.AuthenticationException("Unable to authenticate this user.", ex);
            }
            finally
            {
                Logger.Info("Leaving Authenticate.");
            }
        }
        #endregion
    }
}
