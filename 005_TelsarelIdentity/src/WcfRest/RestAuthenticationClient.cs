/*
 * Logs a client into an SSO service over REST and keeps the resulting access token. LogIn runs
 * three calls in order: a GET on usertokens checks the username's status, a POST to
 * authorizationtokens verifies the password and returns a session token and auth code, and a POST
 * to accesstokens swaps that code for the access token. LogInWithAuthCode runs only the last call,
 * and LogInWithAccessToken makes none. AccessToken, IsLoggedIn and the stored session token are
 * instance state; LogOut deletes the session on the server and clears the login flags.
 */
using System;
using System.Linq;
using System.Configuration;
using System.Reflection;
using System.ServiceModel;
using System.Security.Authentication;

using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Web;
using Telsarel.Identity.Rest;
using Telsarel.Fortress.Libraries.Entities.Sso;
using Telsarel.Fortress.Libraries.Entities.Enumerations;
using Telsarel.Libraries.Rest;

namespace Telsarel.Identity.WcfRest
{
    /// <summary>
    /// Get, Post and Delete come from the base class; every call here passes Guid.Empty as the
    /// second argument.
    /// </summary>
    public class RestAuthenticationClient : Shift4RestApiBase, IRestClient
    {
        #region Variables & Properties

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The user tokens endpoint
        /// </summary>
        public const string USER_TOKENS_ENDPOINT = "usertokens";

        /// <summary>
        /// The authorization tokens endpoint
        /// </summary>
        public const string AUTHORIZATION_TOKENS_ENDPOINT = "authorizationtokens";

        /// <summary>
        /// The access tokens endpoint
        /// </summary>
        public const string ACCESS_TOKENS_ENDPOINT = "accesstokens";
        /// <summary>
        /// The session tokens endpoint
        /// </summary>
        public const string SESSION_TOKENS_ENDPOINT = "sessiontokens";
        /// <summary>
        /// Caps the password POST loop in LogIn: two passes allow one AlreadyActive logout followed
        /// by one retry.
        /// </summary>
        public const int MAX_LOGIN_ATTEMPTS = 2;
        /// <summary>
        /// These messages serve both the username and the password status checks. Each is logged
        /// before being thrown as an AuthenticationException, except ALREADY_ACTIVE_MESSAGE, which
        /// is only logged.
        /// </summary>
        public const string ALREADY_ACTIVE_MESSAGE = "This user is already logged in. Will attempt to log the user out and retry.";
        public const string LOCKED_USER_MESSAGE = "This user is locked. Please unlock this account.";
        public const string EXPIRED_TEMP_PASSWORD_MESSAGE = "This user has as a temporary password that has expired. " +
                                                            "Please complete setup for this account -- for example, by logging in directly to SSO.";
        public const string INITIAL_USER_MESSAGE = "This user has not completed account setup. Please complete setup for " +
                                                    "this account -- for example, by logging in directly to SSO.";
        public const string INVALID_LOGIN_MESSAGE = "The provided username and/or password is invalid. Please try again with a valid username and password.";
        public const string RESET_USER_MESSAGE = "This user has not completed all password reset steps. Please complete setup for this account -- for " +
                                                    "example, by logging in directly to SSO.";

        /// <summary>
        /// Written only in LogIn's Valid branch and read by the parameterless LogOut. The other
        /// login methods and LogOut itself never change it, so it keeps the last session LogIn
        /// opened.
        /// </summary>
        private Guid _currentSessionToken;

        /// <summary>
        /// The account api base URI
        /// </summary>
        public string AccountApiBaseUri { get; set; }

        /// <summary>
        /// The sso base URI
        /// </summary>
        public string SsoApiBaseUri { get; set; }
        /// <summary>
        /// The application Id to log into
        /// </summary>
        public int ApplicationId { get; set; }
        /// <summary>
        /// Boolean representing whether the client has logged in.
        /// </summary>
        public bool IsLoggedIn { get; set; }
        /// <summary>
        /// The access token.
        /// </summary>
        public Guid AccessToken { get; set; }
        #endregion

        /// <summary>
        /// Leaves the URIs null and ApplicationId 0, so they must be set before any login call.
        /// </summary>
        public RestAuthenticationClient() { }

        /// <summary>
        /// Sets the values the login calls read: SsoApiBaseUri prefixes every request URL, and
        /// ApplicationId goes into LogIn's requests.
        /// </summary>
        public RestAuthenticationClient(int applicationId, string ssoBaseUrl, string accountBaseUrl) : this()
        {
            ApplicationId = applicationId;
            SsoApiBaseUri = ssoBaseUrl;
            AccountApiBaseUri = accountBaseUrl;
        }

