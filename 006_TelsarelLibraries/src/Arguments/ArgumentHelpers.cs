using System;

using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Types;

namespace Telsarel.Libraries.Arguments
{
    /// <summary>
    /// Guard helpers are extension methods, so a call reads as
    /// value.GuardAgainstNull(nameof(value)); the argName given becomes the exception's ParamName
    /// and is echoed in its message.
    /// </summary>
    public static class ArgumentHelpers
    {        
        /// <summary>
        /// Throws an <see cref="ArgumentNullException"/> if <see cref="T"/> is null.
        /// </summary>
        /// <typeparam name="T">The generic type whose value is being checked.</typeparam>
        /// <param name="t">The object value.</param>
        /// <param name="argName">The argument name whose value could be null.</param>
        public static void GuardAgainstNull<T>(this T t, string argName)
        {
            // For an unconstrained T this comparison is false for any non-nullable value type, so
            // the guard only ever throws for null references or an empty Nullable<T>.
            if (t == null)
                throw new ArgumentNullException(argName, $"{argName} cannot be null.");
        }

        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <see cref="string"/> is empty or null.
        /// </summary>
        /// <param name="s">The string value.</param>
        /// <param name="argName">The argument name whose value could be null.</param>
        public static void GuardAgainstNullOrEmpty(this string s, string argName)
        {
            // Throws ArgumentOutOfRangeException rather than ArgumentNullException even when s is
            // null, so callers catching ArgumentNullException will not see this case.
            if (string.IsNullOrEmpty(s))
                throw new ArgumentOutOfRangeException(argName, $"{argName} cannot be null or empty.");
        }

        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <see cref="string"/> is empty, whitespace or null.
        /// </summary>
        /// <param name="s">The string value.</param>
        /// <param name="argName">The argument name whose value could be null.</param>
        public static void GuardAgainstNullOrWhiteSpace(this string s, string argName)
        {
            // A string of only spaces, tabs or newlines fails here but passes
            // GuardAgainstNullOrEmpty.
            if (string.IsNullOrWhiteSpace(s))
                throw new ArgumentOutOfRangeException(argName, $"{argName} cannot be null, empty, or contain only whitespace.");
        }
        
        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <see cref="T"/> is less than or equal to its default value.
        /// </summary>
        /// <typeparam name="T">The generic type whose value is being checked for.</typeparam>
        /// <param name="t">The object value.</param>
        /// <param name="argName">The argument name whose value could be null.</param>
        public static void GuardAgainstLessThanOrEqualToDefault<T>(this T t, string argName) where T : System.IComparable
        {
            // Zero counts as invalid, so for an int only 1 and above pass; a null reference t
            // throws NullReferenceException before any comparison.
            if (t.CompareTo(default(T)) <= 0)
                throw new ArgumentOutOfRangeException(argName, $"The value provided is less than or equal to the default. A valid value must be provided.");
        }

