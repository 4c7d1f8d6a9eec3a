/*
 * String constants naming the message headers used by hosting. They cover the service method and
 * version with a default version, health-status requests, and reporting of server errors. They
 * also hold the prefixes and keys that carry HTTP request and response details.
 */
namespace Telsarel.Communication.Hosting
{
    //***************************************************************************
    //**                             HEADERS
    //***************************************************************************
    /// <summary>
    /// Hosting Headers  
    /// </summary>
    public static class HostingHeaders
    {
        public const string DEFAULT_SERVICE_VERSION = "1.0.0";

        public const string BAYONET_HOSTING_V1_0 = "BAYONET_HOSTING_V1_0";

        public const string SERVICE_METHOD_NAME = "SVC_METHOD_NAME";
        public const string SERVICE_VERSION = "SERVICE_VERSION";
        public const string HEALTH_STATUS_REQUEST = "HEALTH_STATUS_REQUEST";

        public const string FOUND_SERVER_ERRORS_HEADER = "FOUND_SERVER_ERRORS";
        public const string SERVER_ERROR_LIST_HEADER = "SERVER_ERROR_LIST";

        /// <summary>
        /// Prefixes for headers carrying HTTP request or response data; the keys that follow name
        /// the fields within a response header.
        /// </summary>
        public const string HTTP_REQUEST_HEADER_PREFIX = "HTTP_REQUEST:";        
        public const string HTTP_RESPONSE_HEADER_PREFIX = "HTTP_RESPONSE:";        
        public const string HTTP_RESPONSE_HEADER_STATUS_KEY = "Status";
        public const string HTTP_RESPONSE_HEADER_HEADERS_KEY = "Headers:";
        public const string HTTP_RESPONSE_HEADER_ERROR_CODE_KEY = "ErrorCode";
        public const string HTTP_RESPONSE_HEADER_MESSAGES_KEY = "Messages:";
    }
}
