/*
 * Serializable, audited configuration template: a named Config string owned by a business entity,
 * with the time and user id of its last update.
 */
using Telsarel.Products.Libraries.Contracts;
using System;
using System.Runtime.Serialization;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [DataContract]
    public class ConfigTemplate : IAuditedEntity
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public string Config { get; set; }

        [DataMember]
        public DateTime LastUpdatedAt { get; set; }

        [DataMember]
        public int LastUpdatedBy { get; set; }
    }
}
