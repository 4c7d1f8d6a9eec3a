using System;

namespace Telsarel.Communication.Hosting.Exceptions
{
    /// <summary>
    /// The request conflicts with the current state of the resource. ServiceHost sends it back as a ServiceFault.
    /// </summary>
    [Serializable]
    public class ConflictException : Exception
    {
        public ConflictException() : base() {}

        public ConflictException(string message) : base(message) {}

        public ConflictException(string message, Exception innerException) : base(message, innerException) {}
    }
}
