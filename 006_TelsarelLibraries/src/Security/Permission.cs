/*
 * Represents a permission as a key and a level, and converts it to and from one dot-joined token
 * such as "Orders.Read". AsPermissionKeyLevelToken and ToString build that token, and Deserialize
 * parses it back.
 */
using System;
namespace Telsarel.Libraries.Security
{
    [Serializable]
    public struct Permission
    {
        public string Key;
        public string Level;
        /// <summary>
        /// Joins Key and Level with a dot, for example Key "Orders" and Level "Read" give
        /// "Orders.Read".
        /// </summary>
        public string AsPermissionKeyLevelToken()
        {
            return Key + "." + Level;
        }

        public Permission CreatePermission(string permissionKey, string permissionLevel)
        {

            // Null, empty and whitespace-only inputs all throw here instead of producing a
            // permission.
            if (string.IsNullOrWhiteSpace(permissionKey) || string.IsNullOrWhiteSpace(permissionLevel))
            {
                throw new InvalidOperationException("Both permissionKey and permissionLevel must be non-whitespace strings.");
            }

            return
                new Permission()
                {
                    Key = permissionKey,
                    Level = permissionLevel
                };
        }

        /// <summary>
        /// Returns null for blank input, and for any token that splits into other than exactly two
        /// parts.
        /// </summary>
        public static Permission? Deserialize(string permissionKeyLevelToken)
        {
            if (string.IsNullOrWhiteSpace(permissionKeyLevelToken))
            {
                return null;
            }

            string[] components = permissionKeyLevelToken.Split(".".ToCharArray());

            // "a.b.c" gives three parts and so null. "a." gives two parts, so it yields Level ""
            // because the split keeps empty entries.
            if (components.Length == 2)
            {
                return
                    new Permission()
                    {
                        Key = components[0],
                        Level = components[1]
                    };
            }
            else
            {
                return null;
            }
        }

        public override string ToString()
        {
            return this.AsPermissionKeyLevelToken();
        }
    }
}
