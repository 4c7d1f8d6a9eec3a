/*
 * Helpers that turn text into network endpoints and URI lists, and that cut arrays into chunks.
 * TryAddUris depends on TryParse, which reads a semicolon-separated list of ip:port entries and
 * reports success only when every entry parses. The ToString extension formats such a list back
 * into host:port pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Telsarel.Communication.Utils
{    
    public static class ExtensionMethodHelpers
    {
        /// <summary>
        /// Throws ArgumentException if either string fails to parse. A port that parses but lies
        /// outside 0 to 65535 is passed to the IPEndPoint constructor, which rejects it.
        /// </summary>
        public static IPEndPoint IPEndPointFromAddressAndPort(string address, string port)
        {
            IPAddress ipAddress = null;
            int portResult = 0;

            if(!IPAddress.TryParse(address, out ipAddress))
            {
                throw new ArgumentException(string.Format("The provided string, {0}, could not be parsed into a valid IP address.", address));
            }

            if(!int.TryParse(port, out portResult))
            {
                throw new ArgumentException(string.Format("The port provided, {0}, could not be converted to an int.", port));
            }
            
            return new IPEndPoint(ipAddress, portResult);
        }

        /// <summary>
        /// Yields one chunk for each started block of size elements. For example, 10 elements with
        /// size 4 give i = 0, 1, 2, because 2 &lt; 2.5, so the chunks hold 4, 4 and 2 elements.
        /// Each chunk is a lazy Skip/Take over the array.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(this T[] array, int size)
        {
            for (var i = 0; i < (float)array.Length / size; i++)
            {
                yield return array.Skip(i * size).Take(size);
            }
        }

        /// <summary>
        /// The list is extended only when the whole input parses, so a partly valid input adds
        /// nothing.
        /// </summary>
        public static bool TryAddUris(this List<Uri> uriList, string input)
        {
            List<Uri> tempUris;
            if (TryParse(uriList, input, out tempUris))
            {
                uriList.AddRange(tempUris);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A call written as list.ToString() binds to the instance method, so this extension runs
        /// only when called as ExtensionMethodHelpers.ToString(list).
        /// </summary>
        public static string ToString(this List<Uri> uriList)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach(Uri uri in uriList)
            {
                sb.Append(uri.Host + ":" + uri.Port.ToString() + "; ");
            }

            return sb.ToString().Trim();
        }

        public static bool TryParse(this List<Uri> uriList, string input, out List<Uri> uriListOut)
        {
            var returnValue = false;
            uriListOut = new List<Uri>();

            if (!string.IsNullOrWhiteSpace(input))
            {
                var inputStrings = input.Trim().Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                IPAddress ip = null;
                int port = 0;
                foreach (var s in inputStrings)
                {
                    // Whitespace-only entries are skipped but still counted in
                    // inputStrings.Length, so their presence makes the count check below fail.
                    if (string.IsNullOrWhiteSpace(s)) continue;
                    ip = null;
                    port = 0;
                    if (s.IndexOf(":") < 0)
                    {
                        break;
                    }
                    // The entry is split at its first colon, so an address that itself contains
                    // colons does not parse here.
                    var ipString = s.Substring(0, s.IndexOf(":")).Trim();
                    var portString = s.Substring(s.IndexOf(":")+1).Trim();
                    if (!IPAddress.TryParse(ipString, out ip) || !int.TryParse(portString, out port))
                    {
                        break;
                    }
                    uriListOut.Add(new UriBuilder() { Host = ipString, Port = port }.Uri);
                }
                if (uriListOut.Count == inputStrings.Length)
                {
                    returnValue = true;
                }
            }

            return returnValue;
        }
    }
}
