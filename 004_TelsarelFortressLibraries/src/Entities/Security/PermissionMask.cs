using System.Reflection;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security {
    /// <summary>
    /// Represents a Permission Mask object.
    /// </summary>
    public class PermissionMask {
        /// <summary>
        /// A single static logger is shared by every instance.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets or sets the application group identifier.
        /// </summary>
        /// <value>
        /// The application group identifier.
        /// </value>
        public int ApplicationGroupId { get; set; }

        /// <summary>
        /// Gets or sets the permission identifier.
        /// </summary>
        /// <value>
        /// The permission identifier.
        /// </value>
        public int PermissionId { get; set; }

        /// <summary>
        /// Gets or sets the level mask.
        /// </summary>
        /// <value>
        /// The level mask.
        /// </value>
        public byte LevelMask { get; set; }

        /// <summary>
        /// Gets or sets the be list.
        /// </summary>
        /// <value>
        /// The be list.
        /// </value>
        public int[] BEList { get; set; }

        /// <summary>
        /// Gets or sets the Role Business Entity identifiers.
        /// </summary>
        /// <value>
        /// The Role Business Entity identifiers.
        /// </value>
        public int[] RoleBusinessEntityIds { get; set; }

        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        public int UserId { get; set; }

        /// <summary>
        /// The view permission flag.
        /// </summary>
        public const int VIEW_FLAG = 16;

        /// <summary>
        /// The edit permission flag.
        /// </summary>
        public const int EDIT_FLAG = 8;

        /// <summary>
        /// The delete permission flag.
        /// </summary>
        public const int DELETE_FLAG = 4;

        /// <summary>
        /// The enabled permission flag.
        /// </summary>
        public const int ENABLED_FLAG = 2;

        /// <summary>
        /// The grant permission flag.
        /// </summary>
        public const int GRANT_FLAG = 1;

        /// <summary>
        /// Determines if view permission is present.
        /// </summary>
        /// <returns>Whether view permission is present.</returns>
        public bool HasView() {
            // The check avoids boxing arguments when debug logging is off.
            if (Logger.IsDebugEnabled) {
                Logger.Debug("LevelMask: {0}, Flag: {1}, Bitwise &: {2}",
                            LevelMask, VIEW_FLAG, (LevelMask & VIEW_FLAG));
            }

            // A nonzero AND means the bit is set, since each flag is one bit.
            return (LevelMask & VIEW_FLAG) > 0;
        }

        /// <summary>
        /// Determines if edit permission is present.
        /// </summary>
        /// <returns>Whether edit permission is present.</returns>
        public bool HasEdit() {
            if (Logger.IsDebugEnabled) {
                Logger.Debug("LevelMask: {0}, Flag: {1}, Bitwise &: {2}",
                            LevelMask, EDIT_FLAG, (LevelMask & EDIT_FLAG));
            }

            return (LevelMask & EDIT_FLAG) > 0;
        }

        /// <summary>
        /// Determines if delete permission is present.
        /// </summary>
        /// <returns>Whether delete permission is present.</returns>
        public bool HasDelete() {
            if (Logger.IsDebugEnabled) {
                Logger.Debug("LevelMask: {0}, Flag: {1}, Bitwise &: {2}",
                            LevelMask, DELETE_FLAG, (LevelMask & DELETE_FLAG));
            }

            return (LevelMask & DELETE_FLAG) > 0;
        }

        /// <summary>
        /// Determines if enabled permission is present.
        /// </summary>
        /// <returns>Whether enabled is present</returns>
        public bool HasEnabled() {
            if (Logger.IsDebugEnabled) {
                Logger.Debug("LevelMask: {0}, Flag: {1}, Bitwise &: {2}",
                            LevelMask, ENABLED_FLAG, (LevelMask & ENABLED_FLAG));
            }

            return (LevelMask & ENABLED_FLAG) > 0;
        }

        /// <summary>
        /// Determines if grant permission is present.
        /// </summary>
        /// <returns>Whether grant is present</returns>
        public bool HasGrant() {
            if (Logger.IsDebugEnabled) {
                Logger.Debug("LevelMask: {0}, Flag: {1}, Bitwise &: {2}",
                            LevelMask, GRANT_FLAG, (LevelMask & GRANT_FLAG));
            }

            return (LevelMask & GRANT_FLAG) > 0;
        }
    }
}
