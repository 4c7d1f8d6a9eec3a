using System.Runtime.Serialization;
namespace Telsarel.Communication.Connections.PacketStack.Processors
{
    /// <summary>
    /// A struct, but copies share the same Key and IV arrays, so changing bytes through one copy
    /// shows in all.
    /// </summary>
    [DataContract]
    public struct SessionKeyInfo
    {
        /// <summary>
        /// The symmetric key.
        /// </summary>
        [DataMember]
        public byte[] Key;

        /// <summary>
        /// The Initialization Vector.
        /// </summary>
        [DataMember]
        public byte[] IV;
    }
}
