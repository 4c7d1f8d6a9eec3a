/*
 * Join record linking one Reservation to one RoomStay by ids and by objects, which are set
 * separately and not checked against each other.
 */
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using System.ComponentModel.DataAnnotations;

namespace Telsarel.Fortress.Libraries.Entities.Htng
{
    [DataContract]
    public class ReservationRoomStayAssignment
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int ReservationId { get; set; }
        [DataMember]
        public Reservation Reservation { get; set; }
        [DataMember]
        public int RoomStayId { get; set; }
        /// <summary>
        /// In this class only RoomStay carries the Out-only mapping mark; Reservation does not.
        /// </summary>
        [DataMember]
        [MappingAlias(AllowedDirections = MappingDirection.Out)]
        public RoomStay RoomStay { get; set; }
    }
}
