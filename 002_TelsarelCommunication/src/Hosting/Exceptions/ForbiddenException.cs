using System;

namespace Telsarel.Communication.Hosting.Exceptions
{
    /// <summary>
    /// The caller is not allowed to perform this operation. ServiceHost sends it back as a ServiceFault.
    /// </summary>
    [Serializable]
    public class ForbiddenException : Exception
    {
        public ForbiddenException() : base() {}

        public ForbiddenException(string message) : base(message) {}

        public ForbiddenException(string message, Exception innerException) : base(message, innerException) {}
    }
}
