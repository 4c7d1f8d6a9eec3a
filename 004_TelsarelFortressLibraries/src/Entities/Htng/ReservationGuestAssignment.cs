/*
 * Join record linking one Reservation to one Guest, holding both the id fields and the objects
 * they name. The ids and the objects are set separately, and nothing here keeps them in agreement.
 */
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using System.ComponentModel.DataAnnotations;

namespace Telsarel.Fortress.Libraries.Entities.Htng
{
    [DataContract]
    public class ReservationGuestAssignment
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int ReservationId { get; set; }
        /// <summary>
        /// Marked for the Out mapping direction only, unlike the Guest property below.
        /// </summary>
        [DataMember]
        [MappingAlias(AllowedDirections = MappingDirection.Out)]
        public Reservation Reservation { get; set; }
        [DataMember]
        public int GuestId { get; set; }
        [DataMember]
        public Guest Guest { get; set; }
    }
}
