using Telsarel.Libraries.Logging;
using System;
using System.Net.Http;
using System.Reflection;

namespace Telsarel.Libraries.Web
{
    /// <summary>
    /// This class hosts helper methods for the .NET HttpClient static class.
    /// </summary>
    public static class HttpClientHelper
    {
        #region Constants

        /// <summary>
        /// The logger is named after the declaring type found through reflection, so it stays
        /// correct if the class is renamed.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// A single shared client serves every call in the process. Its default timeout and headers
        /// therefore apply to all downloads, and changing them affects every caller.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        #endregion

        #region Methods

        /// <summary>
        /// This method will return a string of the contents at a given url.
        /// </summary>
        /// <param name="uri">The uri (string) at which to get the contents.</param>
        /// <returns>The downloaded contents, or String.Empty if an error occurred.</returns>
        public static string GetContentsAsString(string uri)
        {
            Logger.Info("Begin: Parameters: uri={0}", uri);
            var result = String.Empty;

            try
            {
                // Blocking on .Result turns the async call into a synchronous one. Any failure
                // arrives wrapped in an AggregateException, which the catch below handles.
                result = HttpClient.GetStringAsync(uri).Result;
                return result;
            }
            catch (Exception ex)
            {
                // Every failure, including a bad URI, a network error, a non-success status or a
                // timeout, is logged and turned into an empty string. Callers cannot tell "failed"
                // apart from "empty body".
                Logger.Info("An error has occurred downloading the contents of the file.", ex);
                result = String.Empty;
                return result;
            }
            finally
            {
                // The full downloaded body is written to the log at Info level on every call.
                Logger.Info("End: Result={0}", result);
            }
        }

        #endregion
    }
}
