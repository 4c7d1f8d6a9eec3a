/*
 * Reservation keyed by Id that lists its guest assignments. Each ReservationGuestAssignment points
 * back to it through ReservationId and its Reservation property.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using System.ComponentModel.DataAnnotations;

namespace Telsarel.Fortress.Libraries.Entities.Htng
{
    [DataContract]
    public class Reservation
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public List<ReservationGuestAssignment> ReservationGuestAssignments { get; set; }
    }
}
