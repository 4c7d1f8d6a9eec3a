using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Telsarel.Libraries.Logging;
using System.Reflection;
using Telsarel.Libraries.Rest;

namespace Telsarel.Services.Welbetor.Libraries.Aws
{
    /// <summary>
    /// REST client that adds the API key as a custom header on top of the base REST calls.
    /// </summary>
    public class Shift4LambdaRestApiBase : Shift4RestApiBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
        /// <summary>
        /// The header name under which every keyed call sends the API key.
        /// </summary>
        private const string API_KEY_CUSTOM_HEADER_FIELD_NAME = "x-api-key";
        
        public Shift4LambdaRestApiBase()
        {
        }

        /// <summary>
        /// Perform Get Operation.
        /// </summary>
        /// <typeparam name="T">HTTP response Content Body JSON structure for Read Operations.</typeparam>
        /// <returns>Object populated with data from the web service response.</returns>
        public T Get<T>(string uri, string apiKey)
        {
            // The key goes in as a single name/value header pair, in the form the base Get
            // expects.
            List<Tuple<string, string>> apiKeyList = new List<Tuple<string, string>>
            {
                new Tuple<string, string>(API_KEY_CUSTOM_HEADER_FIELD_NAME, apiKey)
            };
            // An empty Guid and an empty string fill the base parameters that this overload does
            // not use.
            return Get<T>(uri, Guid.Empty, String.Empty, apiKeyList);
        }
        
        /// <summary>
        /// Perform Get Operation.
        /// </summary>
        /// <typeparam name="T">HTTP response Content Body JSON structure for Read Operations.</typeparam>
        /// <returns>Object populated with data from the web service response.</returns>
        public T Get<T>(string uri)
        {
            // Passes null instead of a header list, so no API key header is sent.
            return Get<T>(uri, Guid.Empty, String.Empty, null);
        }
        
        /// <summary>
        /// Perform Post Operation.
        /// </summary>
        /// <typeparam name="T">HTTP response Content Body JSON structure for Read Operations.</typeparam>
        /// <returns>Object populated with data from the web service response.</returns>
        public T Post<T>(string uri, object objectToPost, string apiKey)
        {
            List<Tuple<string, string>> apiKeyList = new List<Tuple<string, string>>
            {
                new Tuple<string, string>(API_KEY_CUSTOM_HEADER_FIELD_NAME, apiKey)
            };
            // The same key header and empty-default pattern as the keyed Get, with the object
            // passed as the request body.
            return Post<T>(uri, Guid.Empty, objectToPost,String.Empty, apiKeyList);
        }
    }
}
