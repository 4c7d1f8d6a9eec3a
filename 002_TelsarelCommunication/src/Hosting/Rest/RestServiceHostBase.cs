namespace Telsarel.Communication.Hosting.Rest
{
    /// <summary>
    /// Non-generic base of RestServiceHost&lt;TServiceContract&gt;; holds what does not depend on the contract.
    /// </summary>
    public abstract class RestServiceHost
    {
        /// <summary>
        /// 262144 bytes (256 KiB), the request size limit of endpoints that do not use
        /// Settings.MaxIncomingHttpRequestSize, such as the health endpoint.
        /// </summary>
        public const long DEFAULT_MAX_INCOMING_HTTP_REQUEST_SIZE_BYTES = 262144L;
    }
}
