/*
 * Holds the command-line option names as public static strings, each built from a shared "--"
 * prefix, with many options in a short and long spelling. AllKeys collects them by reflection
 * rather than from a hand-kept list. Any new public static string field whose name starts with
 * "ArgKey" is therefore included without further edits.
 */
using System.Linq;
using System.Reflection;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    public static class CliArgKeys
    {
        /// <summary>
        /// Private, so the Public binding flag in AllKeys keeps the bare prefix out of the key
        /// list.
        /// </summary>
        private const string ArgPrefix = "--";

        /// <summary>
        /// For example, this value is "--verbose".
        /// </summary>
        public static readonly string ArgKeyVerbose = ArgPrefix + "verbose";
        public static readonly string ArgKeyHelpShort = ArgPrefix + "h";
        public static readonly string ArgKeyHelp = ArgPrefix + "help";

        public static readonly string ArgKeyUtgDownloadUri = ArgPrefix + "utg-setup-uri";

        /// <summary>
        /// Short and long spellings such as "--vid" and "--verification-id" are independent fields,
        /// and nothing here links a pair. AllKeys returns both as separate entries.
        /// </summary>
        public static readonly string ArgKeyVerificationIdShort = ArgPrefix + "vid";
        public static readonly string ArgKeyVerificationId = ArgPrefix + "verification-id";
        public static readonly string ArgKeyFileIdShort = ArgPrefix + "fid";
        public static readonly string ArgKeyFileId = ArgPrefix + "file-id";

        public static readonly string ArgKeyMerchantDescriptionShort = ArgPrefix + "m";
        public static readonly string ArgKeyMerchantDescription = ArgPrefix + "merchant-description";

        public static readonly string ArgKeyLocationShort = ArgPrefix + "loc";
        public static readonly string ArgKeyLocation = ArgPrefix + "location";

        public static readonly string ArgKeyLane = ArgPrefix + "lane";

        public static readonly string ArgKeySourceSerialShort = ArgPrefix + "ss";
        public static readonly string ArgKeySourceSerial = ArgPrefix + "source-serial";

        public static readonly string ArgKeyDeviceApiTidShort = ArgPrefix + "dev-tid";
        public static readonly string ArgKeyDeviceApiTid = ArgPrefix + "device-api-tid";
        public static readonly string ArgKeyDeviceComPortShort = ArgPrefix + "dev-port";
        public static readonly string ArgKeyDeviceComPort = ArgPrefix + "device-com-port";

        public static readonly string ArgKeyUpgradeAgent = ArgPrefix + "upgrade-agent";
        public static readonly string ArgKeyAgentDownloadUri = ArgPrefix + "agent-download-uri";
        public static readonly string ArgKeyAgentInstallLocation = ArgPrefix + "agent-install-location";

        public static readonly string ArgKeyAccessToken = ArgPrefix + "access-token";

        public static readonly string ArgKeyAgentUserName = ArgPrefix + "agent-user";
        public static readonly string ArgKeyAgentPassword = ArgPrefix + "agent-password";

        public static readonly string ArgKeyBusinessEntityId = ArgPrefix + "business-entity-id";
        public static readonly string ArgKeyMachinePermanentId = ArgPrefix + "machine-permanent-id";
        public static readonly string ArgKeyTaskId = ArgPrefix + "task-id";

        /// <summary>
        /// This name does not start with "ArgKey", so AllKeys skips this constant even though it is
        /// public and static.
        /// </summary>
        public const string FieldNamePrefix = "ArgKey";
        /// <summary>
        /// Each matching field is read with GetValue(null), which works because the fields are
        /// static, and is then cast to string. A public static field with the prefix but a
        /// non-string type would throw here. GetFields does not promise declaration order, so
        /// callers should not depend on the order of the array.
        /// </summary>
        public static string[] AllKeys() => typeof(CliArgKeys).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                                                              .Where(p => p.Name.StartsWith(FieldNamePrefix))
                                                              .Select(field => (string)field.GetValue(null))
                                                              .ToArray();
    }
}
