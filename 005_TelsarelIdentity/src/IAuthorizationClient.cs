/*
 * Contract for the current user's id, name, access token and type, a security service, a validity
 * check, and two AuthorizeUser overloads: one takes only a business entity id, the other full user
 * and permission details.
 */
using System;
using Telsarel.Fortress.Libraries.Contracts;
using Telsarel.Fortress.Libraries.Entities.Enumerations;

namespace Telsarel.Identity
{
    public interface IAuthorizationClient
    {
        int CurrentUserId { get; }
        string CurrentUserName { get; }
        Guid CurrentAccessToken { get; }
        UserType CurrentUserType { get; }
        ISecurityService_Deprecated SecurityService { get; }

        bool IsUserValid();
        bool AuthorizeUser(int businessEntityId);
        bool AuthorizeUser(int userId, UserType userType, int businessEntityId, string permissionKey, string permissionLevel);
    }
}
