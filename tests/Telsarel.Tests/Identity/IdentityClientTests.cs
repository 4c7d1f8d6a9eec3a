/*
 * Runs AuthenticationClient and AuthorizationClient end to end against SsoService and
 * SecurityService hosted with ServiceHost, plus a CashDrawer whose operations carry Authentication
 * and Authorization attributes. FortressHostFixture starts a requestor, registers it as
 * Configuration.Requestor, opens the three hosts and waits until every message type has connected,
 * then hands the tests a proxy to CashDrawer. Tests set the static auth token and call that proxy,
 * so the host's IsCallerAuthorized drives the clients against SecurityService.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Authentication;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Hosting;
using Telsarel.Communication.Hosting.Security;
using Telsarel.Fortress.Libraries.Contracts;
using Telsarel.Fortress.Libraries.Entities.Enumerations;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Fortress.Libraries.Entities.Sso;
using Telsarel.Identity;
using Telsarel.Tests.Communication;
using Xunit;

namespace Telsarel.Tests.Identity
{
    /// <summary>
    /// The SSO operations AuthenticationClient calls, as Fortress serves them. ServiceHost dispatches
    /// by operation name to the service class, so only those operations are here. ann has no session;
    /// bob has one, which a sign-in replaces by its session token.
    /// </summary>
    public class SsoService
    {
        public const string Password = "secret";
        public const string AnnTokenText = "0b3f6a52-1c1e-4b8e-9a55-3a1f6f0e2a11";
        public static readonly Guid AnnToken = new Guid(AnnTokenText);
        public static readonly Guid BobToken = new Guid("6e0c2f44-8d5b-4f0a-b7a1-9c3d2e1f0b22");
        private static readonly Guid BobSession = new Guid("c2a7e1d0-4b3f-4a6e-8f19-5d0e7c6b3a33");
        /// <summary>
        /// ann is user 1 and bob is user 2, and each id maps to one access token. GetUserToken
        /// refuses a name that is not listed.
        /// </summary>
        private static readonly Dictionary<string, int> UserIds = new Dictionary<string, int> { { "ann", 1 }, { "bob", 2 } };
        private static readonly Dictionary<int, Guid> AccessTokens = new Dictionary<int, Guid> { { 1, AnnToken }, { 2, BobToken } };

        [Authentication(allowAnonymous: true)]
        public UserToken GetUserToken(string username)
        {
            if (!UserIds.TryGetValue(username, out var userId))
            {
                throw Refused("Unknown user.");
            }
            return new UserToken { UserId = userId };
        }

        [Authentication(allowAnonymous: true)]
        public AuthorizationToken CreateAuthorizationToken(int userId, int applicationId, char[] password = null, Guid? sessionToken = null)
        {
            // && binds tighter than ||, so the call is refused in two cases. One is no session
            // token with a wrong password. The other is a session token that is not from user 2 or
            // differs from BobSession.
            if (sessionToken == null && new string(password ?? new char[0]) != Password || sessionToken != null && (userId != 2 || sessionToken != BobSession))
            {
                throw Refused("Invalid login.");
            }
            // bob's correct password returns his existing session instead of a code. A code only
            // comes from a second call that carries that session token.
            if (userId == 2 && sessionToken == null)
            {
                return new AuthorizationToken { SessionToken = BobSession.ToString() };
            }
            // The user id goes into the Guid's first field, so for bob, 2 gives
            // 00000002-0000-0000-0000-000000000000, which CreateAccessToken reads back.
            return new AuthorizationToken { AuthenticationCode = new Guid(userId, 0, 0, new byte[8]).ToString() };
        }

        [Authentication(allowAnonymous: true)]
        public AccessToken CreateAccessToken(AccessTokenRequest accessTokenRequest)
        {
            // ToByteArray writes that first field little-endian into bytes 0 to 3, so ToInt32 on a
            // little-endian machine reads 2 and picks BobToken. An id missing from AccessTokens
            // throws KeyNotFoundException.
            var userId = BitConverter.ToInt32(accessTokenRequest.AuthenticationCode.ToByteArray(), 0);
            return new AccessToken { Token = AccessTokens[userId].ToString(), ApplicationId = accessTokenRequest.ApplicationId };
        }

        internal static FaultException<ServiceFault> Refused(string message)
        {
            return new FaultException<ServiceFault>(new ServiceFault { Type = FaultType.Authentication, Message = message });
        }
    }

    /// <summary>
    /// The ISecurityService_Deprecated operations AuthorizationClient calls. ann (1) is a standard user,
    /// 7 an ephemeral one; both may deposit cash (cash.deposit) at business entity 10, neither may refund.
    /// </summary>
    public class SecurityService
    {
        public const string EphemeralToken = "9a4d3c2b-1e0f-4d6c-8b7a-6f5e4d3c2b44";

        [Authentication(allowAnonymous: true)]
        public User validateStandardUserAccessToken(string accessToken, bool isExpiredPasswordAllowed = false)
        {
            // Only ann's access token validates as a standard user.
            if (accessToken != SsoService.AnnToken.ToString())
            {
                throw SsoService.Refused("Unknown access token.");
            }
            return new User { Id = 1, Username = "ann", UserType = UserType.Standard };
        }

        [Authentication(allowAnonymous: true)]
        public EphemeralUser validateEphemeralUserAccessToken(Guid accessToken)
        {
            return accessToken == new Guid(EphemeralToken) ? new EphemeralUser { Id = 7 } : null;
        }

        [Authentication(allowAnonymous: true)]
        public void extendAccess(string accessToken)
        {
        }

        [Authentication(allowAnonymous: true)]
        public bool validateStandardUserOrganizationPermission(int userId, int organizationId, string permissionKey, string permissionLevel)
        {
            return userId == 1 && IsGranted(organizationId, permissionKey, permissionLevel);
        }

        [Authentication(allowAnonymous: true)]
        public bool validateEphemeralUserOrganizationPermission(int userId, int organizationId, string permissionKey, string permissionLevel)
        {
            return userId == 7 && IsGranted(organizationId, permissionKey, permissionLevel);
        }

        private static bool IsGranted(int organizationId, string permissionKey, string permissionLevel)
        {
            // Deposit succeeding with the "cash.deposit" attribute shows the text arrives as key
            // "cash" and level "deposit". Only business entity 10 grants it, and no refund level
            // is ever granted.
            return organizationId == CashDrawer.BusinessEntityId && permissionKey == "cash" && permissionLevel == "deposit";
        }
    }

    public interface ICashDrawer
    {
        string Deposit(int amount);

        string Refund(int amount);
    }

    /// <summary>
    /// A service guarded the way services hosted with ServiceHost use Telsarel.Identity: the host's
    /// authentication method checks the caller's token and the operation's required permissions.
    /// </summary>
    public class CashDrawer : ICashDrawer
    {
        public const int BusinessEntityId = 10;

        /// <summary>
        /// The host calls IsCallerAuthorized before the operation runs, and a false result reaches
        /// the caller as an Authentication fault.
        /// </summary>
        [Authentication(nameof(IsCallerAuthorized))]
        [Authorization("cash.deposit")]
        public string Deposit(int amount)
        {
            // CurrentUserType and CurrentUserId come from the token validation done in
            // IsCallerAuthorized. That gives "Standard user 1" for ann and "Ephemeral user 7" for
            // the ephemeral token.
            var authorization = AuthorizationClient.Instance;
            return $"{authorization.CurrentUserType} user {authorization.CurrentUserId} deposited {amount}";
        }

        /// <summary>
        /// ann holds cash.deposit yet is refused a refund, so each listed permission has to be
        /// granted.
        /// </summary>
        [Authentication(nameof(IsCallerAuthorized))]
        [Authorization("cash.deposit", "cash.refund")]
        public string Refund(int amount)
        {
            return $"refunded {amount}";
        }

        public bool IsCallerAuthorized()
        {
            // IsUserValid checks the current token through SecurityService, then AuthorizeUser
            // checks the operation's permissions at business entity 10.
            return AuthorizationClient.Instance.IsUserValid() && AuthorizationClient.Instance.AuthorizeUser(BusinessEntityId);
        }
    }

    /// <summary>
    /// The requestor handed to Telsarel.Identity's Configuration (App.config sets UseUserProvidedRequestor:
    /// Mono cannot change appSettings at run time, so the requestor Configuration would build itself could
    /// only take a fixed port), the services hosted with ServiceHost on it, and a proxy to the cash drawer.
    /// </summary>
    public sealed class FortressHostFixture : IDisposable
    {
        private readonly ServiceHost<SsoService> _sso;
        private readonly ServiceHost<SecurityService> _security;
        private readonly ServiceHost<CashDrawer> _cashDrawer;
        public readonly ICashDrawer CashDrawer;

        public FortressHostFixture()
        {
            SigningCertificate.Install();
            // The port comes from a throwaway listener, so the requestor needs no fixed port.
            var port = LoopbackHttpServer.FreePort().ToString();
            // The requestor must handle the message types Configuration requires plus ICashDrawer,
            // the type the proxy sends.
            var messageTypes = new List<string>(Configuration.RequiredRequestorMessageTypes) { nameof(ICashDrawer) };
            var requestor = new RequestorEndpoint("127.0.0.1", port, messageTypes, "Telsarel.Identity Requestor");
            var connected = new ConcurrentDictionary<string, bool>();
            // Each proxy connection marks its message type, and the wait below checks these marks
            // off.
            requestor.ProxyConnected += (s, a) => connected[a.HandledMessageType] = true;
            requestor.Listen(Configuration.CHECK_INTERVAL_MILLISECONDS);
            // Set before any client call, since the clients send through the requestor registered
            // here.
            Configuration.Requestor = requestor;

            var addresses = new List<Uri> { new Uri("tcp://" + requestor.Address + ":" + requestor.Port) };
            _sso = new ServiceHost<SsoService>(typeof(ISsoService), addresses, null, "SsoService", "1.0.0");
            _security = new ServiceHost<SecurityService>(typeof(ISecurityService_Deprecated), addresses, null, "SecurityService", "1.0.0");
            _cashDrawer = new ServiceHost<CashDrawer>(typeof(ICashDrawer), addresses, null, "CashDrawer", "1.0.0");
            _sso.Open();
            _security.Open();
            _cashDrawer.Open();
            // The clients wait up to Configuration.MAX_WAIT_TIME themselves; the key exchange may take longer under Mono.
            // Waits on the connect events: CanSend reads the balancers without their lock while the hosts connect.
            SpinWait.SpinUntil(() => messageTypes.TrueForAll(connected.ContainsKey), 30000);
            // The proxy goes through the same requestor, so each Deposit or Refund travels to the
            // CashDrawer host.
            CashDrawer = new ServiceProxyFactory(requestor).CreateProxy<ICashDrawer>();
        }

        public void Dispose()
        {
            _sso.Close();
            _security.Close();
            _cashDrawer.Close();
            // Shutdown is waited for at most 10 seconds, so a stuck requestor cannot hold up
            // disposal.
            Task.WhenAny(Configuration.Requestor.ShutdownAsync(), Task.Delay(10000)).Wait();
        }
    }

    /// <summary>
    /// xUnit builds one FortressHostFixture for all tests in this class. Tests across the assembly
    /// run one at a time, which the static auth token relies on.
    /// </summary>
    public class IdentityClientTests : IClassFixture<FortressHostFixture>
    {
        private readonly ICashDrawer _cashDrawer;

        public IdentityClientTests(FortressHostFixture hosted)
        {
            _cashDrawer = hosted.CashDrawer;
        }

        [Fact]
        public void Signed_in_user_passes_the_hosted_services_token_and_permission_checks()
        {
            var token = AuthenticationClient.Instance.Authenticate("ann", SsoService.Password.ToCharArray());
            Assert.Equal(SsoService.AnnToken, token);

            // SetAuthToken stores the token for the calls that follow, which is why each test sets
            // its own before calling.
            AuthenticationClient.SetAuthToken(token);
            Assert.Equal("Standard user 1 deposited 5", _cashDrawer.Deposit(5));
        }

        [Fact]
        public void Sign_in_is_refused_for_a_wrong_password_and_for_a_kept_session_unless_replaced()
        {
            var client = AuthenticationClient.Instance;

            var wrong = Assert.Throws<AuthenticationException>(() => client.Authenticate("ann", "wrong".ToCharArray()));
            // The service fault arrives as the InnerException of the client's
            // AuthenticationException.
            Assert.Equal(FaultType.Authentication, Assert.IsType<FaultException<ServiceFault>>(wrong.InnerException).Detail.Type);

            var kept = Assert.Throws<AuthenticationException>(() => client.Authenticate("bob", SsoService.Password.ToCharArray(), overrideExistingSessions: false));
            // With overrideExistingSessions false, the client will not replace bob's session and
            // wraps an InvalidOperationException instead.
            Assert.IsType<InvalidOperationException>(kept.InnerException);

            // By default the client resends bob's session token, which CreateAuthorizationToken
            // accepts, and the sign-in ends with BobToken.
            Assert.Equal(SsoService.BobToken, client.Authenticate("bob", SsoService.Password.ToCharArray()));
        }

        /// <summary>
        /// The ephemeral token may deposit. ann is valid but lacks cash.refund, so her refund is
        /// refused. An unknown token is refused a deposit.
        /// </summary>
        [Theory]
        [InlineData(SecurityService.EphemeralToken, false, "Ephemeral user 7 deposited 5")]
        [InlineData(SsoService.AnnTokenText, true, null)]
        [InlineData("5f1e2d3c-0000-4000-8000-000000000000", false, null)]
        public void Host_admits_an_ephemeral_token_and_refuses_an_unknown_token_or_a_missing_permission(string token, bool refund, string expected)
        {
            AuthenticationClient.SetAuthToken(new Guid(token));
            Func<string> call = () => refund ? _cashDrawer.Refund(5) : _cashDrawer.Deposit(5);

            if (expected != null)
            {
                Assert.Equal(expected, call());
            }
            else
            {
                // A missing permission and an unknown token both surface as
                // FaultType.Authentication, not Access.
                Assert.Equal(FaultType.Authentication, Assert.Throws<FaultException<ServiceFault>>(call).Detail.Type);
            }
        }
    }
}
