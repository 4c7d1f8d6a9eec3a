/*
 * Data-contract record that ties an integer Id and a Guid to a machine identifier string.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [DataContract]
    public class ControllerRegistration
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public Guid Guid { get; set; }

        /// <summary>
        /// The MaxLength annotation caps the identifier at 255 characters wherever DataAnnotations
        /// validation is applied.
        /// </summary>
        [DataMember]
        [MaxLength(255)]
        public String MachineIdentifier { get; set; }
    }
}
