/*
 * Checks the caller's access token and permissions for the current request through a lazily built
 * security service proxy, with BayonetOperationContext as the state the methods share. IsUserValid
 * reads the token from the request and tries it first as a standard user token, then as an
 * ephemeral one. On success it writes the user's id, name and type into the context.
 * AuthorizeUser(int) reads those values back with the request's required permissions and checks
 * each through the single-permission overload, so it expects IsUserValid to have run first. Both
 * extend the token's access when the request asks, and report most failures as false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Telsarel.Communication.Hosting;
using Telsarel.Communication.Hosting.OperationContext;
using Telsarel.Fortress.Libraries.Contracts;
using Telsarel.Fortress.Libraries.Entities.Enumerations;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Security;
using Permission = Telsarel.Libraries.Security.Permission;

namespace Telsarel.Identity
{
    public class AuthorizationClient : IAuthorizationClient
    {
        #region Singleton boilerplate
        private static AuthorizationClient _instance;
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private ISecurityService_Deprecated _securityService;
        /// <summary>
        /// SupportsRecursion matters because AuthorizeUser(int) holds a read lock while calling the
        /// five-argument overload, which enters the read lock again on the same thread. Without it,
        /// that second EnterReadLock would throw LockRecursionException. The overload's catch would
        /// then turn every permission into false.
        /// </summary>
        private readonly ReaderWriterLockSlim _securityServiceReadWriteLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Guards only lazy creation in the SecurityService getter. It is separate from the
        /// reader-writer lock, so a thread holding a read lock can still trigger initialization.
        /// </summary>
        private readonly object _securityServicePropertyInitializationLock = new object();

        private AuthorizationClient()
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

        public static IAuthorizationClient Instance
        {
            get
            {
                Logger.Debug("Getting singleton instance of the AuthorizationClient.");
                if (_instance == null)
                {
                    Logger.Debug("Instance was null. Generating the singleton instance.");
                    _instance = new AuthorizationClient();
                }

                Logger.Debug("Returning the singleton instance of AuthorizationClient.");
                return _instance;
            }
        }

        /// <summary>
        /// Returns the value IsUserValid stored in the current operation context; nothing here
        /// checks it.
        /// </summary>
        public int CurrentUserId {
            get
            {
                return BayonetOperationContext.Current.UserId;
            }
        }

        /// <summary>
        /// For an ephemeral user, IsUserValid stores an empty string here.
        /// </summary>
        public string CurrentUserName {
            get
            {
                return BayonetOperationContext.Current.UserName;
            }
        }

        /// <summary>
        /// Reads the token straight from the current request, the same token IsUserValid and
        /// AuthorizeUser check.
        /// </summary>
        public Guid CurrentAccessToken {
            get
            {
                return BayonetOperationContext.Current.Request.GetAuthenticationToken();
            }
        }

        public UserType CurrentUserType
        {
            get
            {
                UserType userTypeAsEnum;
                // The context stores the type as an int, converted here through its string form.
                // Enum.TryParse accepts a numeric string even when no member has that value. So
                // for a value such as 99, it's the IsDefined check that throws, not the parse.
                if (Enum.TryParse(BayonetOperationContext.Current.UserType.ToString(), out userTypeAsEnum))
                {
                    if (!Enum.IsDefined(typeof(UserType), userTypeAsEnum))
                    {
                        throw new ArgumentException("UserType must be a valid UserType enum value.");
                    }
                }
                else
                {
                    throw new ArgumentException("UserType must be a valid UserType enum value.");
                }

                return userTypeAsEnum;
            }
        }

        /// <summary>
        /// Built on first read under the initialization lock. The field is assigned only after
        /// CreateProxy returns, so a failed build leaves it null and the next read retries.
        /// </summary>
        public ISecurityService_Deprecated SecurityService
        {
            get
            {
                lock (_securityServicePropertyInitializationLock)
                {
                    if (this._securityService == null)
                    {
                        InitializeSecurityServiceProxy();
                    }
                }
                return this._securityService;
            }
            // A thread that already holds a read lock on this lock can't enter the write lock;
            // even with recursion support, that throws LockRecursionException. So this setter
            // can't be used from inside the read-locked sections below.
            protected set
            {
                Logger.Debug("Obtaining Security write lock.");
                _securityServiceReadWriteLock.EnterWriteLock();
                try
                {
                    Logger.Debug("Obtained Security lock and setting Security instance.");
                    this._securityService = value;
                }
                finally
                {
                    _securityServiceReadWriteLock.ExitWriteLock();
                }
            }
        }
        #endregion

        #region Initialization

        private void InitializeSecurityServiceProxy()
        {
            Logger.Info("Begin");
            try
            {
                var requestor = Configuration.Requestor;
                // This is null when Configuration couldn't load its settings or build its own
                // requestor. It is also null when a user-provided requestor hasn't been assigned
                // yet.
                if (requestor == null)
                {
                    throw new InvalidOperationException($"An attempt was made to initialize a new " +
                                                        $"SecurityService proxy, but there is no requestor. " +
                                                        $"Either explicitly set the requestor using the Configuration Class property: " +
                                                        $"Configuration.Requestor, or set: {SettingsHelper.USE_USER_PROVIDED_REQUESTOR_SETTING_NAME} " +
                                                        $"to false in appSettings. If {SettingsHelper.USE_USER_PROVIDED_REQUESTOR_SETTING_NAME} is set to false (which is the default), " +
                                                        $"you must also set the app settings: {SettingsHelper.REQUESTOR_LISTENING_ADDRESS_SETTING_NAME} and {SettingsHelper.REQUESTOR_LISTENING_PORT_SETTING_NAME}");
                }

                var waitTime = 0;
                Logger.Info("Checking that requestor can send Security service messages.");
                // Checks only the security service message type. With the 100 ms interval and 5000
                // ms cap from Configuration, a requestor that never becomes ready is checked 51
                // times over about 5 seconds. The loop then ends and the proxy is created anyway.
                while (!requestor.CanSend(typeof(ISecurityService_Deprecated).Name)
                      && waitTime < Configuration.MAX_WAIT_TIME)
                {
                    // Blocks the calling thread while it holds the initialization lock, so other
                    // threads reading SecurityService wait too.
                    Task.Delay(Configuration.CHECK_INTERVAL_MILLISECONDS).Wait();
                    waitTime += Configuration.CHECK_INTERVAL_MILLISECONDS;
                }
                Logger.Info("Requestor CanSend. Requestor is ready for authorization.");

                var serviceProxyFactory = new ServiceProxyFactory(requestor, "1.0.0");
                _securityService = serviceProxyFactory.CreateProxy<ISecurityService_Deprecated>(false, false);
                Logger.Info("Finished creating proxy.");
            }
            catch (Exception ex)
            {
                // Logs and rethrows the original exception to the getter's caller. In the public
                // methods below, that exception is caught and reported as false.
                Logger.Info("There was a problem while initializing the security service proxy.", ex);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        ///     Determines whether the the user is logged in or not.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if the user is logged in, <c>false</c> otherwise.
        /// </returns>
        public bool IsUserValid()
        {
            bool isValid = false;

            Logger.Debug("Grabbing the auth token from the bayonet operation context.");
            // Read before the try, so a failure to get the token propagates to the caller instead
            // of producing false.
            var accessToken = BayonetOperationContext.Current.Request.GetAuthenticationToken();
            Logger.Debug("Token obtained.");

            try
            {
                // Validate as standard user
                Logger.Debug("Obtaining Security read lock.");
                _securityServiceReadWriteLock.EnterReadLock();
                User user = null;
                try
                {
                    Logger.Debug("Obtained lock. Validating the access token.");
                    // Passes the token as a string, with false as the second argument. An
                    // Authentication-type ServiceFault means the token isn't a standard user's, so
                    // user stays null and the ephemeral check runs. Any other fault is rethrown,
                    // ends in the outer catch, and the method returns false.
                    user = this.SecurityService.validateStandardUserAccessToken(accessToken.ToString(), false);
                }
                catch (FaultException<ServiceFault> ex)
                {
                    if (ex.Detail.Type == FaultType.Authentication)
                    {
                        Logger.Debug($"Caught FaultException of type FaultType.Authentication. Attempting to validate again as an ephemeral user access token.");
                        user = null;
                    }
                    else
                    {
                        Logger.Info("An error occurred while validating the access token. Rethrowing.");
                        throw;
                    }
                }
                finally
                {
                    _securityServiceReadWriteLock.ExitReadLock();
                }

                if (user != null)
                {
                    Logger.Debug("The token is valid (standard user).");
                    // isValid is set before the context update and extendAccess. If either of
                    // those throws, the outer catch only logs and the method still returns true.
                    isValid = true;

                    // Update the bayonet context
                    BayonetOperationContext.Current.UserId = user.Id;
                    BayonetOperationContext.Current.UserName = user.Username;
                    // The context keeps the type as an int. CurrentUserType and AuthorizeUser
                    // convert it back and reject values that UserType doesn't define.
                    BayonetOperationContext.Current.UserType = (int) user.UserType;

                    if (BayonetOperationContext.Current.Request.ShouldExtendAuth())
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("Extending auth based on result from BayonetOperationContext.");
                        }

                        this.SecurityService.extendAccess(accessToken.ToString());
                    }
                    else
                    {
                        Logger.Debug("Bypassing auth extension based on result from BayonetOperationContext.");
                    }
                }
                else
                {
                    // Validate as ephemeral user
                    Logger.Debug("Obtaining Security read lock.");
                    _securityServiceReadWriteLock.EnterReadLock();
                    EphemeralUser ephemeralUser;
                    try
                    {
                        Logger.Debug("Obtained lock. Validating the access token.");
                        // Takes the Guid itself rather than its string form. A null result means
                        // the token matched neither kind of user. Exceptions from this call aren't
                        // filtered and go to the outer catch.
                        ephemeralUser = this.SecurityService.validateEphemeralUserAccessToken(accessToken);
                    }
                    finally
                    {
                        _securityServiceReadWriteLock.ExitReadLock();
                    }

                    if (ephemeralUser != null)
                    {
                        Logger.Debug("The token is valid (ephemeral user).");
                        isValid = true;

                        // Update the bayonet context
                        BayonetOperationContext.Current.UserId = ephemeralUser.Id;
                        // Ephemeral users get no name and the Ephemeral type. That type later
                        // sends AuthorizeUser to the ephemeral permission check.
                        BayonetOperationContext.Current.UserName = string.Empty;
                        BayonetOperationContext.Current.UserType = (int) UserType.Ephemeral;

                        if (BayonetOperationContext.Current.Request.ShouldExtendAuth())
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("Extending auth based on result from BayonetOperationContext.");
                            }

                            this.SecurityService.extendAccess(accessToken.ToString());
                        }
                        else
                        {
                            Logger.Debug("Bypassing auth extension based on result from BayonetOperationContext.");
                        }
                    }
                    else
                    {
                        Logger.Debug("The token is not valid.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try ends here, including rethrown faults and proxy
                // creation errors. It leaves the result as set so far: false unless a user was
                // already accepted.
                Logger.Info("An exception occurred while attempting to validate the user.", ex);
            }

            return isValid;
        }

        /// <summary>
        /// This is the simplest overload of AuthorizeUser. With this overload, the requesting user will be authorized against each permission set that requests
        /// added using IBayonetOperationContextRequest.AddRequiredPermission() or IBayonetOperationContextRequest.AddRequiredPermissions().
        /// </summary>
        /// <param name="businessEntityId">The business entity ID, this is used to validate that the requesting user has permissions for each entry in the list of required permissions.</param>
        /// <returns>Returns true if the requesting user has the necessary permissions, false otherwise.</returns>
        public bool AuthorizeUser(int businessEntityId)
        {
            Logger.Debug("Grabbing the user Id from the bayonet operation context.");
            int userId = BayonetOperationContext.Current.UserId;

            Logger.Debug("Grabbing the auth token from the bayonet operation context.");
            var accessToken = BayonetOperationContext.Current.Request.GetAuthenticationToken();

            UserType userTypeAsEnum;
            var userTypeAsInt = BayonetOperationContext.Current.UserType;
            Logger.Debug($"Token and user type obtained. userType={userTypeAsInt}");
            // Same conversion as CurrentUserType, but done before the try. An undefined type such
            // as 99 therefore throws ArgumentException to the caller instead of returning false.
            if (Enum.TryParse(userTypeAsInt.ToString(), out userTypeAsEnum))
            {
                if (Enum.IsDefined(typeof(UserType), userTypeAsEnum))
                {
                    Logger.Debug($"Converted the enum correctly. userTypeAsEnum={userTypeAsEnum}");
                }
                else
                {
                    throw new ArgumentException("UserType must be a valid UserType enum value.");
                }
            }
            else
            {
                throw new ArgumentException("UserType must be a valid UserType enum value.");
            }

            Logger.Debug("Grabbing the set of required permissions from the bayonet operation context.");
            // An empty list skips the loop, so the method returns true after any extension. A null
            // list makes foreach throw, and the catch returns false.
            List<Permission> requiredPermissions = BayonetOperationContext.Current.RequiredPermissions;

            try
            {
                Logger.Debug("Obtaining Security read lock.");
                // Held for the whole loop. The overload enters this read lock again on the same
                // thread, which the SupportsRecursion policy allows.
                _securityServiceReadWriteLock.EnterReadLock();
                try
                {
                    Logger.Debug("Security lock obtained. Validating the set of required permissions, one by one.");
                    foreach (Permission permission in requiredPermissions)
                    {
                        var permissionKey = permission.Key;
                        var permissionLevel = permission.Level;
                        Logger.Debug($"Authorizing {permissionKey}, {permissionLevel}");
                        // The overload catches its own exceptions and returns false, so a service
                        // failure for one permission shows up here as a plain false and stops the
                        // loop. When the request asks for extension, each successful overload call
                        // extends access and the check after the loop extends once more. Three
                        // permissions therefore mean four extendAccess calls.
                        if (!AuthorizeUser(userId, userTypeAsEnum, businessEntityId, permission.Key, permission.Level))
                        {
                            Logger.Debug("Authorize failed.");
                            return false;
                        }
                    }

                    // Authorize is only called when we *know* our access token is valid, because we've already
                    // called Validate.
                    if (BayonetOperationContext.Current.Request.ShouldExtendAuth())
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("Extending auth based on result from BayonetOperationContext.");
                        }

                        // Runs only after every permission passed. A failure here is caught below,
                        // and the method returns false even though all permissions were granted.
                        this.SecurityService.extendAccess(accessToken.ToString());
                    }
                    else
                    {
                        Logger.Debug("Bypassing auth extension based on result from BayonetOperationContext.");
                    }
                }
                finally
                {
                    _securityServiceReadWriteLock.ExitReadLock();
                }
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred. Authorize failed.", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An overload of AuthorizeUser that allows validation of a single required permission. Use this overload for, as an example, if you want to validate that the user has permission
        /// to deposit cash. With this overload, you provide a permission
        /// key, which would be "menu.cash" for the cash deposit example, and a permission level, which in this case would be "deposit".
        /// </summary>
        /// <param name="userId">The user ID for the restaurant.</param>
        /// <param name="userType">Standard Bayonet Dashboard user, EphemeralUser, or other</param>
        /// <param name="businessEntityId">An ID for a business entity (restaurant, store, etc...)</param>
        /// <param name="permissionKey">The permission key to validate.</param>
        /// <param name="permissionLevel">The permission level to validate for the key.</param>
        /// <returns>Returns true if the user has the permission. False otherwise.</returns>
        public bool AuthorizeUser(int userId, UserType userType, int businessEntityId, string permissionKey, string permissionLevel)
        {
            try
            {
                Logger.Info($"Begin");
                Logger.Debug($"Entering AuthorizeUser. Parameters: userId={userId}, businessEntityId={businessEntityId}, permissionKey={permissionKey}, permissionLevel={permissionLevel}");

                Logger.Debug("Grabbing the auth token from the bayonet operation context.");
                // Used only for the extendAccess call below; the permission checks use the userId
                // passed in.
                var accessToken = BayonetOperationContext.Current.Request.GetAuthenticationToken();
                Logger.Debug("Token obtained.");

                try
                {
                    Logger.Debug("Obtaining Security read lock.");
                    _securityServiceReadWriteLock.EnterReadLock();
                    try
                    {
                        Logger.Debug("Security lock obtained. Validating permission.");
                        bool isAuthorized;
                        // The userType argument, not the context, picks the service call. Any
                        // value other than Standard or Ephemeral reaches default, whose exception
                        // is caught below, so the method returns false.
                        switch (userType)
                        {
                            case UserType.Standard:
                            {
                                isAuthorized = this.SecurityService.validateStandardUserOrganizationPermission(userId, businessEntityId, permissionKey, permissionLevel);
                                if (!isAuthorized)
                                {
                                    Logger.Debug("Standard user does not have permission.");
                                    // Returning here skips extension. The finally blocks still
                                    // release the read lock and log.
                                    return false;
                                }
                                break;
                            }

                            case UserType.Ephemeral:
                            {
                                isAuthorized = this.SecurityService.validateEphemeralUserOrganizationPermission(userId, businessEntityId, permissionKey, permissionLevel);
                                if (!isAuthorized)
                                {
                                    Logger.Debug("Ephemeral user does not have permission.");
                                    return false;
                                }
                                break;
                            }

                            default:
                            {
                                string message = $"The user type {userType} is not valid.";
                                Logger.Warn(message);
                                throw new InvalidOperationException(message);
                            }
                        }

                        Logger.Debug("Extending access.");
                        // Authorize is only called when we *know* our access token is valid, because we've already called Validate.
                        if (BayonetOperationContext.Current.Request.ShouldExtendAuth())
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("Extending auth based on result from BayonetOperationContext.");
                            }

                            // A failure while extending is caught below and turns an already
                            // granted permission into false.
                            this.SecurityService.extendAccess(accessToken.ToString());
                        }
                        else
                        {
                            Logger.Debug("Bypassing auth extension based on result from BayonetOperationContext.");
                        }
                    }
                    finally
                    {
                        _securityServiceReadWriteLock.ExitReadLock();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Info("Permission check failed.", ex);
                    return false;
                }
                finally
                {
                    Logger.Debug("Released Security lock.");
                }

                return true;
            }
            finally
            {
                Logger.Info("End");
            }
        }
        #endregion
    }
}
