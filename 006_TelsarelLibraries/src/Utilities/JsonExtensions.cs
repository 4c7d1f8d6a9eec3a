using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Telsarel.Libraries.Utilities
{
    /// <summary>
    /// Rewrites JSON with object properties in case-insensitive alphabetical order at every depth.
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        /// This method takes in an object of type String and attempts
        /// to normalize it ignoring the case.
        /// </summary>
        /// <param name="jsonString">Json string to normalize</param>
        /// <returns>Normalized json string</returns>
        public static string NormalizeJson(this string jsonString)
        {
            // Invalid JSON makes JToken.Parse throw. Output uses the serializer defaults, so it
            // has no indentation.
            return JsonConvert.SerializeObject(NormalizeJson(JToken.Parse(jsonString)));
        }

        /// <summary>
        /// This method takes in an object of type JToken and attempts
        /// to normalize it ignoring the case.
        /// </summary>
        /// <param name="token">Json token type to normalize</param>
        /// <returns>Normalized json token</returns>
        public static JToken NormalizeJson(this JToken token)
        {
            JObject jo;
            if ((jo = token as JObject) != null)
            {
                var props = new List<JProperty>(jo.Properties());
                // Names that differ only in case, such as "a" and "A", compare equal. List.Sort is
                // not stable, so their relative order is not fixed.
                props.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase));

                var jObj = new JObject();
                foreach (var prop in props)
                    jObj.Add(prop.Name, NormalizeJson(prop.Value));
                return jObj;
            }

            JArray ja;
            if ((ja = token as JArray) != null)
            {
                // Array order is kept. Arrays are updated in place, so the caller's token changes,
                // while objects are rebuilt as new JObjects.
                for (var i = 0; i < ja.Count; i++)
                    ja[i] = NormalizeJson(ja[i]);
                return ja;
            }

            return token;
        }
    }
}
