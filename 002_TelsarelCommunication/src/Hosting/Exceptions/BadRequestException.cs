using System;

namespace Telsarel.Communication.Hosting.Exceptions
{
    /// <summary>
    /// The request is malformed or has invalid arguments. ServiceHost sends it back as a ServiceFault.
    /// </summary>
    [Serializable]
    public class BadRequestException : Exception
    {
        public BadRequestException() : base() {}

        public BadRequestException(string message) : base(message) {}

        public BadRequestException(string message, Exception innerException) : base(message, innerException) {}
    }
}
