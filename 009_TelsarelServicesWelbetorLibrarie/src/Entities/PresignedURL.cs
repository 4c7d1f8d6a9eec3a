/*
 * Serializable data contract pairing an integer id with a URL string.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [Serializable]
    [DataContract]
    public class PresignedURL
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Url { get; set; }
    }
}
