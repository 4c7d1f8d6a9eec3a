/*
 * Lookup that pairs an integer Id with a Description for business entity types.
 */
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;


namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class BusinessEntityType
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Description { get; set; }
    }
}