        /// <summary>
        /// Converts source value to destination and throws an <see cref="ArgumentOutOfRangeException"/> if <see cref="TDestination"/> is less than or equal to its default value.
        /// </summary>
        /// <typeparam name="TDestination">The generic type whose value is being checked for.</typeparam>
        /// <param name="s">The string value.</param>
        /// <param name="argName">The argument name whose value could be null.</param>
        public static TDestination ConvertWithGuardAgainstLessThanOrEqualToDefault<TDestination>(this string s, string argName) where TDestination : IComparable
        {
            // A string that cannot be converted raises ArgumentException, not
            // ArgumentOutOfRangeException, so callers can tell bad format from bad range.
            if (!BclTypeConverter.TryConvertTo<TDestination>(s, out TDestination sourceIComparable))
                throw new ArgumentException("The argument with name: " + argName + " and value: " + s + " could not be cast to destination type " + typeof(TDestination).AssemblyQualifiedName);

            // Same rule as GuardAgainstLessThanOrEqualToDefault: "0" and "-3" both fail for int,
            // "5" returns 5.
            if (sourceIComparable.CompareTo(default(TDestination)) <= 0)
                throw new ArgumentOutOfRangeException(argName, $"The value provided is less than or equal to the default. A valid value must be provided.");

            return sourceIComparable;
        }

        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <see cref="T"/> is greater than or equal to its default value.
        /// </summary>
        /// <typeparam name="T">The generic type whose value is being checked for.</typeparam>
        /// <param name="t">The object value.</param>
        /// <param name="argName">The argument name whose value could be null.</param>
        public static void GuardAgainstGreaterThanOrEqualToDefault<T>(this T t, string argName) where T : System.IComparable
        {
            // Only values below default pass, so for int 0 fails and -1 passes.
            if (t.CompareTo(default(T)) >= 0)
                throw new ArgumentOutOfRangeException(argName, $"The value provided is greater than or equal to the default. A valid value must be provided.");
        }

        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <see cref="T"/> is less than its default value.
        /// </summary>
        /// <typeparam name="T">The generic type whose value is being checked for.</typeparam>
        /// <param name="t">The object value.</param>
        /// <param name="argName">The argument name whose value could be null.</param>
        public static void GuardAgainstLessThanDefault<T>(this T t, string argName) where T : System.IComparable
        {
            // Zero passes here, unlike GuardAgainstLessThanOrEqualToDefault; for int, 0 passes and
            // -1 fails.
            if (t.CompareTo(default(T)) < 0)
                throw new ArgumentOutOfRangeException(argName, $"The value provided is less than the default. A valid value must be provided.");
        }

        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <see cref="T"/> is greater than its default value.
        /// </summary>
        /// <typeparam name="T">The generic type whose value is being checked for.</typeparam>
        /// <param name="t">The object value.</param>
        /// <param name="argName">The argument name whose value could be null.</param>
        public static void GuardAgainstGreaterThanDefault<T>(this T t, string argName) where T : System.IComparable
        {
            // Zero and negatives pass; for int, 1 fails.
            if (t.CompareTo(default(T)) > 0)
                throw new ArgumentOutOfRangeException(argName, $"The value provided is greater than the default. A valid value must be provided.");
        }

        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <see cref="T"/> is null or equal to the <see cref="default(T)"/> value.
        /// </summary>
        /// <typeparam name="T">The generic type whose value is being checked for.</typeparam>
        /// <param name="t">The object value.</param>
        /// <param name="argName">The argument name whose value could be null.</param>
        public static void GuardAgainstNullOrDefault<T>(this T t, string argName)
        {
            // Null is tested first so Equals is never called on a null reference; for a value type
            // such as Guid, Guid.Empty fails the second check.
            if (t == null)
                throw new ArgumentNullException(argName, $"The value provided is null. A valid value must be provided.");
            else if (t.Equals(default(T)))
                throw new ArgumentOutOfRangeException(argName, $"The value provided is equal to the default({typeof(T).Name}). A valid value must be provided.");
        }

        /// <summary>
        /// Converts source type to destination and throws an <see cref="ArgumentOutOfRangeException"/> if <see cref="T"/> is null or equal to the <see cref="default(T)"/> value.
        /// </summary>
        /// <typeparam name="TDestination">The generic type whose value is being checked for. The string value is converted to it's type.</typeparam>
        /// <param name="s">The string value.</param>
        /// <param name="argName">The argument name whose value could be null.</param>
        public static TDestination ConvertWithGuardAgainstNullOrDefault<TDestination>(this string s, string argName)
        {
            // Null is rejected before conversion so it yields ArgumentNullException rather than a
            // failed-conversion ArgumentException.
            if (s == null)
                throw new ArgumentNullException(argName, $"The value provided is null. A valid value must be provided.");
            else if (!BclTypeConverter.TryConvertTo<TDestination>(s, out TDestination sourceValue))
                throw new ArgumentException("The argument with name: " + argName + " and value: " + s + " could not be cast to destination type " + typeof(TDestination).AssemblyQualifiedName);
            else if (sourceValue.Equals(default(TDestination)))
                throw new ArgumentOutOfRangeException(argName, "The value provided is equal to the default(" + typeof(TDestination).AssemblyQualifiedName + "). A valid value must be provided.");
            else
                return sourceValue;
        }

    }
}
