using Telsarel.Fortress.Libraries.Entities.Sso;
using System.ServiceModel;
using System.ServiceModel.Web;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Communication.Hosting.Rest;

namespace Telsarel.Fortress.Libraries.Contracts {
    [ServiceContract]
    public interface ISsoService {
        /// <summary>
        /// Gets the user token by username.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/usertokens?username={username}")]
        UserToken GetUserToken(string username);

        /// <summary>
        /// Create a new authorization token using password and given session token as reference.
        /// </summary>
        AuthorizationToken CreateAuthorizationToken(int userId, int applicationId, char[] password = null, System.Guid? sessionToken = null);

        /// <summary>
        /// Creates a new authorization token using password or session token based on values supplied in the AuthorizationTokenRequest.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/authorizationtokens")]
        AuthorizationToken CreateAuthorizationTokenFromRequest(AuthorizationTokenRequest authorizationTokenRequest);

        /// <summary>
        /// Retrieves a authorization token using session token as reference.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/authorizationtokens?sessiontoken={sessionToken}&applicationId={applicationId}")]
        AuthorizationToken GetAuthorizationToken(System.Guid sessionToken, int applicationId);

        /// <summary>
        /// Creates a new access token using authorization token as reference.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/accesstokens")]
        AccessToken CreateAccessToken(AccessTokenRequest accessTokenRequest);

        /// <summary>
        /// Retrieves the details of the access token based on the given access token.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/accesstokens/{accessToken}")]
        AccessToken GetAccessToken(string accessToken);

        /// <summary>
        /// Deletes a session token.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "api/sessiontokens/{sessionToken}")]
        void DeleteSessionToken(string sessionToken);

        /// <summary>
        /// Creates the Forgot Username Request
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/forgotusernamerequests", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        bool CreateForgotUsernameRequest(string email, int clientId);

        /// <summary>
        /// Creates the Forgot Password Request
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/forgotpasswordrequests", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        bool CreateForgotPasswordRequest(string username, string email, int clientId);

        /// <summary>
        /// Gets the Provisioned Business Entity Theme By Domain
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentitythemes?clientId={clientId}&domain={domain}")]
        BusinessEntityTheme GetProvisionedBusinessEntityThemeByDomain(int clientId, string domain);

        /// <summary>
        /// Queries a specific Business Entity given a Client ID and FQDN. If the Business Entity is not found at the specified level, it will continue looking at levels above it until it finds that Client ID's root business entity.
        /// </summary>
        /// <param name="clientId">The ID of the client whose business entity tree is to be queried.</param>
        /// <param name="fullDomain">Full Domain to find the specified business entity in the client business entity tree.</param>
        /// <returns>The SSO Panels Settings that are defined on the specified tenant and their parent entities.</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/ssopanels?clientId={clientId}&fullDomain={fullDomain}")]
        SsoPanelsSettingsResponse GetProvisionedBusinessEntitySsoPanels(int clientId, string fullDomain);

        /// <summary>
        /// Queries a specific Business Entity given a Client ID and FQDN. If the Business Entity is not found at the specified level, it will continue looking at levels above it until it finds that Client ID's root business entity.
        /// </summary>
        /// <param name="clientId">The ID of the client whose business entity tree is to be queried.</param>
        /// <param name="fullDomain">Full Domain to find the specified business entity in the client business entity tree.</param>
        /// <returns>Single Sign-On Redirect Uri.</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/redirecturi?clientId={clientId}&fullDomain={fullDomain}")]
        string GetRedirectUriByDomain(int clientId, string fullDomain);

        /// <summary>
        /// Queries a specific user business entity given a Client ID and userid. eg: x -> level1 -> level2 -> level3 -> level4, if level-3 user logged in, it will fetch its only level3 redirectUri, the same way for level1,2,4.
        /// </summary>
        /// <param name="clientId">The ID of the client whose business entity tree is to be queried.</param>
        /// <param name="userId">user id to find the specified business entity in the client business entity tree.</param>
        /// <returns>Single Sign-On Redirect Uri.</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/userredirecturi?clientId={clientId}&userId={userId}")]
        string GetRedirectUriByUserAndClientId(int clientId, int userId);

        /// <summary>
        /// Gets the specific Business Entity Single Sign-On General Settings given a Client ID and FQDN. If the Business Entity is not found at the specified level, it will continue looking at levels above it until it finds that Client ID's root business entity.
        /// </summary>
        /// <param name="clientId">The ID of the client whose business entity tree is to be queried.</param>
        /// <param name="domain">Full Domain to find the specified business entity in the client business entity tree.</param>
        /// <returns>The Business Entity Single Sign-On General Settings with its parent Client and parent entities data.</returns>

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/singlesignongeneralsettings?clientId={clientId}&domain={domain}")]
        SingleSignOnGeneralSettings GetProvisionedSingleSignOnGeneralSettingsByDomain(int clientId, string domain);

        /// <summary>
        /// Gets a Password Settings Entity
        /// </summary>
        /// <param name="businessEntityId">Business Entity ID</param>
        /// <returns>A Password Settings Entity</returns>
        [OperationContract]
        PasswordSettings GetPasswordSettings(int businessEntityId);

        /// <summary>
        /// GetFile
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "/{filename}")]
        ByteResponse GetFile(string filename);

        #region WILDCARDS

        /// <summary>
        /// A template of "*" matches any path. Template matching prefers the most specific
        /// template, so literal paths such as api/accesstokens win over this one, and so does the
        /// single-segment filename pattern. Only requests that match nothing else fall through to
        /// it. Keep it last in mind when adding routes, because a new template that overlaps with
        /// an existing one for the same verb can make the host refuse to start.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "*")]
        void WildCardUriTemplate();
        #endregion

    }
}
