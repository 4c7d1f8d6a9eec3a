/*
 * One stay in a Room, tied to reservations through ReservationRoomStayAssignment and to its
 * charges through RoomStayCharge.RoomStayId.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using System.ComponentModel.DataAnnotations;

namespace Telsarel.Fortress.Libraries.Entities.Htng
{
    [DataContract]
    public class RoomStay
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string RoomId { get; set; }
        /// <summary>
        /// Room lists its RoomStays and each RoomStay holds its Room, so the object graph is cyclic
        /// when both sides are filled.
        /// </summary>
        [DataMember]
        public Room Room { get; set; }
        [DataMember]
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Nullable, so a stay with no end yet can be held; StartDate is never null.
        /// </summary>
        [DataMember]
        public DateTime? EndDate { get; set; }
        [DataMember]
        [MappingAlias(AllowedDirections = MappingDirection.Out)]
        public List<RoomStayCharge> RoomStayCharges { get; set; }
        [DataMember]
        public List<ReservationRoomStayAssignment> ReservationRoomStayAssignments { get; set; }
    }
}
