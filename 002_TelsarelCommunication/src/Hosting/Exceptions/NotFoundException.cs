using System;

namespace Telsarel.Communication.Hosting.Exceptions
{
    /// <summary>
    /// The requested resource was not found. ServiceHost sends it back as a ServiceFault.
    /// </summary>
    [Serializable]
    public class NotFoundException : Exception
    {
        public NotFoundException() : base() {}

        public NotFoundException(string message) : base(message) {}

        public NotFoundException(string message, Exception innerException) : base(message, innerException) {}
    }
}
