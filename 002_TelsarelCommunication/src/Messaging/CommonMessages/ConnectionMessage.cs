/*
 * Internal data contract pairing an endpoint name with the message types it handles, both
 * serialized as data members.
 */
using Telsarel.Communication.Messaging.Serializers;
using System.Runtime.Serialization;

namespace Telsarel.Communication.Messaging.CommonMessages
{
    [DataContract]
    internal class ConnectionMessage
    {
        [DataMember]
        public string EndpointName { get; set; }
        [DataMember]
        public string[] MessageTypesHandled { get; set; }
    }
}
