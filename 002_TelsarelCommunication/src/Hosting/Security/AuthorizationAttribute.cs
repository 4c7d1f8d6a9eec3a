/*
 * Carries serialized permission tokens for a method; AuthenticationHandler turns them into
 * Permission objects through GetRequiredPermissions and stores them on the current context.
 */
using System;
using System.Collections.Generic;
using Telsarel.Libraries.Security;

namespace Telsarel.Communication.Hosting.Security
{
    [AttributeUsage(AttributeTargets.Method)]
    public class AuthorizationAttribute : Attribute
    {
        public string[] PermissionKeyLevelTokens { get; private set; }

        /// <summary>
        /// At least one token is required, checked when reflection constructs the attribute.
        /// </summary>
        public AuthorizationAttribute(params string[] permissionKeyLevelTokens)
        {
            if (permissionKeyLevelTokens == null || permissionKeyLevelTokens.Length == 0)
            {
                throw new InvalidOperationException("No permissions have been specified.");
            }

            PermissionKeyLevelTokens = permissionKeyLevelTokens;
        }

        /// <summary>
        /// Tokens for which Permission.Deserialize returns null are dropped without notice, so the
        /// list can be shorter than the tokens, or empty.
        /// </summary>
        public List<Permission> GetRequiredPermissions()
        {
            var requiredPermissions = new List<Permission>();
            foreach (var s in PermissionKeyLevelTokens)
            {
                var deserializedPermission = Permission.Deserialize(s);
                if (deserializedPermission != null)
                {
                    requiredPermissions.Add((Permission)deserializedPermission);
                }
            }

            return requiredPermissions;
        }
    }
}
