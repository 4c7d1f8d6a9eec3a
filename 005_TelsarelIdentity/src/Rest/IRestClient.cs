/*
 * Contract that RestClient implements: base URIs, application id and login state as settable
 * properties, plus log-ins by password, access token or auth code, and a log-out.
 */
using System;

namespace Telsarel.Identity.Rest
{
    public interface IRestClient
    {
        string AccountApiBaseUri { get; set; }
        string SsoApiBaseUri { get; set; }
        int ApplicationId { get; set; }
        bool IsLoggedIn { get; set; }
        Guid AccessToken { get; set; }

        #region Methods

        void LogIn(string username, char[] password, bool overrideExistingSessions = true);
        void LogInWithAccessToken(Guid accessToken);
        void LogInWithAuthCode(Guid authCode, int applicationId);
        void LogOut();

        #endregion
    }
}
