/*
 * Signs a user in against an account REST API in steps. The username is verified first, and the
 * user id it returns is used to verify the password. An existing session may then be replaced, and
 * the resulting authentication code is exchanged for an access token. Each step posts through the
 * inherited Post helper to a URI built from AccountApiBaseUri, and the user-status results go
 * through ValidateUserStatus. LogOut sends only the session token kept from the password log-in,
 * so it needs a prior successful LogIn; the access-token and auth-code log-ins set AccessToken and
 * IsLoggedIn but leave that session token as it was.
 */
using System;
using System.Security.Authentication;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Rest;
using Telsarel.Fortress.Libraries.Entities.Enumerations;

namespace Telsarel.Identity.Rest
{
    /// <summary>
    /// One instance holds one user's login state, through the private session token and the public
    /// AccessToken and IsLoggedIn properties.
    /// </summary>
    public class RestClient : Shift4RestApiBase, IRestClient
    {
        #region Member Variables

        /// <summary>
        /// A static logger named after the declaring type through reflection, shared by every
        /// instance.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Sent as the application id by VerifyPassword and NewSession, and used as ExchangeToken's
        /// default client id when LogIn calls it.
        /// </summary>
        private const int FORTRESS_CLIENT_ID = 3;

        /// <summary>
        /// Only LogIn sets this and only LogOut clears it; while it is empty, LogOut throws.
        /// </summary>
        private Guid _sessionToken;

        #endregion Member Variables

        #region Public Properties

