/*
 * Puts an IRestClient authentication client behind IRuntimeApi. Each log-in method delegates to
 * the client and then returns the client's current access token, and the properties read the token
 * and log-in state straight from the client. The single client per instance holds the session, so
 * all calls on one instance share it.
 */
using System;
using System.Reflection;
using Telsarel.Identity.Rest;
using Telsarel.Identity.WcfRest;
using Telsarel.Libraries.Logging;
using Telsarel.Services.Welbetor.Libraries.Contracts;

namespace Telsarel.Services.Welbetor.Libraries
{
    public class RuntimeApi : IRuntimeApi
    {
        #region Fields

        /// <summary>
        /// Application ids sent to the authentication service; this class passes only
        /// WelbetorApplicationId.
        /// </summary>
        public const int FortressApplicationId = 3;
        public const int WelbetorApplicationId = 4;

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IRestClient _authClient;

        /// <summary>
        /// Only recorded here; the first constructor also hands it to the client it builds.
        /// </summary>
        public readonly string SsoApiUrl;

        #endregion

        #region Implementations of IRuntimeApi

        public Guid CurrentAccessToken
        {
            get { return _authClient.AccessToken; }
        }

        public bool IsLoggedIn
        {
            get { return _authClient.IsLoggedIn; }
        }

        #endregion
        #region Constructor

        public RuntimeApi(string ssoApiUrl)
        {
            // Always logs in under WelbetorApplicationId, never FortressApplicationId.
            _authClient = new RestAuthenticationClient(WelbetorApplicationId, ssoApiUrl, null);

            SsoApiUrl = ssoApiUrl;
        }

        /// <summary>
        /// Uses the supplied client as is, and ssoApiUrl is only recorded in SsoApiUrl. A null
        /// client is not rejected here and fails with NullReferenceException on first use.
        /// </summary>
        public RuntimeApi(IRestClient authClient, string ssoApiUrl)
        {
            _authClient = authClient;

            SsoApiUrl = ssoApiUrl;
        }

        #endregion

        #region LogIn

        /// <summary>
        /// Returns the token the client holds once LogIn succeeds. Neither the username nor the
        /// password is logged, and failures are logged and rethrown.
        /// </summary>
        public Guid LogIn(string username, char[] password)
        {
            Logger.Info("Begin");

            try
            {
                _authClient.LogIn(username, password, true);

                return _authClient.AccessToken;
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred while logging in.", ex);

                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        public Guid LogInWithAccessToken(Guid accessToken)
        {
            // Mask keeps the raw token out of the log line.
            Logger.Info("Begin: Parameters: accessToken={0}", accessToken.Mask());

            try
            {
                _authClient.LogInWithAccessToken(accessToken);

                return _authClient.AccessToken;
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred while logging in.", ex);

                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        public Guid LogInWithAuthCode(Guid authCode)
        {
            Logger.Info("Begin: Parameters: authCode={0}", authCode.Mask());

            try
            {
                // The auth code is exchanged for the Welbetor application only.
                _authClient.LogInWithAuthCode(authCode, WelbetorApplicationId);

                return _authClient.AccessToken;
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred while logging in.", ex);

                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        #endregion

        #region LogOut

        /// <summary>
        /// Failures from the client are logged and rethrown, so the caller sees that the log-out
        /// did not complete.
        /// </summary>
        public void LogOut()
        {
            Logger.Info("Begin");

            try
            {
                _authClient.LogOut();
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred while logging out.", ex);

                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        #endregion
    }
}
