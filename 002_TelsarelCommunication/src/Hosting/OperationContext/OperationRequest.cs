/*
 * Models the incoming request as a flat list of header strings and derives authentication
 * decisions from it. AddHeadersToMessage copies each HTTP header of the current WCF web request
 * into a message under a prefixed key, and ShouldExtendAuth searches for the extend flag under
 * that same prefix. GetAuthenticationToken reads a GUID out of an Authorization header, while
 * AddAuthenticationTokenHeaderToMessage writes one from the token on
 * BayonetOperationContext.Current in a shape GetAuthenticationToken can read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using Telsarel.Libraries.Logging;

namespace Telsarel.Communication.Hosting.OperationContext
{
    [Serializable]
    public class OperationRequest
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal const string AUTHORIZATION_HEADER_KEY = "Authorization";
        internal const string AUTHORIZATION_SCHEME = "Token";
        internal const string EXTEND_TOKEN = "Telsarel-Auth-Extend";

        /// <summary>
        /// Readable only inside this class; assigned through SetAuthenticationToken and read only
        /// when the outgoing Authorization header is built.
        /// </summary>
        internal Guid? AuthenticationToken { private get; set; }

        public bool IsAnonymousRequest { get; set; }

        public List<string> Headers { get; internal set; }

        /// <summary>
        /// Static, so one value is shared by every request; when true, GetAuthenticationToken
        /// throws instead of returning Guid.Empty for a request with no Authorization header.
        /// </summary>
        public static bool AllowExplicitAuthTokenOnlyUseForTesting { get; set; }

        public OperationRequest()
        {
            Headers = new List<string>();
        }

        /// <summary>
        /// Extension is the default: true when no header mentions the prefixed extend key,
        /// otherwise the parsed boolean of the first header that starts with it, and false when
        /// that value does not parse as a boolean.
        /// </summary>
        public bool ShouldExtendAuth()
        {
            var tag = BuildBayonetMessageHeaderKeyFromHttpHeaderName(EXTEND_TOKEN);
            if (Headers.Any(h => h.IndexOf(tag, StringComparison.OrdinalIgnoreCase) != -1))
            {
                var matchingHeaders = Headers.Where(h=>h.StartsWith(tag, StringComparison.OrdinalIgnoreCase));
                // Duplicates are only logged; the first matching header decides.
                if (matchingHeaders.Count() > 1)
                {
                    Logger.Info(String.Format("More than one '{0}' header was found. This is invalid, although it can be caused innocuously if the request itself contains the header twice.", EXTEND_TOKEN));
                }
                var value = matchingHeaders.First();
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(String.Format("Found auth extension header, '{0}' with value: {1}. Will attempt to parse.", EXTEND_TOKEN, value));
                }
                bool retVal;
                if (Boolean.TryParse(Communication.Messaging.Message.ExtractFromHeaderValueString(tag, value), out retVal))
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Header value was successfully parsed to a bool. Returning value.");
                    }

                    return retVal;
                }

                Logger.Warn(String.Format("The '{0}' header was found, but could not be parsed. To avoid extending the auth token in error, will return false. However, this parse failure could result in tokens that expire when not intended. The inability to parse the header may require investigation.", EXTEND_TOKEN));
                return false;

            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(String.Format("No auth extension header, '{0}' found. Will return true indicating to extend auth.", EXTEND_TOKEN));
            }
            return true;
        }

        /// <summary>
        /// Returns Guid.Empty rather than throwing when no header contains "Authorization", when
        /// none or more than one also contains "Token", or when no GUID-shaped text is found; the
        /// Contains checks are case-sensitive.
        /// </summary>
        public Guid GetAuthenticationToken()
        {
            if (!Headers.Any(h=>h.Contains(AUTHORIZATION_HEADER_KEY)))
            {
                if (AllowExplicitAuthTokenOnlyUseForTesting)
                {
                    throw new Exception("AllowExplicitAuthTokenOnlyUseForTesting is set to true in a non-debug build. This is not allowed.");
                }
                return Guid.Empty;
            }

            string authHeader;
            try
            {
                // SingleOrDefault throws InvalidOperationException on two or more matches, which
                // is caught below and turned into Guid.Empty.
                authHeader = Headers.SingleOrDefault(h => h.Contains(AUTHORIZATION_HEADER_KEY) && h.Contains(AUTHORIZATION_SCHEME));
            }
            catch (InvalidOperationException ex)
            {
                Logger.Error("There is more than one auth header that has both the Authorization header portion and the token header portion. This is invalid.", ex);
                return Guid.Empty;
            }
            if (authHeader == null)
            {
                return Guid.Empty;
            }
            Guid g;
            // The pattern takes the first 8-4-4-4-12 hex group in any letter case; with no match
            // Value is empty, TryParse fails and Guid.Empty is returned.
            if (!Guid.TryParse(Regex.Match(authHeader, @"\b[A-F0-9]{8}(?:-[A-F0-9]{4}){3}-[A-F0-9]{12}\b", RegexOptions.IgnoreCase).Value, out g))
            {
                return Guid.Empty;
            }
            return g;
        }

        /// <summary>
        /// Throws outside an active WCF web request. Each header name gets the HTTP_REQUEST:
        /// prefix, so Content-Type becomes HTTP_REQUEST:Content-Type.
        /// </summary>
        internal static void AddHeadersToMessage(Communication.Messaging.Message message)
        {
            if (WebOperationContext.Current != null && WebOperationContext.Current.IncomingRequest != null)
            {
                var headers = WebOperationContext.Current.IncomingRequest.Headers;
                foreach (var key in headers.AllKeys)
                {
                    message.AddKeyValueHeader(BuildBayonetMessageHeaderKeyFromHttpHeaderName(key), headers[key]);
                }
            }
            else
            {
                throw new NullReferenceException("WebOperationContext.Current is null. It must never be null in a WCF context.");
            }
        }

        /// <summary>
        /// ShouldExtendAuth builds its search tag with this same method, so the prefix must stay
        /// identical on both sides.
        /// </summary>
        internal static string BuildBayonetMessageHeaderKeyFromHttpHeaderName(string headerName)
        {
            return "HTTP_REQUEST:" + headerName;
        }

        /// <summary>
        /// Throws unless the current request has a token or is marked anonymous. For an anonymous
        /// request with no token, the null Guid? formats as an empty string, giving "Authorization
        /// Token = ", from which GetAuthenticationToken later reads Guid.Empty.
        /// </summary>
        internal static void AddAuthenticationTokenHeaderToMessage(Communication.Messaging.Message m)
        {
            if (!BayonetOperationContext.Current.Request.AuthenticationToken.HasValue &&
                !BayonetOperationContext.Current.Request.IsAnonymousRequest)
            {
                throw new InvalidOperationException(
                    "According to the current BayonetOperationContext, this request is not anonymous. However, there is no Authentication token set for this request. This is invalid.");
            }
            string headerValue =
                string.Format("{0} {1} = {2}", AUTHORIZATION_HEADER_KEY, AUTHORIZATION_SCHEME, BayonetOperationContext.Current.Request.AuthenticationToken);
            m.AddHeader(headerValue);
        }

        internal void SetAuthenticationToken(Guid token)
        {
            AuthenticationToken = token;
        }
    }
}
