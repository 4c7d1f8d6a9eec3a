/*
 * Converts a string to a defined member of enum T, or throws ArgumentException.
 */
using System;

namespace Telsarel.Libraries.Utilities {
    public static class EnumExtensions {

        public static T Parse<T>(this string value) where T : struct, IConvertible {
            if (typeof(T).IsEnum == false) {
                throw new ArgumentException($"{typeof(T)} must be an enumerated type.");
            }

            // TryParse is case-sensitive here and also accepts numeric text such as "99", so the
            // IsDefined check below rejects numbers and combinations with no matching member.
            if (Enum.TryParse(value, out T result) == false) {
                throw new ArgumentException($"{value} must be a valid {typeof(T)}.", "value");
            }

            if (Enum.IsDefined(typeof(T), result) == false) {
                throw new ArgumentException($"{value} must be a valid {typeof(T)}.", "value");
            }

            return result;

        }

    }
}
