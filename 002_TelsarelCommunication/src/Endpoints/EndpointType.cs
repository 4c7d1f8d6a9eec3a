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
        Responder,
        /// <summary>
        /// The end that initiates requests and receives their responses: another name for Requestor.
        /// </summary>
        Initiator = Requestor
    }
}
