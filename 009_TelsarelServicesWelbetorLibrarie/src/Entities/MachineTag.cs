/*
 * A text tag on a machine. Validation requires MachineId of at least 1 and a non-empty Tag of at
 * most 20 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using Telsarel.Libraries.Validation;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [DataContract]
    public class MachineTag
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [MinValue(1)]
        public int MachineId { get; set; }

        [DataMember]
        [Required]
        [MaxLength(20)]
        public string Tag { get; set; }
        
    }
}
