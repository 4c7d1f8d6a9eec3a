/*
 * Settings for one BusinessEntityPMS row, adding a MerchantId and a ConnectionString and repeating
 * PMSTypeId alongside a PMSName. Every property is a data member, so ConnectionString travels with
 * each serialized copy of this object.
 */
using System;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class BusinessEntityPMSSettings
    {
        #region Properties

        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int BusinessEntityPMSId { get; set; }
        [DataMember]
        public int MerchantId { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public string ConnectionString { get; set; }
        [DataMember]
        public System.DateTime LastUpdatedDateTime { get; set; }
        [DataMember]
        public int LastUpdatedUserId { get; set; }
        [DataMember]
        public int PMSTypeId { get; set; }
        [DataMember]
        public string PMSName { get; set; }
        #endregion
    }
}
