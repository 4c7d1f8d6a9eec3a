using System.Runtime.Serialization;

namespace Telsarel.Communication.Hosting.Rest
{
    /// <summary>
    /// Return type of REST operations that send raw bytes: the body and its content type.
    /// </summary>
    [DataContract]
    public class ByteResponse
    {
        [DataMember]
        public byte[] Content { get; set; }

        [DataMember]
        public string ContentType { get; set; }
    }
}
