/*
 * Class-level fallback read by AuthenticationHandler when a method has no AuthenticationAttribute;
 * omitting the argument means Deny.
 */
using System;

namespace Telsarel.Communication.Hosting.Security
{
    [AttributeUsage(AttributeTargets.Class)]
    internal class DefaultAuthorizationAttribute : Attribute
    {
        public Authorization DefaultAuthorization { get; private set; }

        public DefaultAuthorizationAttribute(Authorization authDefault = Authorization.Deny)
        {
            DefaultAuthorization = authDefault;
        }
    }
}
