using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    /// <summary>
    /// Full business entity record, including flags, audit fields and a property bag.
    /// </summary>
    [DataContract]
    public class BusinessEntity : BusinessEntitySummary
    {
        #region Constant/Static

        /// <summary>
        /// Type id values that callers compare against BusinessEntityTypeId.
        /// </summary>
        public const int MERCHANT_TYPE = 1; //Storing static constants like this is bad, don't repeat this for entities that aren't lookups that don't change
        public const int ORGANIZATION_TYPE = 2; //Storing static constants like this is bad, don't repeat this for entities that aren't lookups that don't change

        #endregion

        #region Properties

        [DataMember]
        public int BusinessEntityTypeId { get; set; }
        [DataMember]
        public int BusinessEntitySubTypeId { get; set; }
        [DataMember]
        public bool IsRoot { get; set; }
        /// <summary>
        /// CreateAsRoot is a request flag used on creation. IsRoot describes an entity that already
        /// exists.
        /// </summary>
        [DataMember]
        public bool CreateAsRoot { get; set; }
        [DataMember]
        public bool CanManageChildren { get; set; }

        /// <summary>
        /// Not a DataMember, so the property bag is not sent in WCF messages and arrives null on
        /// the receiving side.
        /// </summary>
        public List<KeyValuePair<string, string>> PropertyBag { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public DateTime LastUpdateDateTime { get; set; }

        [DataMember]
        public int LastUpdateUserId { get; set; }

        [DataMember]
        public Guid GUID { get; set; }

        [DataMember]
        public string BaseImagePath { get; set; }

        #endregion

    }
}
