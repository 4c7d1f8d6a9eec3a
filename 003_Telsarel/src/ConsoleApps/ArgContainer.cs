using System;
using System.Collections.Generic;
using Telsarel.Libraries.Logging;

namespace Telsarel.ConsoleApps
{
    /// <summary>
    /// Represents args parsed from the command line. Contains the requested keys.
    /// </summary>
    public class ArgContainer
    {
        private readonly Dictionary<string, List<string>> _dictionary;
        private readonly string[] _originalArgs;

        /// <summary>
        /// Creates an ArgContainer from the specified dictionary.
        /// </summary>
        /// <param name="dictionary"></param>
        public ArgContainer(Dictionary<string, List<string>> dictionary)
        {
            // The copy compares keys with current-culture case folding, so lookups ignore case
            // whatever comparer the passed dictionary used. _originalArgs stays null on this path,
            // so GetOriginalArgs formats a null array.
            _dictionary = new Dictionary<string, List<string>>(dictionary, StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Creates an ArgContainer from the specified list of command line args by parsing the list for the specified keys.
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="originalArgs"></param>
        public ArgContainer(string[] keys, string[] originalArgs)
        {
            // The parsed dictionary holds a key for every requested key; keys absent from the args
            // map to null rather than being left out.
            _dictionary = ArgUtils.ParseArgsWithKeysImpl(keys, originalArgs);
            _originalArgs = originalArgs;
        }

        /// <summary>
        /// Determines whether the specified key was found from the command line args or created from a dictionary.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool HasKey(string key)
        {
            var keyArray = new[] { key };
            return HasKey(keyArray);
        }

        /// <summary>
        /// Determines whether any of the specified keys were found from the command line args or created from a dictionary.
        /// </summary>
        /// <param name="equivalentKeys"></param>
        /// <returns></returns>
        public bool HasKey(params string[] equivalentKeys)
        {
            foreach (var key in equivalentKeys)
            {
                // A key mapped to null counts as absent, because the parser stores null for
                // requested keys that were not on the command line.
                if (_dictionary.ContainsKey(key) && _dictionary[key] != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets a list of values found for the specified key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<string> GetValue(string key)
        {
            var keyArray = new[] { key };
            return GetValue(keyArray);
        }

        /// <summary>
        /// Gets a list of values found for the keys specified.
        /// </summary>
        /// <param name="equivalentKeys"></param>
        /// <returns></returns>
        public List<string> GetValue(params string[] equivalentKeys)
        {
            // Counting matches, rather than returning on the first one, lets the method detect
            // when two equivalent spellings were both supplied.
            var numberOfValuesFound = 0;
            List<string> foundValue = null;

            foreach (var key in equivalentKeys)
            {
                if (_dictionary.ContainsKey(key) && _dictionary[key] != null)
                {
                    numberOfValuesFound++;
                    foundValue = _dictionary[key];
                }
            }

            // For example, with "-v" and "--verbose" both present this throws rather than choosing
            // one; no match returns null, not an empty list.
            if (numberOfValuesFound > 1)
            {
                throw new InvalidOperationException("Multiple values were found. Since keys are equivalent, zero or one values should be found.");
            }

            return foundValue;
        }

        /// <summary>
        /// Prints the args.
        /// </summary>
        /// <returns></returns>
        public string PrintKeyValues()
        {
            return LogFormatter.ToLog(_dictionary);
        }

        public string GetOriginalArgs()
        {
            return LogFormatter.ToLog(_originalArgs);
        }
    }
}
