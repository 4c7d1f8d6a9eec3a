/*
 * Audited record of an application tied to a business entity, an owning business entity and an
 * application group, with its name, domain and subdomain. It implements IAuditedEntity, and
 * LastUpdatedAt and LastUpdatedBy hold the time and user id of the last change.
 */
using System;
using System.Runtime.Serialization;
using Telsarel.Products.Libraries.Contracts;
using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class AppRecord : IAuditedEntity
    {
        #region Properties

        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int BusinessEntityId { get; set; }
        [DataMember]
        public int OwningBusinessEntityId { get; set; }
        [DataMember]
        public int ApplicationGroupId { get; set; }
        [DataMember]
        public string AppName { get; set; }
        [DataMember]
        public string Domain { get; set; }
        [DataMember]
        public string SubDomain { get; set; }
        [DataMember]
        public DateTime LastUpdatedAt { get; set; }
        [DataMember]
        public int LastUpdatedBy { get; set; }
        #endregion
    }
}
