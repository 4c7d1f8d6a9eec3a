/*
 * Contract exposing an SSO service and an Authenticate call that returns a Guid; by default
 * applicationId is 1 and existing sessions are overridden.
 */
using System;
using Telsarel.Fortress.Libraries.Contracts;

namespace Telsarel.Identity
{
    public interface IAuthenticationClient
    {
        #region Public Properties

        ISsoService SSOService { get; }

        #endregion Public Properties

        #region Methods

        Guid Authenticate(string user, char[] password, int applicationId = 1, bool overrideExistingSessions = true);

        #endregion Methods
    }
}
