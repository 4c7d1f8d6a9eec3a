/*
 * Fakes authentication for tests by matching usernames against the static TestUsers list instead
 * of calling a server. Authenticate finds the entry by name and passes its fixed token to
 * SetAuthToken, which writes the user id, name and token into BayonetOperationContext. An unknown
 * name clears those values and throws. Authenticate or SetAuthToken must run before code reads the
 * current user from the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Authentication;

using Telsarel.Communication.Hosting.OperationContext;
using Telsarel.Fortress.Libraries.Contracts;
using Telsarel.Libraries.Logging;

namespace Telsarel.Identity.Testing
{
    /// <summary>
    /// Allows arbitrary credentials to be used to authenticate against a test PAM environment.
    /// </summary>
    public class TestAuthenticationClient : IAuthenticationClient
    {
        #region Variables & Properties

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public ISsoService SSOService => throw new NotImplementedException("TestAuthenticationClient does not support access to the underlying SsoInstance. Future implementors may use the Moq framework to return an ISsoService that has some basic mock functionality.");

        /// <summary>
        /// The list of UserIds and their associated TestAccessTokens. An integration test must call the Authenticate method for each Guid before performing actions with the associated UserId.
        /// </summary>
        public static readonly List<TestUser> TestUsers = new List<TestUser>
        {
            new TestUser(1000, "username1", new Guid("83912a1f-e345-4472-945c-8896a4ea74ef"))
        };
        public static IAuthorizationClient Instance
        {
            get
            {
                Logger.Info("TestMode=true. Returning an instance of TestAuthenticationClient instead of AuthenticationClient.");
                return new TestAuthorizationClient();
            }
        }
        #endregion

        #region Constructors

        public TestAuthenticationClient()
        {
            // The flag is set through the OperationRequest type, so it stays set after this
            // instance is gone.
            OperationRequest.AllowExplicitAuthTokenOnlyUseForTesting = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only the username is checked; password, applicationId and overrideExistingSessions are
        /// ignored. E.g. username1 returns user 1000's token and puts that user in the context.
        /// </summary>
        public Guid Authenticate(string user, char[] password, int applicationId = 1, bool overrideExistingSessions = true)
        {
            TestUser testTester = TestUsers.FirstOrDefault(us => us.UserName == user);

            // On a miss FirstOrDefault yields default(TestUser), and the overloaded == compares
            // all three fields against it; with duplicate names the first entry wins.
            if (testTester == default(TestUser))
            {
                // Clearing first keeps a failed attempt from leaving an earlier user in the
                // context.
                ClearAuthToken();
                throw new AuthenticationException("Unable to authenticate this user. The provided username was not found in TestUsers");
            }

            Guid token = testTester.Token;
            SetAuthToken(token);

            return token;
        }

        private void ClearAuthToken()
        {
            BayonetOperationContext.Current.UserId = 0;
            BayonetOperationContext.Current.UserName = String.Empty;

            BayonetOperationContext.SetRequestAuthenticationToken(Guid.Empty);
        }

        #endregion

        #region Private Methods

        public static void SetAuthToken(Guid token)
        {
            // An unknown token gives default(TestUser), so the context gets user id 0 and a null
            // name while that token is still set.
            var currentUser = TestUsers.FirstOrDefault(us => us.Token == token);

            BayonetOperationContext.Current.UserId = currentUser.UserId;
            BayonetOperationContext.Current.UserName = currentUser.UserName;

            BayonetOperationContext.SetRequestAuthenticationToken(token);
        }


        #endregion
    }
}
