/*
 * Links a business entity to a PMS type by PMSTypeId, with a DisplayName and the last-update time
 * and user id. BusinessEntityPMSSettings points to a row here through BusinessEntityPMSId.
 */
using System;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class BusinessEntityPMS
    {
        #region Properties

        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int BusinessEntityId { get; set; }
        [DataMember]
        public int PMSTypeId { get; set; }
        [DataMember]
        public DateTime LastUpdatedDateTime { get; set; }
        [DataMember]
        public int LastUpdatedUserId { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        #endregion
    }
}
