using System;

namespace Telsarel.Libraries.Mapping
{
    /// <summary>
    /// Thrown by AutoMapper when a mapping fails; the failure itself is the inner exception.
    /// </summary>
    public class MappingException : Exception
    {
        public MappingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
