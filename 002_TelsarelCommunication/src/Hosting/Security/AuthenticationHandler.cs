/*
 * Decides whether a call to a service method may proceed by reading the method's attributes in a
 * fixed order. It first stores any permissions from an AuthorizationAttribute on the current
 * BayonetOperationContext. Then, with no AuthenticationAttribute, the declaring type's
 * DefaultAuthorizationAttribute decides; an anonymous attribute grants access; otherwise the named
 * bool method is invoked on the service instance and its result decides. Exceptions are logged and
 * rethrown rather than turned into a denial.
 */
using System;
using System.Reflection;
using Telsarel.Communication.Hosting.OperationContext;
using Telsarel.Libraries.Logging;

namespace Telsarel.Communication.Hosting.Security
{
    internal class AuthenticationHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Both arguments are required; serviceInstance must be an instance of mi's declaring type,
        /// since the authentication method is looked up on that type and invoked on the instance.
        /// </summary>
        internal static bool IsAuthorized(object serviceInstance, MethodInfo mi)
        {
            if (serviceInstance == null)
            {
                throw new ArgumentNullException("serviceInstance");
            }
            if (mi == null)
            {
                throw new ArgumentNullException("mi");
            }

            try
            {
                var t = mi.DeclaringType;
                var authenticationAttribute = mi.GetCustomAttribute<AuthenticationAttribute>();
                var authorizationAttribute = mi.GetCustomAttribute<AuthorizationAttribute>();

                if (authorizationAttribute != null)
                {
                    try
                    {
                        // Permissions are stored on the current context before any allow or deny
                        // decision, so a named authentication method invoked below can read them
                        // from BayonetOperationContext.Current.
                        BayonetOperationContext.Current.RequiredPermissions = authorizationAttribute.GetRequiredPermissions();
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException(
                            "There was an error parsing permissions on the AuthorizationAttribute for this method. Therefore, we will be unable to authorize this user as requested by the method.", ex);
                    }
                }

                // Without a method-level attribute the class-level DefaultAuthorizationAttribute
                // decides; if that is missing too the call fails with an exception rather than a
                // denial.
                if (authenticationAttribute == null)
                {
                    var defaultAuthAttribute = t.GetCustomAttribute<DefaultAuthorizationAttribute>();
                    if (defaultAuthAttribute == null)
                    {
                        Logger.Error("A method was found that has no AuthenticationAttribute and no default DefaultAuthorizationAttribute class level behavior.");
                        throw new InvalidOperationException("A method was found that has no AuthenticationAttribute and no default DefaultAuthorizationAttribute class level behavior.");
                    }

                    switch (defaultAuthAttribute.DefaultAuthorization)
                    {
                        case Authorization.Deny:
                            Logger.Info("This method is configured to deny access by default in the absence of authentication settings. Access is denied.");
                            return false;

                        case Authorization.Allow:
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("This method is configured to allow access by default in the absence of authentication settings. Access is granted.");
                            }
                            return true;

                        // Any enum value other than Deny or Allow denies.
                        default:
                            Logger.Info(string.Format("An unknown Authorization behavior was found on the DefaultAuthorizationAttribute for type {0}. Denying access by default.", t.Name));
                            return false;
                    }
                }
                // Anonymous methods are allowed without consulting any token; otherwise the bool
                // cast holds because GetMethod only returns methods whose return type is bool.
                if (authenticationAttribute.AllowAnonymous)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("This method is configured to allow for anonymous access. Access is granted.");
                    }
                    return true;
                }
                else if ((bool)authenticationAttribute.GetMethod(t).Invoke(serviceInstance, null))
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Authentication succeeded. Access is granted.");
                    }
                    return true;
                }
                else
                {
                    Logger.Info("Authentication failed. Access is denied.");
                    return false;
                }
            }
            catch (InvalidOperationException ex)
            {
                // Both handlers only log and rethrow with throw;, keeping the original stack
                // trace, so errors reach the caller as exceptions instead of a false result.
                Logger.Warn("An invalid authorization exception was encountered. Denying access by default. Will throw to generate a 500 error.", ex);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Warn("An error was encountered when attempting to authenticate the caller. Denying access by default. Will throw to generate a 500 error.", ex);
                throw;
            }
        }
    }
}
