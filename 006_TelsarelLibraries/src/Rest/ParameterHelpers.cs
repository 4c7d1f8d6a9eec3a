using System;

namespace Telsarel.Libraries.Rest
{
    /// <summary>
    /// Deprecated methods for parameter helpers.
    /// </summary>
    [Obsolete("The methods on this class have been deprecated. Use BclTypeConverter methods instead.")]
    public static class ParameterHelpers
    {
        /// <summary>
        /// Converts the given int as a string to an int.
        /// </summary>
        /// <param name="paramName">The parameter name.</param>
        /// <param name="intAsString">The int as a string representation.</param>
        /// <returns>The converted int.</returns>
        [Obsolete("This method has been deprecated. Use BclTypeConverter method ConvertTo instead.")]
        public static int ConvertInt32Param(string paramName, string intAsString)
        {
            int output;
            // TryParse uses the current culture with integer style. Null, empty text or values
            // outside the Int32 range all go to the exception.
            if (!int.TryParse(intAsString, out output))
            {
                // Only the parameter name goes into the message. The rejected text is left out of
                // it.
                throw new ArgumentException(string.Format("The param: {0} could not be cast to an Int32", paramName));
            }
            return output;
        }

        /// <summary>
        /// Converts the given guid as a string to a guid.
        /// </summary>
        /// <param name="paramName">The parameter name.</param>
        /// <param name="guidAsString">The guid as a string representation.</param>
        /// <returns>The converted guid.</returns>
        [Obsolete("This method has been deprecated. Use BclTypeConverter method ConvertTo instead.")]
        public static Guid ConvertGuidParam(string paramName, string guidAsString)
        {
            Guid output;
            // Null, empty or unparseable text throws ArgumentException. The common GUID formats,
            // with or without braces or hyphens, are accepted.
            if (!Guid.TryParse(guidAsString, out output))
            {
                throw new ArgumentException(string.Format("The param: {0} could not be cast to a Guid", paramName));
            }
            return output;
        }
    }
}
