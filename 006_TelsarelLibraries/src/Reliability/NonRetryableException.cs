/*
 * Exception type that requires both a message and an inner exception.
 */
using System;

namespace Telsarel.Libraries.Reliability
{
    [Serializable]
    public class NonRetryableException : Exception
    {
        /// <summary>
        /// Sole constructor; both arguments pass unchanged to the base Exception.
        /// </summary>
        public NonRetryableException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
