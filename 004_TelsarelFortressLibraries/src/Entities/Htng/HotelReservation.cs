/*
 * Groups two lists of assignments, guest-to-reservation and room-stay-to-reservation, without an
 * Id of its own. Either list stays null until it is set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using System.ComponentModel.DataAnnotations;

namespace Telsarel.Fortress.Libraries.Entities.Htng
{
    [DataContract]
    public class HotelReservation
    {
        [DataMember]
        public List<ReservationGuestAssignment> ReservationGuestAssignments { get; set; }
        [DataMember]
        public List<ReservationRoomStayAssignment> ReservationRoomStayAssignments { get; set; }
    }
}
