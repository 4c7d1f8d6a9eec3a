/*
 * String extension helpers for token substitution, regex checks, sanitizing URL-encoded HTML, JSON
 * and key=value parsing, joining URIs and turning decimal digit strings into bytes. The methods
 * stand alone, except that ToBinaryByteArray calls IsNumericOnly to vet its input. Where errors
 * are handled, the Try methods swallow exceptions and report false, while AdvancedFindReplace,
 * SanitizeUrlEncodedHTMLString and ToBinaryByteArray log through the shared Logger and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Ganss.Xss;
using Newtonsoft.Json;
using Telsarel.Libraries.Logging;

namespace Telsarel.Libraries.Utilities
{
    public static class StringExtensions
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string SerialNumberLeftPaddingCharacter = "0";

        /// <summary>
        /// This method takes in a token enclosed within replaceStart and replaceEnd and
        /// performs a mapping function if provided by the developer.
        /// </summary>
        /// <param name="stringValue">String to change</param>
        /// <param name="replaceStart">Start Marker for the string to be replaced</param>
        /// <param name="replaceEnd">End Marker for the string to be replaced</param>
        /// <param name="mapFunc">Logical function here to change the value of the string</param>
        /// <returns></returns>
        public static string AdvancedFindReplace(this string stringValue, string replaceStart, string replaceEnd, Func<string, string> mapFunc)
        {
            try
            {
                var newString = (string)stringValue;

                // Bad markers or a null mapFunc raise ArgumentOutOfRangeException, which is logged
                // at Error level and rethrown; null or empty input that passes these checks comes
                // back unchanged.
                if (string.IsNullOrEmpty(replaceStart))
                {
                    throw new ArgumentOutOfRangeException(nameof(replaceStart), "Start Marker (replaceStart) cannot be null or empty");
                }
                if (string.IsNullOrEmpty(replaceEnd))
                {
                    throw new ArgumentOutOfRangeException(nameof(replaceEnd), "End Marker (replaceEnd) cannot be null or empty");
                }
                if (mapFunc == null)
                {
                    throw new ArgumentOutOfRangeException(nameof(mapFunc), "Function is null or empty");
                }

                if (!string.IsNullOrEmpty(newString))
                {
                    int lastStartIndex;
                    // The scan walks backwards, each pass resuming at the start marker just
                    // handled. With markers { and } and an upper-casing mapFunc, a{x}b{y} first
                    // becomes a{x}bY, then aXbY, after which no start marker is found and the loop
                    // ends.
                    for (var i = newString.Length - 1;
                    newString.LastIndexOf(replaceStart, i) > -1;
                    i = lastStartIndex)
                    {
                        lastStartIndex = newString.LastIndexOf(replaceStart, i);
                        // The end marker taken is the last one starting at or before i, so every
                        // start marker needs an end marker after it; otherwise the length is
                        // negative and Substring throws ArgumentOutOfRangeException.
                        var remainingString =
                             newString.Substring(lastStartIndex,
                                   newString.LastIndexOf(replaceEnd, i) - lastStartIndex + replaceEnd.Length);
                        var startStringLength = replaceStart.Length;
                        var endStringLength = remainingString.IndexOf(replaceEnd) - startStringLength;

                        var tokenString = remainingString.Substring(startStringLength, endStringLength);
                        var tokenValue = mapFunc(tokenString);

                        // Replace swaps every occurrence of the whole marked token, not only the
                        // one at lastStartIndex, so repeated tokens are mapped once and replaced
                        // together.
                        newString = newString.Replace(remainingString, tokenValue);
                    }
                }

                return newString;
            }
            catch (ArgumentOutOfRangeException argException)
            {
                Logger.Error("Argument Out of Range Exception caught - ", argException);
                throw;
            }
            catch (Exception exception)
            {
                Logger.Error("Exception - ", exception);
                throw;
            }
        }

        /// <summary>
        /// Method to validate a string against a Regex
        /// </summary>
        /// <param name="stringValue">String to change</param>
        /// <param name="regexPattern">Regex Pattern to match against</param>
        /// <returns></returns>
        public static bool TryValidateStringWithRegex(this string stringValue, string regexPattern)
        {
            try
            {
                var newString = stringValue;
                var isValidated = false;

                // These throws are caught by the method's own catch, so null or empty input or
                // pattern end as a logged false, not an exception.
                if (string.IsNullOrEmpty(stringValue))
                {
                    throw new ArgumentOutOfRangeException(nameof(stringValue), "stringValue cannot be null or empty");
                }

                if (string.IsNullOrEmpty(regexPattern))
                {
                    throw new ArgumentOutOfRangeException(nameof(regexPattern), "Regex Pattern cannot be null or empty");
                }

                if (!string.IsNullOrEmpty(newString))
                {
                    // IsMatch succeeds on a match anywhere unless the pattern is anchored, so
                    // abc123 passes \d+; a malformed pattern throws here and also ends as false.
                    var regexArgs = new Regex(regexPattern);
                    isValidated = regexArgs.IsMatch(newString);
                }

                return isValidated;
            }
            catch (Exception exception)
            {
                Logger.Info("Exception - ", exception);
                return false;
            }
        }

        /// <summary>
        /// Method to sanitize a HTML string
        /// </summary>
        /// <param name="stringValue">String to change</param>
        /// <returns></returns>
        public static string SanitizeUrlEncodedHTMLString(this string stringValue)
        {
            try
            {
                var newString = stringValue;

                if (!string.IsNullOrEmpty(newString))
                {
                    // A new sanitizer is built on each call, allowing the class attribute, the
                    // style tag and the border-radius CSS property beyond the library defaults.
                    var sanitizer = new HtmlSanitizer();
                    sanitizer.AllowedAttributes.Add("class");
                    sanitizer.AllowedTags.Add("style");
                    sanitizer.AllowedCssProperties.Add("border-radius");

                    var decodedHtmlString = HttpUtility.UrlDecode(newString);
                    var sanitizedHtmlString = sanitizer.Sanitize(decodedHtmlString);
                    // UrlDecode above turns '+' into a space; WebUtility.UrlEncode writes spaces
                    // as '+' and a literal plus as %2B, so the Replace below changes only former
                    // spaces: a b encodes to a+b and leaves as a%20b.
                    var urlEncodedString = System.Net.WebUtility.UrlEncode(sanitizedHtmlString);

                    if (!string.IsNullOrEmpty(urlEncodedString))
                    {
                        newString = urlEncodedString.Replace("+", "%20");
                    }
                }

                return newString;
            }
            catch (ArgumentOutOfRangeException argException)
            {
                Logger.Error("Argument Out of Range Exception caught - ", argException);
                throw;
            }
            catch (Exception exception)
            {
                Logger.Error("Exception - ", exception);
                throw;
            }
        }

        public static bool TryDeserializeFromJson<T>(this string inputString, out T t)
        {
            try
            {
                // Malformed JSON or a null input yields default(T) and false; the JSON literal
                // null still returns true with a null result.
                t = JsonConvert.DeserializeObject<T>(inputString);
                return true;
            }
            catch (Exception)
            {
                t = default(T);
                return false;
            }
        }

        public static bool TryExtractKeyValuePairs(this string inputString,
            out KeyValuePair<string, string>[] kvps)
        {
            try
            {
                // Null, empty or whitespace input counts as success with an empty array.
                if (string.IsNullOrWhiteSpace(inputString))
                {
                    kvps = new KeyValuePair<string, string>[] { };
                    return true;
                }

                inputString = inputString.Trim();
                var kvpsTemp = new List<KeyValuePair<string, string>>();

                // Example: a=1; b = 2; yields (a,1) and (b,2); empty segments such as the one
                // after the trailing semicolon are skipped, and duplicate keys are kept in order.
                foreach (var data in inputString.Split(';'))
                {
                    if (string.IsNullOrWhiteSpace(data))
                    {
                        continue;
                    }

                    var split = data.Split('=');
                    // A segment with no '=' or with several, such as a=b=c, fails the whole parse:
                    // the catch below sets kvps to null and returns false.
                    if (split.Length != 2)
                    {
                        throw new ArgumentOutOfRangeException(nameof(inputString), @"One of the items delimited by a semicolon is not in the key=value format.");
                    }
                    // A segment with a blank key, such as =5, is dropped silently; an empty value,
                    // as in a=, is kept as an empty string.
                    if (!string.IsNullOrWhiteSpace(split[0]))
                    {
                        kvpsTemp.Add(new KeyValuePair<string, string>(
                            split[0].Trim(),
                            split[1].Trim()));
                    }
                }

                kvps = kvpsTemp.ToArray();
                return true;
            }
            catch (Exception)
            {
               kvps = null;
               return false;
            }
        }
        public static string AppendUriWithString(this string uriString1, string uriString2, bool appendTrailing)
        {
            // Relative URI resolution replaces the last path segment unless the base ends in '/':
            // base path /api with v1 gives /api/v1 only with the slash, otherwise /v1. A
            // uriString2 starting with '/' resolves from the root, and an empty uriString1 makes
            // Substring throw.
            if (uriString1.Substring(uriString1.Length - 1, 1) != "/")
            {
                uriString1 = $"{uriString1}{"/"}";
            }
            var trailingValue = appendTrailing ? "/" : "";
            return $"{new Uri(new Uri(uriString1), uriString2)}{trailingValue}";
        }

        public static bool IsNumericOnly(this string s)
        {
            // Only ASCII digits count, so signs, spaces and other Unicode digits fail; an empty
            // string returns true because All holds on an empty sequence.
            return s.All(c => c >= '0' && c <= '9');
        }

        public static byte[] ToBinaryByteArray(this string s)
        {
            Logger.Info("Begin: Parameters: s={0}", s);

            var retVal = new byte[0];

            try
            {
                if (string.IsNullOrWhiteSpace(s))
                {
                    var logString = $"The input string is null or whitespace. Returning empty byte array. s={s}";
                    Logger.Info(logString);
                    return retVal;
                }

                if (!s.IsNumericOnly())
                {
                    var logString = $"The input string contains non-numeric characters. s={s}";
                    Logger.Info(logString);
                    throw new ArgumentException(logString);
                }

                s = s.Replace(" ", "");
                // Odd lengths get a leading 0 so digits pair up from the right: 12345 becomes
                // 012345 and yields bytes 1, 23 and 45. Each pair is parsed as decimal, so every
                // byte is between 0 and 99.
                if (s.Length % 2 != 0)
                {
                    s = "0" + s;
                }

                var byteList = new List<byte>();
                var byteStringBuilder = new StringBuilder();
                for (var i = 0; i < s.Length; i += 2)
                {
                    byteStringBuilder.Clear();
                    byteStringBuilder.Append(s[i]).Append(s[i + 1]);
                    var newByte = byte.Parse(byteStringBuilder.ToString());
                    byteList.Add(newByte);
                }

                retVal = byteList.ToArray();
                return retVal;
            }
            catch (Exception ex)
            {
                // The non-numeric ArgumentException and any other failure are logged and rethrown;
                // the finally block then logs retVal as the empty array.
                Logger.Info($"An error has occurred while converting the string to a binary byte array.", ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", retVal);
            }
        }
    }
}
