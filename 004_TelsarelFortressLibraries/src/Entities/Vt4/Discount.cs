/*
 * WCF data contract for a discount of a merchant: a name, an Amount qualified by the IsDollar
 * flag, an editable flag, a GUID, a last-update stamp and a list of Role objects from the security
 * entities namespace.
 */
using Telsarel.Fortress.Libraries.Entities.Security;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class Discount
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int MerchantId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public decimal Amount { get; set; }

        [DataMember]
        public bool IsDollar { get; set; }

        [DataMember]
        public bool IsEditable { get; set; }

        [DataMember]
        public DateTime LastUpdateDateTime { get; set; }

        [DataMember]
        public int LastUpdateUserId { get; set; }

        [DataMember]
        public Guid GUID { get; set; }

        [DataMember]
        public List<Role> Roles { get; set; }
    }
}