        #region Public Methods

        /// <summary>
        /// On success AccessToken holds the new token, IsLoggedIn is true and the session token is
        /// kept for LogOut. Every failure is thrown, logged by the catch and rethrown; see the
        /// retry loop for the case that returns without a login.
        /// </summary>
        public void LogIn(string username, char[] password, bool overrideExistingSessions = true)
        {
            Logger.Info("Begin, username={0}, overrideExistingSessions={1}", username, overrideExistingSessions);
            try
            {
                // Validation throws inside the try, so even these argument errors are logged by
                // the catch before they reach the caller.
                if (String.IsNullOrWhiteSpace(username))
                {
                    throw new ArgumentOutOfRangeException("username", "The username is null or whitespace. This is invalid.");
                }

                if (password == null || password.Length == 0)
                {
                    throw new ArgumentOutOfRangeException("password", "No password was supplied.");
                }

                if (Logger.IsDebugEnabled) { Logger.Debug("Merge paths to complete the complete URL"); }
                // The trimmed username goes into the query string, e.g. ' user1 ' gives
                // usertokens?username=user1 under SsoApiBaseUri.
                var requestPath = UriHelpers.MergeRelativeUrlPaths(SsoApiBaseUri, USER_TOKENS_ENDPOINT, "?username=" + username.Trim());

                Logger.Info("Sending request to path: {0}", requestPath);
                var verifyUsernameResponse = Get<VerifyUsernameResponse>(requestPath, Guid.Empty, null);

                // A null response counts as an unknown user, the same as an Invalid result.
                if (verifyUsernameResponse == null || verifyUsernameResponse.Result == UserStatus.Invalid)
                {
                    var message = "A user with the provided username was not found.";
                    Logger.Info(message);
                    throw new AuthenticationException(message);
                }

                // Statuses not listed here, including AlreadyActive and Valid, fall through to
                // the password step, so only these blocking statuses stop the login early.
                switch (verifyUsernameResponse.Result)
                {
                    case UserStatus.Expired:
                        Logger.Info(EXPIRED_TEMP_PASSWORD_MESSAGE);
                        throw new AuthenticationException(EXPIRED_TEMP_PASSWORD_MESSAGE);
                    case UserStatus.InitialUse:
                        Logger.Info(INITIAL_USER_MESSAGE);
                        throw new AuthenticationException(INITIAL_USER_MESSAGE);
                    case UserStatus.Invalid:
                        Logger.Info(INVALID_LOGIN_MESSAGE);
                        throw new AuthenticationException(INVALID_LOGIN_MESSAGE);
                    case UserStatus.Reset:
                        Logger.Info(RESET_USER_MESSAGE);
                        throw new AuthenticationException(RESET_USER_MESSAGE);
                    case UserStatus.Locked:
                        Logger.Info(LOCKED_USER_MESSAGE);
                        throw new AuthenticationException(LOCKED_USER_MESSAGE);
                    default:
                        {
                            bool loggedIn = false;
                            // UserId comes from the username check, so the password is verified
                            // against that account. The Password property carries a FieldMask
                            // attribute in VerifyPasswordRequest.
                            var request = new VerifyPasswordRequest
                            {
                                UserId = verifyUsernameResponse.UserId,
                                Password = password,
                                ApplicationId = ApplicationId
                            };

                            if (Logger.IsDebugEnabled) { Logger.Debug("Merge paths to complete the complete URL"); }
                            // requestPath is reused: it now targets authorizationtokens, and the
                            // Valid branch overwrites it again.
                            requestPath = UriHelpers.MergeRelativeUrlPaths(SsoApiBaseUri, AUTHORIZATION_TOKENS_ENDPOINT);
                            Logger.Info("Sending request to path: {0}", requestPath);

                            int count = 0;
                            // Each pass either succeeds, throws, or leaves loggedIn false. If both
                            // passes end up in AlreadyActive or the default case, the method returns
                            // without throwing and IsLoggedIn is unchanged, so callers should
                            // check IsLoggedIn.
                            while (!loggedIn && count < MAX_LOGIN_ATTEMPTS)
                            {
                                count++;
                                // The same request object is reposted on the retry, so the second
                                // pass verifies the password again after the old session is
                                // removed.
                                var verifyPasswordResponse = Post<VerifyPasswordResponse>(requestPath, Guid.Empty, request, string.Empty);
                                switch (verifyPasswordResponse.Result)
                                {
                                    case UserStatus.AlreadyActive:
                                        {
                                            Logger.Info(ALREADY_ACTIVE_MESSAGE);
                                            // Deletes the session the server reported as active,
                                            // which also resets AccessToken and IsLoggedIn, and
                                            // then the loop retries. E.g. pass 1 returns
                                            // AlreadyActive, the session is logged out, and pass 2
                                            // returns Valid, ending with count 2 and loggedIn
                                            // true. If this LogOut throws, the whole LogIn fails.
                                            LogOut(verifyPasswordResponse.SessionToken.Value);
                                            break;
                                        }
                                    // The blocking statuses are checked again because the password
                                    // response carries its own Result.
                                    case UserStatus.Expired:
                                        {
                                            Logger.Info(EXPIRED_TEMP_PASSWORD_MESSAGE);
                                            throw new AuthenticationException(EXPIRED_TEMP_PASSWORD_MESSAGE);
                                        }
                                    case UserStatus.InitialUse:
                                        {
                                            Logger.Info(INITIAL_USER_MESSAGE);
                                            throw new AuthenticationException(INITIAL_USER_MESSAGE);
                                        }
                                    case UserStatus.Invalid:
                                        {
                                            Logger.Info(INVALID_LOGIN_MESSAGE);
                                            throw new AuthenticationException(INVALID_LOGIN_MESSAGE);
                                        }
                                    case UserStatus.Reset:
                                        {
                                            Logger.Info(RESET_USER_MESSAGE);
                                            throw new AuthenticationException(RESET_USER_MESSAGE);
                                        }
                                    case UserStatus.Locked:
                                        {
                                            Logger.Info(LOCKED_USER_MESSAGE);
                                            throw new AuthenticationException(LOCKED_USER_MESSAGE);
                                        }
                                    // Valid is the success result here: the response carries
                                    // the session token and auth code.
                                    case UserStatus.Valid:
                                        {
                                            // store sessionToken for logout
                                            _currentSessionToken = verifyPasswordResponse.SessionToken.Value;

                                            // The session token was already stored above, so it
                                            // stays set even if the exchange below fails. A Valid
                                            // result without an auth code can't be exchanged, so
                                            // it fails with a plain Exception rather than an
                                            // AuthenticationException.
                                            AccessTokenRequest accessTokenRequest;
                                            if (verifyPasswordResponse.AuthenticationCode == null)
                                                throw new Exception("AuthenticationCode is null. This is an invalid response from the endpoint. Please notify the owner of the endpoint.");
                                            else
                                                accessTokenRequest = new AccessTokenRequest
                                                {
                                                    AuthenticationCode = verifyPasswordResponse.AuthenticationCode.Value,
                                                    ApplicationId = ApplicationId
                                                };

                                            if (Logger.IsDebugEnabled) { Logger.Debug("Merge paths to complete the complete URL"); }
                                            // requestPath now points at accesstokens. This Post is
                                            // the same exchange LogInWithAuthCode makes, using the
                                            // code just issued and this client's ApplicationId.
                                            requestPath = UriHelpers.MergeRelativeUrlPaths(SsoApiBaseUri, ACCESS_TOKENS_ENDPOINT);
                                            Logger.Info("Sending request to path: {0}", requestPath);

                                            Logger.Info("Posting ExchangeToken request.");
                                            var tokenResponse = Post<AccessToken>(requestPath, Guid.Empty, accessTokenRequest, null);
                                            // A null body is treated as failure, and AccessToken
                                            // and IsLoggedIn keep their previous values.
                                            if (tokenResponse == null)
                                            {
                                                var message = "Error while posting ExchangeToken request.";
                                                Logger.Info(message);
                                                throw new Exception(message);
                                            }

                                            Logger.Info("Setting AccessToken to {0}", tokenResponse.Token.Mask());
                                            // The Guid constructor throws if Token can't form a
                                            // Guid, again before IsLoggedIn is set.
                                            AccessToken = new Guid(tokenResponse.Token);
                                            // Setting loggedIn ends the loop after this pass.
                                            loggedIn = true;
                                            Logger.Info("Setting IsLoggedIn to true.");
                                            IsLoggedIn = true;
                                            break;
                                        }
                                    // Other statuses are logged as errors, and the same request is
                                    // posted again on the next pass.
                                    default:
                                        {
                                            Logger.Error("There was a problem logging in with this user. Please login to 4tress to repair.");
                                            break;
                                        }
                                }
                            }
                            // C# requires each switch section to end in a jump, so this break is
                            // needed after the loop.
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                string message = "An error occurred, logging error and will re-throw.";
                Logger.Info(message, e);
                // throw; keeps the original stack trace, so callers get the
                // AuthenticationException or argument error itself, not a wrapper.
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Adopts a token obtained elsewhere without contacting the server: any non-empty Guid sets
        /// AccessToken and IsLoggedIn. The stored session token is left alone, so a later LogOut
        /// targets whatever session LogIn last opened.
        /// </summary>
        public void LogInWithAccessToken(Guid accessToken)
        {
            Logger.Info("Begin: Parameters: accessToken={0}", accessToken.Mask());
            try
            {
                if (accessToken == Guid.Empty)
                {
                    throw new ArgumentException("The access token is invalid.", "accessToken");
                }

                Logger.Info("Setting AccessToken to {0}", accessToken.Mask());
                AccessToken = accessToken;
                Logger.Info("Setting IsLoggedIn to true.");
                IsLoggedIn = true;
            }
            catch (Exception e)
            {
                string message = "An error occurred, logging error and will re-throw.";
                Logger.Info(message, e);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Runs only the token exchange step of LogIn, for a caller that already holds an auth
        /// code. The applicationId argument is sent instead of the ApplicationId property, which
        /// stays unchanged, and no session token is recorded.
        /// </summary>
        public void LogInWithAuthCode(Guid authCode, int applicationId)
        {
            Logger.Info("Begin: Parameters: authCode={0}, applicationId={1}", authCode.Mask(), applicationId);
            try
            {
                if (authCode == Guid.Empty)
                {
                    throw new ArgumentException("The authentication code is invalid.", "authCode");
                }

                // Only 0 is rejected; negative ids are passed through.
                if (applicationId == 0)
                {
                    throw new ArgumentException("The application ID is invalid.", "applicationId");
                }

                var accessTokenRequest = new AccessTokenRequest
                {
                    AuthenticationCode = authCode,
                    ApplicationId = applicationId
                };

                var requestPath = UriHelpers.MergeRelativeUrlPaths(SsoApiBaseUri, ACCESS_TOKENS_ENDPOINT);
                Logger.Info("Sending request to path: {0}", requestPath);

                Logger.Info("Posting ExchangeToken request.");
                var tokenResponse = Post<AccessToken>(requestPath, Guid.Empty, accessTokenRequest, null);
                if (tokenResponse == null)
                {
                    var message = "Error while posting ExchangeToken request.";
                    Logger.Info(message);
                    throw new Exception(message);
                }

                Logger.Info("Setting AccessToken to {0}", tokenResponse.Token.Mask());
                AccessToken = new Guid(tokenResponse.Token);
                Logger.Info("Setting IsLoggedIn to true.");
                IsLoggedIn = true;
            }
            catch (Exception e)
            {
                string message = "An error occurred, logging error and will re-throw.";
                Logger.Info(message, e);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Ends the session LogIn stored. There is no catch here because the private overload
        /// already logs and rethrows.
        /// </summary>
        public void LogOut()
        {
            Logger.Info("Begin");
            try
            {
                LogOut(_currentSessionToken);
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Shared by the public LogOut and by LogIn's AlreadyActive retry, which passes the session
        /// token the server reported.
        /// </summary>
        private void LogOut(Guid sessionToken)
        {
            Logger.Info("Begin");
            try
            {
                if (Logger.IsDebugEnabled) { Logger.Debug("Merge paths to complete the complete URL"); }
                // Guid.ToString() gives the 36-character hyphenated form, used as the last path
                // segment after sessiontokens.
                var requestPath = UriHelpers.MergeRelativeUrlPaths(SsoApiBaseUri, SESSION_TOKENS_ENDPOINT, sessionToken.ToString());

                Logger.Info("Sending request to path: {0}", requestPath);
                Delete(requestPath, Guid.Empty);

                // These are cleared only after Delete returns, so a failed DELETE leaves
                // AccessToken and IsLoggedIn as they were; _currentSessionToken is not cleared.
                AccessToken = Guid.Empty;
                IsLoggedIn = false;
            }
            catch (Exception e)
            {
                string message = "An error occurred, logging error and will re-throw.";
                Logger.Info(message, e);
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
