using System;

namespace Telsarel.Communication.Hosting.Exceptions
{
    /// <summary>
    /// The caller is not authenticated. ServiceHost sends it back as a ServiceFault.
    /// </summary>
    [Serializable]
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException() : base() {}

        public UnauthorizedException(string message) : base(message) {}

        public UnauthorizedException(string message, Exception innerException) : base(message, innerException) {}
    }
}
