using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;

namespace Telsarel.Libraries.Web
{
    /// <summary>
    /// Provides helper methods for manipulating Uris.
    /// </summary>
    public static class UriHelpers
    {
        #region Constants

        /// <summary>
        /// Character used to separate domains/subdomains.
        /// </summary>
        public const string DOMAIN_SEPARATOR = ".";

        /// <summary>
        /// Denotes the beginning of a query string
        /// </summary>
        public const string QueryStringStartCharacter = "?";

        /// <summary>
        /// Character(s) that separate each query string parameter key/value pair from one another.
        /// </summary>
        public const string QueryStringKeyValuePairSeparator = "&";

        /// <summary>
        /// Character(s) that separate a query string parameter's key from its value.
        /// </summary>
        public const string QueryStringKeyValueDelimiter = "=";

        #endregion

        #region Methods

        /// <summary>
        /// Merges a series of relative URL paths into a single URL path.
        /// </summary>
        /// <param name="paths">The relative URL paths to merge together.</param>
        /// <returns>The merged URL paths.</returns>
        public static string MergeRelativeUrlPaths(params string[] paths)
        {
            // An empty or null argument list gives an empty string, not null.
            if (paths == null || paths.Length == 0)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            bool endsWithForwardSlash = false;
            bool endedWithNullOrEmptyString = false;
            bool pathHasQueryString = false;

            for (int pathIndex = 0; pathIndex < paths.Length; pathIndex++)
            {
                // This records whether the current segment was blank, before null is replaced.
                // After the loop, only the last segment's value matters.
                endedWithNullOrEmptyString = string.IsNullOrEmpty(paths[pathIndex]);
                // This writes back into the caller's array. When params is given an existing
                // array, the caller sees the changes to its elements.
                paths[pathIndex] = paths[pathIndex] ?? string.Empty; // replace null paths with blanks.

                if (paths[pathIndex].Contains("?"))
                {
                    // Once any segment contains "?", this stays true for every later segment. From
                    // then on, segments are appended exactly as given, with no slash handling.
                    pathHasQueryString = true;
                }

                if (!pathHasQueryString)
                {
                    //strip leading slash
                    if (endsWithForwardSlash && paths[pathIndex].StartsWith("/"))
                    {
                        // This avoids a double slash when the text so far already ends with "/".
                        // For example, "a/" + "/b" gives "a/b".
                        paths[pathIndex] = paths[pathIndex].Substring(1);
                    }
                    //add leading slash to segment: two blank paths in a row should result in two slashes, thus blank paths following 
                    //another segment must start with a slash, and be after the first segment
                    else if (pathIndex > 0 && !endsWithForwardSlash && !paths[pathIndex].StartsWith("/"))
                    {
                        // This adds a separator between segments. For example, "a" + "b" gives
                        // "a/b", and a blank segment after "a" becomes "/", so "a","","b" gives
                        // "a//b".
                        paths[pathIndex] = "/" + paths[pathIndex];
                    }

                    //track whether the merged path now ends with a slash
                    if (paths[pathIndex].EndsWith("/"))
                    {
                        endsWithForwardSlash = true;
                    }
                    else if (endsWithForwardSlash && string.IsNullOrEmpty(paths[pathIndex]))
                    {
                        // A blank segment after a slash adds nothing, so the merged text still
                        // ends with "/".
                        endsWithForwardSlash = true;
                    }
                    else
                    {
                        endsWithForwardSlash = false;
                    }
                }

                builder.Append(paths[pathIndex]);
            }

            var mergedString = builder.ToString();

            //if the last path was blank and the merged path ends in a slash, remove that trailing slash.
            if (endedWithNullOrEmptyString && mergedString.EndsWith("/"))
            {
                // A blank last segment adds only a slash, which is dropped here. For example,
                // "a","" merges to "a/" and then returns "a".
                mergedString = mergedString.Substring(0, mergedString.Length - 1);
            }

            return mergedString;
        }

        /// <summary>
        /// Adds a specified query parameter and value to a URI string, and returns
        /// the resulting Uri with the new query string parameter appended to the previous
        /// ones, if any.
        /// </summary>
        /// <param name="uri">The Uri string to modify.</param>
        /// <param name="paramName">The name of the query string parameter.</param>
        /// <param name="paramValue">The value of the query string parameter.</param>
        /// <returns>A modified Uri string.</returns>
        public static Uri AddQueryStringParam(this Uri uri, string paramName, string paramValue)
        {
            // UriBuilder requires an absolute URI. A relative Uri makes the constructor throw.
            var uriBuilder = new UriBuilder(uri);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);

