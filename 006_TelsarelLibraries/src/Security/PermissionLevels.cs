using System;

namespace Telsarel.Libraries.Security
{
    /// <summary>
    /// Contains constants for permission levels that need to be language neutral.
    /// These keys are specifically formatted for use in the database and when parsing permissions.
    /// </summary>
    public static class PermissionLevels
    {
        /// <summary>
        /// The View permission level constant.
        /// </summary>
        public const string View = "View";

        /// <summary>
        /// The Edit permission level constant.
        /// </summary>
        public const string Edit = "Edit";

        /// <summary>
        /// The Delete permission level constant.
        /// </summary>
        public const string Delete = "Delete";

        /// <summary>
        /// The Enabled permission level constant.
        /// </summary>
        public const string Enabled = "Enabled";

        /// <summary>
        /// The Grant permission level constant.
        /// </summary>
        public const string Grant = "Grant";

        /// <summary>
        /// Returns whether or not the supplied permission level is valid.
        /// </summary>
        /// <param name="permissionLevel">The permission level to check.</param>
        /// <returns>A value indicating a permission level is valid.</returns>
        public static bool IsValid(string permissionLevel)
        {
            // Only these five levels are valid. The comparison is ordinal and ignores case, so
            // "view" matches View. A null argument throws NullReferenceException because Equals is
            // called on it, and an empty string returns false. A new level constant must also be
            // added to this chain, or IsValid will reject it.
            return permissionLevel.Equals(View, StringComparison.OrdinalIgnoreCase) ||
                permissionLevel.Equals(Edit, StringComparison.OrdinalIgnoreCase) ||
                permissionLevel.Equals(Delete, StringComparison.OrdinalIgnoreCase) ||
                permissionLevel.Equals(Enabled, StringComparison.OrdinalIgnoreCase) ||
                permissionLevel.Equals(Grant, StringComparison.OrdinalIgnoreCase);
        }
    }
}
