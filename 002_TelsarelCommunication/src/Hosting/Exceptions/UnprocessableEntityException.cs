using System;

namespace Telsarel.Communication.Hosting.Exceptions
{
    /// <summary>
    /// The request is well formed but cannot be processed. ServiceHost sends it back as a ServiceFault.
    /// </summary>
    [Serializable]
    public class UnprocessableEntityException : Exception
    {
        public UnprocessableEntityException() : base() {}

        public UnprocessableEntityException(string message) : base(message) {}

        public UnprocessableEntityException(string message, Exception innerException) : base(message, innerException) {}
    }
}