            // The indexer replaces any existing values under this name instead of appending a
            // second one. A null value removes the value from the output.
            query[paramName] = paramValue;
            // ParseQueryString's collection serializes back as URL-encoded text. The builder
            // removes a leading "?" before storing it.
            uriBuilder.Query = query.ToString();

            return uriBuilder.Uri;

        }

        /// <summary>
        /// Adds a specified query parameter and value to a URI string, and returns
        /// the resulting Uri with the new query string parameter appended to the previous
        /// ones, if any.
        /// </summary>
        /// <param name="uri">The Uri string to modify.</param>
        /// <param name="paramName">The name of the query string parameter.</param>
        /// <param name="paramValue">The value of the query string parameter.</param>
        /// <returns>A modified Uri string.</returns>
        public static string AddQueryStringParam(this string uri, string paramName, string paramValue)
        {
            // The string must be an absolute URI, or the Uri constructor throws. The result comes
            // from Uri.ToString, which can unescape characters, so it may differ from the input
            // text.
            return new Uri(uri).AddQueryStringParam(paramName, paramValue).ToString();
        }


        /// <summary>
        /// Removes a specified query parameter (and its value) from a URI string, and returns the resulting Uri.
        /// </summary>
        /// <param name="uri">The Uri string to modify.</param>
        /// <param name="paramName">The name of the query string parameter.</param>
        /// <returns>A modified Uri string.</returns>
        public static Uri RemoveQueryStringParam(this Uri uri, string paramName)
        {
            var uriBuilder = new UriBuilder(uri);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);

            // Removing a name that is not present does nothing. Every value under the name is
            // removed.
            query.Remove(paramName);
            uriBuilder.Query = query.ToString();

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Removes a specified query parameter (and its value) from a URI string, and returns the resulting Uri.
        /// </summary>
        /// <param name="uri">The Uri string to modify.</param>
        /// <param name="paramName">The name of the query string parameter.</param>
        /// <returns>A modified Uri string.</returns>
        public static string RemoveQueryStringParam(this string uri, string paramName)
        {
            // The same absolute-URI requirement and ToString unescaping apply as in the string
            // overload of AddQueryStringParam.
            return new Uri(uri).RemoveQueryStringParam(paramName).ToString();
        }

        /// <summary>
        /// Converts the query string parameters for a URI into a <see cref="NameValueCollection"/>.
        /// </summary>
        /// <param name="uri">The Uri to convert.</param>
        /// <returns>The converted NameValueCollection.</returns>
        public static NameValueCollection GetQueryStringParamCollection(this Uri uri)
        {
            var uriBuilder = new UriBuilder(uri);
            return HttpUtility.ParseQueryString(uriBuilder.Query);
        }

        /// <summary>
        /// Serializes an object into a url-encoded query string. 
        /// </summary>
        /// <param name="obj">The object to serialize into a url-encoded query string.</param>
        /// <returns>The serialized string.</returns>
        public static string SerializeToQueryString(this object obj)
        {
            // Only public instance properties with non-null values are included. Names are not
            // encoded, and values are URL-encoded from ToString. For example, {A=1, B="x y"} gives
            // "A=1&B=x+y". Each getter runs twice. Property order follows reflection and is not
            // guaranteed.
            var properties = from p in obj.GetType().GetProperties()
                             where p.GetValue(obj, null) != null
                             select p.Name + "=" + HttpUtility.UrlEncode(p.GetValue(obj, null).ToString());

            return String.Join("&", properties.ToArray());
        }

        /// <summary>
        /// Converts an object to a <see cref="NameValueCollection"/>.
        /// </summary>
        /// <param name="obj">The object to convert.</param>
        /// <returns>The converted NameValueCollection.</returns>
        public static NameValueCollection ConvertToNameValueCollection(this object obj)
        {
            // Values are stored already URL-encoded. Re-encoding them later, for example through
            // ParseQueryString's ToString, would encode them twice.
            var properties = obj.GetType().GetProperties()
                .Where(p => p.GetValue(obj, null) != null)
                .ToList();

            var collection = new NameValueCollection();
            foreach (var prop in properties)
            {
                collection.Add(prop.Name, HttpUtility.UrlEncode(prop.GetValue(obj, null).ToString()));
            } 

            return collection;
        }

        #endregion
    }
}
