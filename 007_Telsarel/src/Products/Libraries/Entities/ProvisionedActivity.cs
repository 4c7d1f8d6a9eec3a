/*
 * A serializable data contract telling whether an activity, identified by product and activity
 * keys, is provisioned for a business entity and its owning entity.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Products.Libraries.Entities
{
    [DataContract]
    public class ProvisionedActivity
    {
        [DataMember]
        public int BusinessEntityId { get; set; }
        [DataMember]
        public int OwningBusinessEntityId { get; set; }
        [DataMember]
        public Guid ProductKey { get; set; }
        [DataMember]
        public Guid ActivityKey { get; set; }
        [DataMember]
        public bool IsProvisioned { get; set; }
    }
}