        /// <summary>
        /// It must be non-blank before any request, because each Get...Uri helper throws
        /// InvalidOperationException otherwise.
        /// </summary>
        public string AccountApiBaseUri { get; set; }
        public string SsoApiBaseUri { get; set; }
        public int ApplicationId { get; set; }
        /// <summary>
        /// The setter is public, so callers can change this flag without going through the log-in
        /// or log-out methods.
        /// </summary>
        public bool IsLoggedIn { get; set; }
        public Guid AccessToken { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Only stores the base URI without checking it; a blank value surfaces later, when the
        /// first URI is built.
        /// </summary>
        public RestClient(string accountApiBaseUri)
        {
            Logger.Info($"Begin");
            Logger.Debug("Parameters: accountApiBaseUri={0}", accountApiBaseUri);

            try
            {
                AccountApiBaseUri = accountApiBaseUri;
            }
            finally
            {
                Logger.Info($"End");
            }
        }

        /// <summary>
        /// Failures of any kind, including argument checks and the InvalidOperationException from
        /// status validation, are wrapped in AuthenticationException, so callers find the cause in
        /// InnerException. AccessToken, the session token and IsLoggedIn are assigned only after
        /// every post has succeeded, so a failure leaves the earlier values in place.
        /// </summary>
        public void LogIn(string username, char[] password, bool overrideExistingSessions = true)
        {
            Logger.Info($"Begin");
            Logger.Debug("Parameters: username={0}, password={1}", username, password.Mask());

            try
            {
                // Throws for a blank username or a blocking status, so VerifyPassword only ever
                // runs with a user id the server returned.
                VerifyUsernameResponse verifyUsernameResult = VerifyUsername(username);
                VerifyPasswordResponse verifyPasswordResult = VerifyPassword(verifyUsernameResult.UserId, password);
                // Clears only this method's reference; the caller's array still holds the
                // characters.
                password = null;

                // If we didn't get back an AuthenticationCode or SessionToken, then we're in trouble because there's nothing we can do.
                if (verifyPasswordResult.AuthenticationCode == Guid.Empty && verifyPasswordResult.SessionToken == Guid.Empty)
                {
                    string message = "Both AuthenticationCode and SessionToken are empty. This is invalid.";
                    Logger.Warn(message);
                    throw new Exception(message);
                }

                // No code but a session token marks an existing session. For example, code empty
                // and token set with override on gives a NewSession call; with override off it
                // throws, and the catch below turns that into AuthenticationException.
                if (verifyPasswordResult.AuthenticationCode == Guid.Empty && verifyPasswordResult.SessionToken != Guid.Empty)
                {
                    if (overrideExistingSessions)
                    {
                        Logger.Info("An existing session was found and overrideExistingSessions is true. Will create a new user session.");
                        verifyPasswordResult = NewSession(verifyUsernameResult.UserId, verifyPasswordResult.SessionToken);
                        Logger.Info("New user session was successfully created.");
                    }
                    else
                    {
                        string message = "An existing session already exists for this user, but overrideExistingSessions is false.";
                        Logger.Info(message);
                        throw new InvalidOperationException(message);
                    }
                }

                // Reached either with a non-empty code straight from VerifyPassword or with
                // NewSession's result; if that code is empty, ExchangeToken throws
                // ArgumentException, which the catch wraps.
                ExchangeTokenResponse exchangeTokenResult = ExchangeToken(verifyPasswordResult.AuthenticationCode);
                // Stored only after the exchange succeeds, so a failed exchange leaves any earlier
                // session token intact.
                _sessionToken = verifyPasswordResult.SessionToken;
                this.AccessToken = exchangeTokenResult.AccessToken;

                Logger.Info("Setting IsLoggedIn to true.");
                IsLoggedIn = true;
            }
            catch (Exception exception)
            {
                string message = "Unable to authenticate this user.";
                Logger.Info(message, exception);
                throw new AuthenticationException(message, exception);
            }
            finally
            {
                Logger.Info($"End");
            }
        }

        /// <summary>
        /// Makes no server call and accepts any non-empty Guid. Because the session token is not
        /// set, a LogOut that follows only works if an earlier LogIn stored one.
        /// </summary>
        public void LogInWithAccessToken(Guid accessToken)
        {
            Logger.Info("Begin: Parameters: accessToken={0}", accessToken.Mask());

            try
            {
                if (accessToken == Guid.Empty)
                {
                    throw new ArgumentException($"The access token is invalid.", nameof(accessToken));
                }

                this.AccessToken = accessToken;
                Logger.Info("Setting IsLoggedIn to true.");
                IsLoggedIn = true;
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred, logging error and will re-throw.", ex);
                // Rethrows the original exception unwrapped, unlike the other log-in methods,
                // which wrap failures in AuthenticationException.
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Exchanges an existing auth code using the caller's application id instead of the fixed
        /// client id. Zero is rejected, but negative ids pass the check.
        /// </summary>
        public void LogInWithAuthCode(Guid authCode, int applicationId)
        {
            Logger.Info("Begin: Parameters: authCode={0}, applicationId={1}", authCode.Mask(), applicationId);

            try
            {
                // Validate
                if (authCode == Guid.Empty)
                {
                    throw new ArgumentException($"The authentication code is invalid.", nameof(authCode));
                }
                if (applicationId == 0)
                {
                    throw new ArgumentException($"The application ID is invalid.", nameof(applicationId));
                }

                ExchangeTokenResponse exchangeTokenResult = ExchangeToken(authCode, applicationId);
                this.AccessToken = exchangeTokenResult.AccessToken;

                Logger.Info("Setting IsLoggedIn to true.");
                IsLoggedIn = true;
            }
            catch (Exception ex)
            {
                // The message carries the masked code so failures can be matched in logs.
                string message = $"Unable to authenticate this user (auth code={authCode.Mask()})";
                Logger.Info(message, ex);
                throw new AuthenticationException(message, ex);
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Local state is cleared only after the Post returns without throwing, so a failed request
        /// leaves the user logged in, and the error is wrapped in AuthenticationException.
        /// </summary>
        public void LogOut()
        {
            Logger.Info($"Begin");

            try
            {
                if (_sessionToken.Equals(Guid.Empty))
                {
                    throw new ArgumentException($"SessionToken is required.");
                }

                LogOutUserRequest logoutRequest = new LogOutUserRequest()
                {
                    SessionToken = _sessionToken
                };

                Logger.Info("Posting Logout request.");
                // Uses the same Post helper as the other calls, but with an empty string as the
                // last argument where the others pass a name; the value it returns is not read.
                Post<LogOutUserRequest>(GetLogoutUserUri(), Guid.Empty, logoutRequest, string.Empty);

                Logger.Info("Setting session token and access token to empty.");
                _sessionToken = Guid.Empty;
                AccessToken = Guid.Empty;

                Logger.Info("Setting IsLoggedIn to false.");
                IsLoggedIn = false;
            }
            catch (Exception ex)
            {
                string message = "Unable to log out this user.";
                Logger.Info(message, ex);
                throw new AuthenticationException(message, ex);
            }
            finally
            {
                Logger.Info($"End");
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns the server response only after three checks pass: the username is non-blank, the
        /// response is non-null and its status is accepted.
        /// </summary>
        private VerifyUsernameResponse VerifyUsername(string username)
        {
            Logger.Info($"Begin");
            Logger.Debug("Parameters: username={0}", username);
            VerifyUsernameResponse response = null;

            try
            {
                if (String.IsNullOrWhiteSpace(username))
                {
                    throw new ArgumentException("Username is required.");
                }

                var request = new VerifyUsernameRequest
                {
                    Username = username,
                };

                Logger.Info("Posting VerifyUsername request.");
                // A null reply from Post is treated as a failed request and becomes a plain
                // Exception.
                response = Post<VerifyUsernameResponse>(GetVerifyUsernameUri(), Guid.Empty, request, "userToken");
                if (response == null)
                {
                    string message = "Error while posting VerifyUsername request.";
                    Logger.Info(message);
                    throw new Exception(message);
                }

                Logger.Info("Validating VerifyUsername response.");
                // Throws for locked, reset, first-time or invalid users; AlreadyActive passes so
                // LogIn can decide whether to replace the session.
                ValidateUserStatus(response.Result);

                return response;
            }
            finally
            {
                // Runs on failure as well, when response may still be null.
                Logger.Debug("Result: {0}", response);
                Logger.Info($"End");
            }
        }

        /// <summary>
        /// Throws InvalidOperationException for every status except Valid and AlreadyActive; a
        /// status not listed in the switch also passes silently.
        /// </summary>
        private void ValidateUserStatus(UserStatus userStatus)
        {
            Logger.Info($"Begin");
            Logger.Debug("Parameters: userStatus={0}", userStatus);

            try
            {
                // Based on userStatus, decide what we should do next.
                switch (userStatus)
                {
                    case UserStatus.Valid:
                        // All is fine! Do nothing.
                        break;

                    // The message variable declared in this case is in scope for the whole switch
                    // block, which is why the later cases assign it without declaring it.
                    case UserStatus.Invalid:
                        var message = "An invalid username or password was submitted.";
                        Logger.Info(message);
                        throw new InvalidOperationException(message);

                    case UserStatus.InitialUse:
                        message = "The user never logged in before.";
                        Logger.Info(message);
                        throw new InvalidOperationException(message);

                    case UserStatus.Locked:
                        message = "The user has been locked due to too many invalid login attempts.";
                        Logger.Info(message);
                        throw new InvalidOperationException(message);

                    case UserStatus.Reset:
                        message = "The user's password was reset.";
                        Logger.Info(message);
                        throw new InvalidOperationException(message);

                    case UserStatus.Expired:
                        message = "The user's password was reset, and the temporary password has expired.";
                        Logger.Info(message);
                        throw new InvalidOperationException(message);

                    // Passing here, after logging, lets VerifyPassword and NewSession return
                    // normally with this status as well.
                    case UserStatus.AlreadyActive:
                        message = "The user already has an active session on another workstation.";
                        Logger.Info(message);
                        break;
                }
            }
            finally
            {
                Logger.Info($"End");
            }
        }

        /// <summary>
        /// The user id must be positive and the password non-empty. The request always carries the
        /// fixed client id, never the ApplicationId property.
        /// </summary>
        private VerifyPasswordResponse VerifyPassword(int userId, char[] password)
        {
            Logger.Info($"Begin");
            Logger.Debug("Parameters: userId={0}, password={1}", userId, password.Mask());
            VerifyPasswordResponse response = null;

            try
            {
                if (userId <= 0)
                {
                    throw new ArgumentException("UserId is required.");
                }
                if (password == null || password.Length == 0)
                {
                    throw new ArgumentException("Password is required.");
                }

                var request = new VerifyPasswordRequest
                {
                    UserId = userId,
                    Password = password,
                    ApplicationId = FORTRESS_CLIENT_ID,
                };

                Logger.Info("Posting VerifyPassword request.");
                // The request holds the caller's array itself, so clearing request.Password
                // afterwards drops only the request's reference to it.
                response = Post<VerifyPasswordResponse>(GetVerifyPasswordUri(), Guid.Empty, request, "authorizationToken");

                // No reason to hang onto the password any longer.
                request.Password = null;

                if (response == null)
                {
                    string message = "Error while posting VerifyPassword request.";
                    Logger.Info(message);
                    throw new Exception(message);
                }

                Logger.Info("Validating VerifyPassword response.");
                // Blocking statuses throw here even though the username step passed, for example a
                // password-stage Invalid result.
                ValidateUserStatus(response.Result);

                return response;
            }
            finally
            {
                Logger.Debug("Result: {0}", response);
                Logger.Info($"End");
            }
        }

        /// <summary>
        /// LogIn reaches this only with the session token returned by VerifyPassword, which the
        /// branch above has already found non-empty; the empty-token check guards any other caller.
        /// </summary>
        private NewUserSessionResponse NewSession(int userId, Guid sessionToken)
        {
            Logger.Info($"Begin");
            Logger.Debug("Parameters: userId={0}, sessionToken={1}", userId, sessionToken.Mask());
            NewUserSessionResponse response = null;

            try
            {
                if (userId <= 0)
                {
                    throw new ArgumentException("UserId is required.");
                }
                if (sessionToken == Guid.Empty)
                {
                    throw new ArgumentException("SessionToken is required.");
                }

                var request = new NewUserSessionRequest
                {
                    UserId = userId,
                    SessionToken = sessionToken,
                    ApplicationId = FORTRESS_CLIENT_ID,
                };

                Logger.Info("Posting NewUserSession request.");
                response = Post<NewUserSessionResponse>(GetNewUserSessionUri(), Guid.Empty, request, "authorizationToken");
                if (response == null)
                {
                    string message = "Error while posting NewUserSession request.";
                    Logger.Info(message);
                    throw new Exception(message);
                }

                Logger.Info("Validating NewUserSession response.");
                // The new session's status is checked the same way, so a Locked result here still
                // aborts the log-in.
                ValidateUserStatus(response.Result);

                return response;
            }
            finally
            {
                Logger.Debug("Result: {0}", response);
                Logger.Info($"End");
            }
        }

        /// <summary>
        /// LogIn relies on the default fixed client id, while LogInWithAuthCode passes its own id.
        /// An empty code is rejected before any request is made.
        /// </summary>
        private ExchangeTokenResponse ExchangeToken(Guid authCode, int applicationId = FORTRESS_CLIENT_ID)
        {
            Logger.Info($"Begin");
            Logger.Debug("Parameters: authCode={0}, applicationId={1}", authCode.Mask(), applicationId);
            ExchangeTokenResponse response = null;

            try
            {
                if(authCode.Equals(Guid.Empty))
                {
                    throw new ArgumentException($"AuthCode is required.");
                }

                var request = new ExchangeTokenRequest
                {
                    AuthCode = authCode,
                    ClientId = applicationId
                };

                Logger.Info("Posting ExchangeToken request.");
                // Unlike the other posts, only a null reply is checked here, with no status
                // validation; callers take the returned AccessToken as-is.
                response = Post<ExchangeTokenResponse>(GetExchangeTokenUri(), Guid.Empty, request, "session");
                if (response == null)
                {
                    string message = "Error while posting ExchangeToken request.";
                    Logger.Info(message);
                    throw new Exception(message);
                }

                return response;
            }
            finally
            {
                Logger.Debug("Result: {0}", response);
                Logger.Info($"End");
            }
        }

        /// <summary>
        /// Plain string concatenation: a base of "A" gives "A/users/verifyusername", and a base
        /// ending in "/" gives a double slash.
        /// </summary>
        private string GetVerifyUsernameUri()
        {
            if (String.IsNullOrWhiteSpace(AccountApiBaseUri))
            {
                throw new InvalidOperationException($"AccountApiBaseUri must be set.");
            }

            return AccountApiBaseUri + "/users/verifyusername";
        }

        /// <summary>
        /// Same blank-base check as the other URI helpers.
        /// </summary>
        private string GetVerifyPasswordUri()
        {
            if (String.IsNullOrWhiteSpace(AccountApiBaseUri))
            {
                throw new InvalidOperationException($"AccountApiBaseUri must be set.");
            }

            return AccountApiBaseUri + "/users/verifypassword";
        }

        /// <summary>
        /// Same blank-base check; the path targets session replacement.
        /// </summary>
        private string GetNewUserSessionUri()
        {
            if (String.IsNullOrWhiteSpace(AccountApiBaseUri))
            {
                throw new InvalidOperationException($"AccountApiBaseUri must be set.");
            }

            return AccountApiBaseUri + "/users/newsession";
        }

        /// <summary>
        /// The exchange posts to the sessions path rather than a users path.
        /// </summary>
        private string GetExchangeTokenUri()
        {
            if (String.IsNullOrWhiteSpace(AccountApiBaseUri))
            {
                throw new InvalidOperationException($"AccountApiBaseUri must be set.");
            }

            return AccountApiBaseUri + "/sessions";
        }

        /// <summary>
        /// Used only by LogOut, with the same blank-base check.
        /// </summary>
        private string GetLogoutUserUri()
        {
            if (String.IsNullOrWhiteSpace(AccountApiBaseUri))
            {
                throw new InvalidOperationException($"AccountApiBaseUri must be set.");
            }

            return AccountApiBaseUri + "/users/logout";
        }

        #endregion Private Methods
    }
}
