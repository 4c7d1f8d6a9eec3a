/*
 * Holds one installation record, serialized by both data contracts and opt-in Json.NET, so only
 * members marked DataMember travel. The dynamic Manifest is not marked, so it travels as the text
 * in _internalManifestRepresentation and is rebuilt from that text after deserialization.
 */
using Newtonsoft.Json;
using Telsarel.Products.Libraries.Contracts;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [DataContract]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class Installation : IAuditedEntity
    {
        public const int VerificationIdRange = 8;

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public Guid PermanentId { get; set; }

        [DataMember]
        public InstallationType Type { get; set; }

        [DataMember]
        public string VerificationId { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public int? MachineId { get; set; }

        /// <summary>
        /// Unmarked, so both serializers skip it under opt-in rules.
        /// </summary>
        public dynamic Manifest { get; set; }

        [DataMember]
        public string _internalManifestRepresentation { get; set; }

        /// <summary>
        /// Only code inside the class can set this value.
        /// </summary>
        [DataMember]
        public Boolean IsPreProcessed { get; private set; }

        [DataMember]
        public DateTime LastUpdatedAt { get; set; }

        [DataMember]
        public int LastUpdatedBy { get; set; }

        [DataMember]
        public string AwsApiKey { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public int DownloadCount { get; set; }

        [DataMember]
        public int? ProfileId { get; set; }

        [DataMember]
        public int? ProfileBusinessEntityId { get; set; }

        /// <summary>
        /// Only the text form travels, so Manifest is rebuilt from it after deserialization. A Manifest that is
        /// already set is kept.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Whitespace-only text counts as absent, so Manifest stays null.
            if (Manifest == null && !string.IsNullOrWhiteSpace(_internalManifestRepresentation))
            {
                // With no target type, Json.NET builds JToken objects: for example, the text
                // {"a":1} becomes a JObject, so Manifest.a works through dynamic.
                Manifest = JsonConvert.DeserializeObject(_internalManifestRepresentation);
            }
        }

        public HashAlgorithm WelbetorTaskHashingAlgorithm()
        {
            // Each call returns a new instance, so callers share no hashing state and each must
            // dispose its own.
            return new SHA512CryptoServiceProvider();
        }
    }
}
