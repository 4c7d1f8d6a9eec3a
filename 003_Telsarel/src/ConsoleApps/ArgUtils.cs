using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Telsarel.Libraries.Logging;

namespace Telsarel.ConsoleApps
{
    /// <summary>
    /// Provides common tools for working with parsing command line args and args from other sources.
    /// </summary>
    public static class ArgUtils
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Creates an <see cref="ArgContainer"/> for the keys and values supplied.
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="originalArgs"></param>
        /// <returns></returns>
        public static ArgContainer CreateArgContainer(string[] keys, string[] originalArgs)
        {
            return new ArgContainer(ParseArgsWithKeysImpl(keys, originalArgs));
        }

        /// <summary>
        /// Parses the specified list of command line args into a dictionary of values for the specified keys.
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="originalArgs"></param>
        /// <returns></returns>
        internal static Dictionary<string, List<string>> ParseArgsWithKeysImpl(string[] keys, string[] originalArgs)
        {
            var result = new Dictionary<string, List<string>>(StringComparer.CurrentCultureIgnoreCase);

            // Duplicate keys are removed first so each key is added and parsed only once.
            keys = keys.Distinct().ToArray();
            // Args are lowered once so the membership test below ignores case; entries of the
            // result are stored under the lowered key.
            var lowerKeys = originalArgs.Select(u => u.ToLower()).ToArray();
            
            foreach (var key in keys)
            {
                var lowerKey = key.ToLower();

                if (lowerKeys.Contains(lowerKey))
                {
                    if (!result.ContainsKey(lowerKey))
                    {
                        result.Add(lowerKey, new List<string>());
                    }

                    var argumentValues = GetArgValues(lowerKey, keys, originalArgs);
                    result[lowerKey] = argumentValues;
                }
                else
                {
                    // Absent keys get an explicit null entry, which ArgContainer treats as not
                    // present.
                    result[lowerKey] = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Collects the values following every occurrence of the key until another requested key
        /// appears. For args "-a x -b y -a z" with keys -a and -b, key -a yields x and z.
        /// </summary>
        private static List<string> GetArgValues(string key, string[] keys, string[] originalArgs)
        {
            var retrieveValuesOn = false;
            var values = new List<string>();
            var lowerKey = key.ToLower();

            foreach (var arg in originalArgs)
            {
                if (arg.ToLower() == lowerKey)
                {
                    retrieveValuesOn = true;
                }
                else if (keys.Any(k => k.ToLower() == arg.ToLower()))
                {
                    retrieveValuesOn = false;
                }
                else if (retrieveValuesOn)
                {
                    // Commas and semicolons split one arg into several values. Delimiters inside
                    // double quotes are escaped first so they survive the split and are restored
                    // afterwards; the quote characters themselves are kept.
                    var values1 = EscapeDelimiters(arg).Split(new[] { ',', ';' });

                    foreach (var value in values1)
                    {
                        values.Add(UnescapeDelimiters(value));
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Replaces commas, semicolons and spaces between double quotes with placeholder tokens so
        /// later splitting skips them. With collapseWhitespace, runs of unquoted spaces shrink to
        /// one, so splitting on spaces does not yield empty entries.
        /// </summary>
        internal static string EscapeDelimiters(this string s, bool collapseWhitespace = false)
        {
            var sb = new StringBuilder();
            var startEscape = false;
            var previousWhitespace = false;

            foreach (var ch in s)
            {
                // Each quote toggles the quoted state; the opening quote is tested while already
                // inside and the closing one resets before the check below, so both quotes are
                // appended unchanged.
                if (ch == '"' && !startEscape) { startEscape = true; }
                else if (ch == '"' & startEscape) { startEscape = false; }

                if (startEscape)
                {
                    switch (ch)
                    {
                        case ',':
                            sb.Append("&s4comma");
                            break;

                        case ';':
                            sb.Append("&s4semicolon");
                            break;

                        case ' ':
                            sb.Append("&s4space");
                            break;

                        default:
                            sb.Append(ch);
                            break;
                    }
                }
                else
                {
                    // collapse back-to-back whitespace delimiters into a single delimiter
                    if (!collapseWhitespace || !previousWhitespace || ch != ' ')
                    {
                        previousWhitespace = ch == ' ';
                        sb.Append(ch);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reverses EscapeDelimiters; it must run after splitting, or the restored delimiters would
        /// be split again.
        /// </summary>
        internal static string UnescapeDelimiters(this string s)
        {
            s = s.Replace("&s4comma", ",");
            s = s.Replace("&s4semicolon", ";");
            s = s.Replace("&s4space", " ");
            return s;
        }

        /// <summary>
        /// Creates a dictionary based on the original args and the supplied keys, in which each key will contain a list of values.
        /// For example, if the original args were: Pet-Name Snickers Pet-Age 2, then a dictionary returned with keys ("Pet-Name") and ("Pet-Age") would contain another dictionary of pet data.
        /// In this dictionary the keys would be "Pet-Name" and "Pet-Age", and the values would be "Snickers" and 2, respectively.
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="originalArgs"></param>
        /// <returns></returns>
        [Obsolete("Use CreateArgContainer instead to parse and work with the collection of args.")]
        public static Dictionary<string, List<string>> ParseArgsWithKeys(string[] keys, string[] originalArgs)
        {
            return ParseArgsWithKeysImpl(keys, originalArgs);
        }

        /// <summary>
        /// From the specified dictionary containing keys and a list of corresponding values, gets the corresponding value for the specified keys.
        /// </summary>
        /// <param name="argDictionary"></param>
        /// <param name="equivalentKeys"></param>
        /// <returns></returns>
        [Obsolete("Use CreateArgContainer instead to create an arg container, and then call the GetValue methods on the arg container.")]
        public static List<string> GetValueFromArgDictionary(Dictionary<string, List<string>> argDictionary, string[] equivalentKeys)
        {
            var argContainer = new ArgContainer(argDictionary);
            return argContainer.GetValue(equivalentKeys);
        }
    }
}
