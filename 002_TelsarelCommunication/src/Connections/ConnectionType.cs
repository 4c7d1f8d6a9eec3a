/*
 * Data-contract enum naming a connection's role, serialized by member name.
 */
using System.Runtime.Serialization;

namespace Telsarel.Communication.Connections
{
    [DataContract]
    public enum ConnectionType
    {
        [EnumMember]
        Requestor,
        [EnumMember]
        Responder,
        [EnumMember]
        Listener
    }
}
