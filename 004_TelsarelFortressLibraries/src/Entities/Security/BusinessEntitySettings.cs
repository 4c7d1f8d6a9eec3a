/*
 * One named setting for a business entity and application group, grouped by SettingGroup. Value is
 * always a string, so callers convert it to the type they need. IsInherited and IsActive are plain
 * flags with no logic here, and VersionKey is a Guid.
 */
using System;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class BusinessEntitySettings
    {
        #region Properties

        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int BusinessEntityId { get; set; }
        [DataMember]
        public int ApplicationGroupId { get; set; }
        [DataMember]
        public string SettingGroup { get; set; }
        [DataMember]
        public string SettingName { get; set; }
        [DataMember]
        public bool IsInherited { get; set; }
        [DataMember]
        public bool IsActive { get; set; }
        [DataMember]
        public string Value { get; set; }
        [DataMember]
        public DateTime LastUpdatedAt { get; set; }
        [DataMember]
        public int LastUpdatedBy { get; set; }
        [DataMember]
        public Guid VersionKey { get; set; }
        #endregion
    }
}
