/*
 * Defines the installer's command-line switches as "--"-prefixed static strings and collects them
 * by reflection, so a new field named with the ArgKey prefix appears in AllKeys without further
 * changes.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Telsarel.Services.Welbetor.Installer
{
    public static class CliArgKeys
    {
        public static string[] AllKeys()
        {
            // Only public static fields declared here are scanned, so private ArgPrefix is
            // skipped, and FieldNamePrefix is skipped because its name lacks the prefix.
            return typeof(CliArgKeys)
                .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(p => p.Name.StartsWith(FieldNamePrefix))
                .Select(field => (string)field.GetValue(null))
                .ToArray(); ;
        }

        private const string ArgPrefix = "--";
        /// <summary>
        /// A key field renamed away from this prefix silently drops out of AllKeys.
        /// </summary>
        public const string FieldNamePrefix = "ArgKey";
        public static readonly string ArgKeyHelpShort = ArgPrefix + "help";
        public static readonly string ArgKeyHelpLong = ArgPrefix + "h";
        public static readonly string ArgKeyVerbose = ArgPrefix + "verbose";
        public static readonly string ArgKeyInstallLog = ArgPrefix + "install-log";
        public static readonly string ArgKeyAuthCode = ArgPrefix + "auth-code";
        public static readonly string ArgKeyOrganizationUnit = ArgPrefix + "ou";
        public static readonly string ArgKeyInstallationId = ArgPrefix + "installation-id";
    }
}
