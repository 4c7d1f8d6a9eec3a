/*
 * Startup telemetry holding the service version, start time and two lists of setting name-value
 * pairs. ToString renders these, with the inherited identity fields, as key=value lines grouped
 * under section prefixes, then percent-escapes the whole text. Setting names have their dots
 * turned into colons, and application settings starting with "Bayonet:" are skipped so they are
 * not listed twice.
 */
using Telsarel.Communication.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telsarel.Communication.Telemetry.Messages
{
    public class StartupMessage : TelemetryMessage
    {
        /// <summary>
        /// Used together so a name such as "Logging.Level" is written as "Logging:Level".
        /// </summary>
        internal const string SECTION_DELIMITER = ".";
        internal const string SETTING_NAME_DELIMITER = ":";

        public string ServiceVersion { get; set; }
        public DateTime ApplicationStartTime { get; set; }
        public List<Tuple<string, string>> ApplicationSettings { get; set; }
        public List<Tuple<string, string>> BayonetRuntimeSettings { get; set; }

        /// <summary>
        /// Both lists start empty, so ToString works even if no settings were added.
        /// </summary>
        public StartupMessage()
        {
            ApplicationSettings = new List<Tuple<string, string>>();
            BayonetRuntimeSettings = new List<Tuple<string, string>>();
        }

        public string ToString(bool includeBayonetRuntimeSettings = true, bool includeApplicationSettings = true)
        {
            var sb = new StringBuilder();
            var prefix = "BayonetInfo.";
            sb.AppendLine($"{prefix}BayonetVersion={BayonetVersion}");
            sb.AppendLine($"{prefix}ServerName={ServerName}");
            sb.AppendLine($"{prefix}ServiceName={ServiceName}");

            prefix = "ApplicationInfo.";
            sb.AppendLine($"{prefix}ServiceVersion={ServiceVersion}");
            sb.AppendLine($"{prefix}ApplicationStartTime={ApplicationStartTime}");

            if (includeBayonetRuntimeSettings)
            {
                prefix = "BayonetRuntimeSettings.";
                foreach (var kv in BayonetRuntimeSettings)
                {
                    // A null setting name in any pair makes Replace throw here.
                    sb.AppendLine($"{prefix}{kv.Item1.Replace(SECTION_DELIMITER, SETTING_NAME_DELIMITER)}={kv.Item2}");
                }
            }

            if (includeApplicationSettings)
            {
                prefix = "ApplicationSettings.";

                foreach (var kv in ApplicationSettings)
                {
                    // The match is case-sensitive and checked before the dot-to-colon rewrite, so
                    // "Bayonet.X" is still written out.
                    if (kv.Item1.StartsWith("Bayonet:"))
                    {
                        // skip because Bayonet: settings are already added from BayonetRuntimeSettings
                        continue;
                    }

                    sb.AppendLine($"{prefix}{kv.Item1.Replace(SECTION_DELIMITER, SETTING_NAME_DELIMITER)}={kv.Item2}");
                }
            }

            // Newlines from AppendLine are escaped too, so the result is one single-line string.
            return Uri.EscapeDataString(sb.ToString());
        }
    }
}
