/*
 * Marks a service method either as open to anonymous callers or as guarded by a named method on
 * its declaring type, which AuthenticationHandler resolves through GetMethod and invokes.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Telsarel.Communication.Hosting.Security
{
    [AttributeUsage(AttributeTargets.Method)]
    public class AuthenticationAttribute : Attribute
    {
        public string MethodName { get; private set; }

        public bool AllowAnonymous { get; private set; }

        /// <summary>
        /// A non-anonymous attribute needs a method name; the check runs when reflection constructs
        /// the attribute, not when the code compiles.
        /// </summary>
        public AuthenticationAttribute(string methodName = null, bool allowAnonymous = false)
        {
            if (!allowAnonymous && string.IsNullOrWhiteSpace(methodName))
            {
                throw new InvalidOperationException("The authentication attribute was declared with AllowAnonymous = false, but the method name is null or empty. This is invalid.");
            }

            AllowAnonymous = allowAnonymous;
            MethodName = methodName;
        }

        /// <summary>
        /// Returns null for anonymous attributes. Otherwise the match must be a public,
        /// parameterless method named MethodName returning bool; zero or several matches make
        /// Single throw, rethrown with an explanatory message.
        /// </summary>
        public MethodInfo GetMethod(Type t)
        {
            if (AllowAnonymous)
            {
                return null;
            }

            var methods = t.GetMethods();
            try
            {
                return
                    methods.Where(
                        m =>
                        m.Name == MethodName && m.ReturnType == typeof(bool) &&
                        (m.GetParameters() == null || m.GetParameters().Length == 0)).Single();
            }
            catch (InvalidOperationException ex)
            {
                throw new InvalidOperationException(
                    "There was an error finding the authentication method specified. The authentication method must take no parameters and return a bool value.", ex);
            }
        }
    }
}
