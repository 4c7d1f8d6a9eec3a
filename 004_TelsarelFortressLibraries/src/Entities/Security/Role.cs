/*
 * Serializable role record: an id and name owned by a business entity, custom and system flags, a
 * free-form property bag, a listing mask and audit fields, all exposed as data members.
 */
namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Fortress object representing a Role.
    /// </summary>
    [DataContract]
    public class Role {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public bool IsCustom { get; set; }

        /// <summary>
        /// Held as a list of pairs rather than a dictionary, so it keeps insertion order and allows
        /// repeated keys; it is null unless assigned.
        /// </summary>
        [DataMember]
        public List<KeyValuePair<string, string>> PropertyBag { get; set; }

        [DataMember]
        public DateTime LastUpdateDateTime { get; set; }

        [DataMember]
        public int LastUpdateUserId { get; set; }

        [DataMember]
        public bool IsSystem { get; set; }

        //Used for Role Listing Mask
        [DataMember]
        public int BusinessEntityRoleMask { get; set; }
    }
}
