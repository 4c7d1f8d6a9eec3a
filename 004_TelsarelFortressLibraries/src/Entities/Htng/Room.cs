/*
 * Room keyed by a string Id, unlike the integer ids elsewhere, together with the stays that use
 * it. RoomStay.RoomId refers back to this Id.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using System.ComponentModel.DataAnnotations;

namespace Telsarel.Fortress.Libraries.Entities.Htng
{
    [DataContract]
    public class Room
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        [MappingAlias(AllowedDirections = MappingDirection.Out)]
        public List<RoomStay> RoomStays { get; set; }
    }
}
