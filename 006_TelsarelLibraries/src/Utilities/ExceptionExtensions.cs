using System;
using System.Net;

namespace Telsarel.Libraries.Utilities {
    /// <summary>
    /// Utilities for handling exceptions.
    /// </summary>
    public static class ExceptionExtensions {
        
        /// <summary>
        /// Checks whether the exception message ends with the provided <see cref="HttpStatusCode"/>.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="statusCode"></param>
        /// <returns></returns>
        public static bool HasHttpStatusCode(this Exception ex, HttpStatusCode statusCode) {
            // We assume the Message will contain the HTTP StatusCode.
            try {
                if (string.IsNullOrWhiteSpace(ex?.Message)) {
                    return false;
                }

                // This matches the suffix Shift4RestApiBase puts on HTTP errors, e.g.
                // "...StatusCode=404" for NotFound. Only the outer message is checked, and a null
                // exception gives false.
                return ex.Message.EndsWith(string.Format("StatusCode={0}", (int)statusCode));                
            }
            catch (Exception) {
                // Exception extension should not throw an exception. :-)
                return false;
            }
        }

    }
}
