/*
 * Serializable link between a controller and a business entity, with both ids held to a minimum of
 * 1 by MinValue.
 */
using Telsarel.Libraries.Validation;
using System.Runtime.Serialization;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [DataContract]
    public class Assignment
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember][MinValue(1)]
        public int ControllerId { get; set; }
        [DataMember][MinValue(1)]
        public int BusinessEntityId { get; set; }

    }
}
