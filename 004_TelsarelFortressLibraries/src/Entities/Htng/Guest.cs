/*
 * Serializable guest record with an integer Id and name parts. ReservationGuestAssignment refers
 * to it by GuestId and links it to a Reservation.
 */
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using System.ComponentModel.DataAnnotations;

namespace Telsarel.Fortress.Libraries.Entities.Htng
{
    [DataContract]
    public class Guest
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Prefix { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string LastName { get; set; }
    }
}
