/*
 * Wraps HttpWebRequest calls to JSON REST endpoints. Get builds its own GET request, while Post,
 * Put, Patch and Delete all delegate to PostWithOverride, which always sends an HTTP POST and
 * carries any other verb in the X-HTTP-Method-Override header. Both paths apply caller-supplied
 * headers and add an Authorization header unless the token is Guid.Empty. They then read the whole
 * response body, optionally pick one named property out of it, and deserialize it into T. The two
 * instance flags shape only the JSON written into request bodies, and protocol errors with a
 * response resurface as plain Exceptions whose message ends in "StatusCode=" and the numeric code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telsarel.Libraries.Logging;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Telsarel.Libraries.Rest {

    /// <summary>
    /// Provides simplified access to REST API's.
    /// </summary>
    public class Shift4RestApiBase : IShift4RestApiBase {

        #region Locals
        /// <summary>
        /// Shared by every method and typed on this class through reflection.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // For more information on verbs and headers, see: http://en.wikipedia.org/wiki/Representational_state_transfer  
        public const string HttpVerbGet		= "GET";
		/// <summary>
		/// These names are sent either as the real request method (GET, POST) or as the value of
		/// the method-override header (PUT, PATCH, DELETE).
		/// </summary>
		public const string HttpVerbPost	= "POST";
		public const string HttpVerbPut		= "PUT";
		public const string HttpVerbPatch	= "PATCH";
		/// <summary>
		/// DELETE is the only verb for which PostWithOverride treats a null source as expected.
		/// </summary>
		public const string HttpVerbDelete	= "DELETE";

        /// <summary>
        /// Sent as Content-Type on every GET and on request bodies of the POST path; responses are
        /// parsed as JSON whatever type they declare.
        /// </summary>
        public const string JsonContentType = "application/json";

        /// <summary>
        /// Tells the server which verb to apply when the wire method is POST; Get also sends it
        /// with the value GET.
        /// </summary>
        public const string HeaderHttpMethodOverride = "X-HTTP-Method-Override";
        public const string HeaderAuthorizationKey = "Authorization";        
        /// <summary>
        /// GetAuthorizationHeaderValue joins this prefix with the quoted token.
        /// </summary>
        public const string HeaderAuthorizationValuePrefix = "Token token=";

        /// <summary>
        /// When true, request bodies use camelCase property names through
        /// CamelCasePropertyNamesContractResolver; response deserialization is unaffected.
        /// </summary>
        public bool UseCamelCasePropertyNamesInBody { get; set; }
        /// <summary>
        /// Chooses ISO 8601 dates over the Microsoft "\/Date(...)\/" form, in request bodies only;
        /// false keeps the Microsoft form.
        /// </summary>
        public bool UseIsoDateFormat { get; set; } = false;

        #endregion

        #region Construction

        /// <summary>
        /// Runs once before the type is first used and sets the process-wide ServicePointManager
        /// protocol, so every ServicePointManager-based connection in the application domain is
        /// affected, not only those made here.
        /// </summary>
        static Shift4RestApiBase() {
            // Ensures TLS 1.2 will be used for HTTP communication.
            // https://docs.microsoft.com/en-us/dotnet/api/system.net.securityprotocoltype?view=netframework-4.6.2
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the response deserialized into T, or only the value named by returnObjectName
        /// inside it. Any failure leaves this method as an Exception wrapping the original,
        /// including an ArgumentException for an invalid custom header.
        /// </summary>
        public virtual T Get<T>(string uri, Guid accessToken, string returnObjectName, List<Tuple<string, string>> customHeaderList = null) {
            Logger.Info("Begin: Parameters: uri={0}, accessToken={1}, returnObjectName={2}, customHeaderList={3}", uri, accessToken.Mask(), returnObjectName, customHeaderList);
            T result = default(T);

            try {
                // Requested return type is determined through the ContentType header.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = HttpVerbGet;
                request.ContentType = JsonContentType;
                request.Headers.Add(HeaderHttpMethodOverride, HttpVerbGet);
                Logger.Info("Creating HTTP request: verb={0}, URI={1}", HttpVerbGet, uri);


                // Each custom header needs a non-empty name and value. Names match
                // case-insensitively, so an existing header such as the override header above is
                // overwritten with Set, and a name repeated in the list keeps only its last value.
                if (customHeaderList != null && customHeaderList.Count > 0) {
                    foreach (Tuple<string, string> customHeader in customHeaderList) {
                        if (string.IsNullOrEmpty(customHeader.Item1)) {
                            throw new ArgumentException("Custom Header field name invalid or missing.");
                        }

                        if (string.IsNullOrEmpty(customHeader.Item2)) {
                            throw new ArgumentException("Custom Header field value invalid or missing.");
                        }

                        if (request.Headers.AllKeys.Contains(customHeader.Item1, StringComparer.OrdinalIgnoreCase)) {
                            Logger.Info("Header " + customHeader.Item1 + " already exists. Setting new value.");
                            request.Headers.Set(customHeader.Item1, customHeader.Item2);
                        }
                        else {
                            Logger.Info("Header " + customHeader.Item1 + " not found. Adding new value.");
                            request.Headers.Add(customHeader.Item1, customHeader.Item2);
                        }
                    }
                }


                // Guid.Empty means no token, so the Authorization header is left off entirely.
                if (!accessToken.Equals(Guid.Empty)) {
                    Logger.Debug("Adding authorization header.");
                    request.Headers.Add(HeaderAuthorizationKey, GetAuthorizationHeaderValue(accessToken));
                }
				                
                Logger.Debug("Getting response for request.");
                // GetResponse throws WebException for non-success status codes, which the first
                // catch block handles.
                using (WebResponse response = request.GetResponse()) {
                    using (Stream dataStream = response.GetResponseStream()) {
                        if (dataStream == null) {
                            throw new Exception("Response stream is null.");
                        }

                        Logger.Debug("Received response.");
                        using (StreamReader reader = new StreamReader(dataStream)) {
                            string resultString = reader.ReadToEnd();
                            reader.Close();
                            Logger.Debug("Finished reading response.");

                            // With a name, the body must be a JSON object; for example
                            // {"customer":{...}} with returnObjectName "customer" deserializes
                            // only the inner object. A missing property makes the indexer yield
                            // null and ToString throw, which the general catch wraps.
                            if (!string.IsNullOrWhiteSpace(returnObjectName)) {
                                Logger.Debug("Using {0} as return object name.", returnObjectName);
                                resultString = JObject.Parse(resultString)[returnObjectName].ToString();
                                Logger.Debug("Parsed {0} return object.", returnObjectName);
                            }

                            Logger.Debug("Deserializing response to object.");
                            result = JsonConvert.DeserializeObject<T>(resultString);
                            return result;
                        }
                    }
                }

            }
            catch (WebException ex) {
                // A ProtocolError that carries an HttpWebResponse gives a message such as
                // "WebException: HTTP StatusCode=404", the ending HasHttpStatusCode matches. Every
                // other WebException gets the "No HTTP status code available" message instead.
                if (ex.Status == WebExceptionStatus.ProtocolError) {
                    HttpWebResponse httpResponse = ex.Response as HttpWebResponse;
                    if (httpResponse != null) {
                        string message = string.Format("WebException: HTTP StatusCode={0}", (int)httpResponse.StatusCode);
                        Logger.Info(message);
                        throw new Exception(message, ex);
                    }

                    Logger.Info("WebException: No HTTP status code available", ex);
                    throw new Exception("WebException: No HTTP status code available. Message: " + ex.Message, ex);
                }

                Logger.Info("WebException: No HTTP status code available", ex);
                throw new Exception("WebException: No HTTP status code available. Message: " + ex.Message, ex);
            }
            catch (Exception ex) {
                // Exceptions thrown from the WebException catch above do not reach this sibling
                // catch, so they are not wrapped twice.
                Logger.Info("Exception: No HTTP status code available", ex);
                throw new Exception("Exception: No HTTP status code available. Message: " + ex.Message, ex);
            }
            finally {
                // Logs default(T) whenever the method exits by throwing.
                Logger.Info("End: Result={0}", result);
            }

        }

        /// <summary>
        /// Sent as a plain POST with no override header.
        /// </summary>
        public virtual T Post<T>(string uri, Guid accessToken, object source, string returnObjectName, List<Tuple<string, string>> customHeaderList = null) {
            Logger.Info("Begin");

            try {
                return PostWithOverride<T>(HttpVerbPost, uri, accessToken, source, returnObjectName, customHeaderList);
            }
            finally {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Sent on the wire as POST with X-HTTP-Method-Override set to PUT.
        /// </summary>
        public virtual T Put<T>(string uri, Guid accessToken, object source, string returnObjectName, List<Tuple<string, string>> customHeaderList = null) {
            Logger.Info("Begin");

            try {
                return PostWithOverride<T>(HttpVerbPut, uri, accessToken, source, returnObjectName, customHeaderList);
            }
            finally {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Sent on the wire as POST with X-HTTP-Method-Override set to PATCH.
        /// </summary>
        public virtual T Patch<T>(string uri, Guid accessToken, object source, string returnObjectName, List<Tuple<string, string>> customHeaderList = null) {
            Logger.Info("Begin");

            try {
                return PostWithOverride<T>(HttpVerbPatch, uri, accessToken, source, returnObjectName, customHeaderList);
            }
            finally {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Sends an overridden DELETE with no body and no return property; any deserialized result
        /// is discarded.
        /// </summary>
        public virtual void Delete(string uri, Guid accessToken, List<Tuple<string, string>> customHeaderList = null) {
            Logger.Info("Begin");

            try {
                PostWithOverride<object>(HttpVerbDelete, uri, accessToken, null, null, customHeaderList);
            }
            finally {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Appends each pair as given, with no URL encoding and in dictionary order, and follows
        /// every pair with "&amp;". So {a=1, b=2} gives "?a=1&amp;b=2&amp;" and an empty dictionary
        /// gives "?".
        /// </summary>
        public virtual string GetQueryString(Dictionary<string, string> queryParams) {
            var queryString = new StringBuilder("?");

            foreach (string key in queryParams.Keys) {
                queryString.Append(key + "=" + queryParams[key] + "&");
            }

            return queryString.ToString();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Serializes source with the flag-driven settings, writes it as the body of a POST, and
        /// returns default(T) for an empty or whitespace response instead of parsing it. Unlike
        /// Get, a JsonReaderException from unreadable JSON is rethrown as is rather than wrapped.
        /// </summary>
        private T PostWithOverride<T>(string httpVerb, string uri, Guid accessToken, object source, string returnObjectName, List<Tuple<string, string>> customHeaderList = null) {
            Logger.Info("Begin: Parameters: httpVerb={0}, uri={1}, accessToken={2}, source={3}, returnObjectName={4}, customHeaderList={5}", httpVerb, uri, accessToken.Mask(), source, returnObjectName, customHeaderList);
            T result = default(T);

            try {
                #region Prepare serializer
                Logger.Debug("Initializing JSON serializer.");
                // Settings are rebuilt on each call, so flag changes take effect on the next
                // request; they are passed only to SerializeObject, not to the deserialization
                // below.
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings {
                    DateFormatHandling = UseIsoDateFormat ? DateFormatHandling.IsoDateFormat : DateFormatHandling.MicrosoftDateFormat
                };
                
                if (UseCamelCasePropertyNamesInBody) {
                    jsonSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                }
                #endregion

                #region Prepare request
                // Requested return type is determined through the ContentType header.
                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(uri);
                request.Method = HttpVerbPost; // All requests will be HTTP POST's. To specify a different method, use the request headers (see HttpMethodOverrideHeader).

                if (httpVerb == HttpVerbPost) {
                    // The provided verb was a POST, so add nothing to the headers collection.
                    Logger.Info("Creating HTTP request: verb={0}, URI={1}", httpVerb.ToUpper(), uri);
                }
                else {
                    // The provided verb was NOT a POST, so add the overriding HTTP verb header.
                    Logger.Info("Creating HTTP request: verb={0} (with {1}={2}), URI={3}", HttpVerbPost, HeaderHttpMethodOverride, httpVerb.ToUpper(), uri);
                    // The verb comparison above is ordinal and case-sensitive, so "post" in
                    // lowercase would still get an override header.
                    request.Headers.Add(HeaderHttpMethodOverride, httpVerb);
                }

                
                // Same header rules as in Get; here the override header exists only for non-POST
                // verbs, so only then can a custom entry replace it.
                if (customHeaderList != null && customHeaderList.Count > 0) {
                    foreach (Tuple<string, string> customHeader in customHeaderList) {
                        if (string.IsNullOrEmpty(customHeader.Item1)) {
                            throw new ArgumentException("Custom Header field name invalid or missing.");
                        }

                        if (string.IsNullOrEmpty(customHeader.Item2)) {
                            throw new ArgumentException("Custom Header field value invalid or missing.");
                        }

                        if (request.Headers.AllKeys.Contains(customHeader.Item1, StringComparer.OrdinalIgnoreCase)) {
                            Logger.Info("Header " + customHeader.Item1 + " already exists. Setting new value.");
                            request.Headers.Set(customHeader.Item1, customHeader.Item2);
                        }
                        else {
                            Logger.Info("Header " + customHeader.Item1 + " not found. Adding new value.");
                            request.Headers.Add(customHeader.Item1, customHeader.Item2);
                        }
                    }
                }


                // Serialize the request object to JSON.
                string dataString = null;
                // A null source writes no body and sets no Content-Type or Content-Length; for
                // verbs other than DELETE the request still goes out empty, with only a warning
                // logged.
                if (source != null) {
                    Logger.Debug("Serializing source object.");
                    dataString = JsonConvert.SerializeObject(source, Formatting.None, jsonSettings);
                    request.ContentType = JsonContentType; // Set the content type AFTER serializing our source object (or serializing a new string of "" if we don't have a source object...).
                    // Encoding.ASCII in the writer below emits one byte per character, which keeps
                    // this character count equal to the bytes sent.
                    request.ContentLength = dataString.Length;
                } else if (httpVerb == HttpVerbDelete) {
                    Logger.Info("Source object is null. This is valid for a DELETE request.");
                } else {
                    Logger.Warn("Source object is null. This is not valid for a " + httpVerb + " request.");
                }

                // Added after the custom headers, as in Get.
                if (!accessToken.Equals(Guid.Empty)) {
                    Logger.Debug("Adding authorization header.");
                    request.Headers.Add(HeaderAuthorizationKey, GetAuthorizationHeaderValue(accessToken));
                }
                #endregion

                // The request stream is opened even when there is no body; closing the writer
                // finishes the body before GetResponse is called.
                using (StreamWriter requestWriter = new StreamWriter(request.GetRequestStream(), Encoding.ASCII)) {

                    if (dataString != null) {
                        requestWriter.Write(dataString);                                
                    }
                    
                    requestWriter.Close();

                    Logger.Debug("Getting response for request.");
                    using (WebResponse webResponse = request.GetResponse()) {
                        using (Stream dataStream = webResponse.GetResponseStream()) {
                            if (dataStream == null) {
                                throw new Exception("Response stream is null.");
                            }

                            Logger.Debug("Received response.");
                            using (StreamReader reader = new StreamReader(dataStream)) {
                                string resultString = reader.ReadToEnd();
                                reader.Close();
                                Logger.Debug("Finished reading response.");

                                // default(T) is null for reference types and zero or false for
                                // value types.
                                if (string.IsNullOrWhiteSpace(resultString)) {
                                    result = default(T);
                                    return result;
                                }

                                // Same named-property extraction as in Get.
                                if (!string.IsNullOrWhiteSpace(returnObjectName)) {
                                    Logger.Debug("Using {0} as return object name.", returnObjectName);
                                    resultString = JObject.Parse(resultString)[returnObjectName].ToString();
                                    Logger.Debug("Parsed {0} return object.", returnObjectName);
                                }

                                Logger.Debug("Deserializing response to object.");
                                result = JsonConvert.DeserializeObject<T>(resultString);
                                return result;
                            }
                        }
                    }
                }
            }
            catch (WebException ex) {
                // Same status-code mapping as in Get, so callers can test either path with
                // HasHttpStatusCode.
                if (ex.Status == WebExceptionStatus.ProtocolError) {
                    HttpWebResponse httpResponse = ex.Response as HttpWebResponse;
                    if (httpResponse != null) {
                        string message = string.Format("WebException: HTTP StatusCode={0}", (int)httpResponse.StatusCode);
                        Logger.Info(message);
                        throw new Exception(message, ex);
                    }

                    Logger.Info("WebException: No HTTP status code available", ex);
                    throw new Exception("WebException: No HTTP status code available. Message: " + ex.Message, ex);
                }

                Logger.Info("WebException: No HTTP status code available", ex);
                throw new Exception("WebException: No HTTP status code available. Message: " + ex.Message, ex);
            }
            catch (JsonReaderException jex) {
                // Placed before the general catch so unreadable JSON propagates as
                // JsonReaderException.
                Logger.Info("Error deserializing the response object.", jex);
                throw;
            }
            catch (Exception ex) {
                Logger.Info("Exception: No HTTP status code available", ex);
                throw new Exception("Exception: No HTTP status code available. Message: " + ex.Message, ex);
            }
            finally {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Formats the accessToken value into the format recognized by the API.
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public static string GetAuthorizationHeaderValue(Guid accessToken) {
            // Produces Token token="…" with the Guid in its default hyphenated 36-character form
            // between double quotes; being static, it needs no instance.
            return HeaderAuthorizationValuePrefix + "\"" + accessToken + "\"";
        }
        #endregion
    }
    
}
