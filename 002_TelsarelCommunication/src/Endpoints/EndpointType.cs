using System.Runtime.Serialization;

namespace Telsarel.Communication.Endpoints
{
    /// <summary>
    /// Serialized by member name, so renaming a member breaks peers.
    /// </summary>
    [DataContract]
    public enum EndpointType
    {
        [EnumMember]
        Requestor,
        [EnumMember]
        Responder
    }
}
