/*
 * Checks that DefaultSerializer round-trips a fault reply. A Message with a key-value header and a
 * serialized ServiceFault as its content is serialized and read back, then its id, reply link,
 * fault flag, header and inner fault are compared with the original.
 */
using System;
using Telsarel.Communication.Hosting;
using Telsarel.Communication.Messaging;
using Telsarel.Communication.Messaging.Serializers;
using Xunit;

namespace Telsarel.Tests.Communication
{
    public class DefaultSerializerTests
    {
        [Fact]
        public void Message_with_fault_content_round_trips()
        {
            var serializer = new DefaultSerializer();
            var message = new Message { RespondingTo = Guid.NewGuid(), IsFault = true, MessageType = "T" };
            message.AddKeyValueHeader("SVC_METHOD_NAME", "Get");
            message.Content = serializer.Serialize(new ServiceFault { Message = "m", Type = FaultType.Conflict });

            // The fault is serialized twice, first into Content and then as part of the whole
            // message, so the nested fault text must come back intact for the later Deserialize to
            // read it.
            var copy = serializer.Deserialize<Message>(serializer.Serialize(message));

            Assert.Equal(message.Id, copy.Id);
            Assert.Equal(message.RespondingTo, copy.RespondingTo);
            Assert.True(copy.IsFault);
            Assert.Equal("Get", copy.GetHeaderValue("SVC_METHOD_NAME"));
            var fault = (ServiceFault)serializer.Deserialize(typeof(ServiceFault), copy.Content);
            Assert.Equal(FaultType.Conflict, fault.Type);
            Assert.Equal("m", fault.Message);
        }
    }
}
