/*
 * Contract for a login session: three LogIn variants, by password, access token or auth code, each
 * return a Guid, and LogOut takes and returns nothing.
 */
using System;

namespace Telsarel.Services.Welbetor.Libraries.Contracts
{
    public interface IRuntimeApi
    {
        Guid CurrentAccessToken { get; }
        bool IsLoggedIn { get; }
        Guid LogIn(string username, char[] password);
        Guid LogInWithAccessToken(Guid accessToken);
        Guid LogInWithAuthCode(Guid authCode);
        void LogOut();
    }
}
