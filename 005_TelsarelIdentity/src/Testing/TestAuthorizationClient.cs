/*
 * Answers authorization questions for tests from the user id and name that
 * TestAuthenticationClient stores in BayonetOperationContext, without calling a server. Every
 * check reduces to whether that id is non-zero, and the overload taking a userId also requires the
 * two ids to match.
 */
using System;

using Telsarel.Communication.Hosting.OperationContext;
using Telsarel.Fortress.Libraries.Contracts;
using Telsarel.Fortress.Libraries.Entities.Enumerations;
using Telsarel.Libraries.Logging;
using System.Reflection;

namespace Telsarel.Identity.Testing
{
    public class TestAuthorizationClient : IAuthorizationClient
    {
        #region Variables & Properties

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public int CurrentUserId => BayonetOperationContext.Current.UserId;

        public string CurrentUserName => BayonetOperationContext.Current.UserName;

        public UserType CurrentUserType
        {
            get
            {
                // The context value is turned to text and parsed back. A numeric string parses
                // even when no member has that value, so IsDefined catches it: an undefined 99
                // parses to (UserType)99 and then throws.
                if (Enum.TryParse<UserType>(BayonetOperationContext.Current.UserType.ToString(), out UserType userType))
                {
                    if (!Enum.IsDefined(typeof(UserType), userType))
                    {
                        throw new ArgumentException("UserType must be a valid UserType enum value.");
                    }
                }
                else
                {
                    throw new ArgumentException("UserType must be a valid UserType enum value.");
                }
                return userType;
            }
        }

        /// <summary>
        /// Each read logs and returns a new instance, whose constructor sets the static testing
        /// flag.
        /// </summary>
        public static IAuthorizationClient Instance
        {
            get
            {
                Logger.Info("TestMode=true. Returning an instance of TestAuthorizationClient instead of AuthorizationClient.");
                return new TestAuthorizationClient();
            }
        }
        #endregion

        #region Constructors

        public TestAuthorizationClient()
        {
            OperationRequest.AllowExplicitAuthTokenOnlyUseForTesting = true;
        }

        #endregion

        #region Public Methods

        public Guid CurrentAccessToken => BayonetOperationContext.Current.Request.GetAuthenticationToken();

        public ISecurityService_Deprecated SecurityService => throw new NotImplementedException("TestAuthorizationClient does not support access to the underlying SsoInstance. Future implementors " +
            "may use the Moq framework to return an ISsoService that has some basic mock functionality.");

        /// <summary>
        /// Id 0 is what ClearAuthToken writes, so after a failed Authenticate this returns false.
        /// </summary>
        public bool IsUserValid() =>
            CurrentUserId != 0;

        /// <summary>
        /// businessEntityId is ignored; any logged-in user passes.
        /// </summary>
        public bool AuthorizeUser(int businessEntityId) =>
            CurrentUserId != 0;

        /// <summary>
        /// userType, businessEntityId and the permission arguments are ignored; only the logged-in
        /// user's own id passes. E.g. with current user 1000, userId 1000 gives true and 1001 gives
        /// false.
        /// </summary>
        public bool AuthorizeUser(int userId, UserType userType, int businessEntityId, string permissionKey, string permissionLevel) =>
            CurrentUserId != 0 && userId == CurrentUserId;
        #endregion
    }
}
