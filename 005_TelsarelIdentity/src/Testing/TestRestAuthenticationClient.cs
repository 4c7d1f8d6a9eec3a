using System;
using Telsarel.Identity.Rest;

namespace Telsarel.Identity.Testing
{
    /// <summary>
    /// This is a sample class of what a test version of the IRestClient would be. Since we have no way of currently manipulating
    /// the values for UserName and such, this methodology doesn't exactly work.
    /// </summary>
    public class TestRestAuthenticationClient : IRestClient
    {
        public Guid AccessToken
        {
            get; set;
        }

        public string AccountApiBaseUri
        {
            get { return "http://just.empty.com"; }
            set { }
        }

        public int ApplicationId
        {
            get; set;
        }

        public bool IsLoggedIn
        {
            get; set;
        }

        public string SsoApiBaseUri
        {
            get { return "http://just.empty.com"; }
            set { }
        }

        public void LogIn(string username, char[] password, bool overrideExistingSessions = true)
        {
        }

        public void LogInWithAccessToken(Guid accessToken)
        {
        }

        public void LogInWithAuthCode(Guid authCode, int applicationId)
        {
        }

        public void LogOut()
        {
        }
    }
}
