/*
 * Checks that Map<T> copies some members in one direction only. Room.RoomStays reaches a plain
 * record but is not copied back, and PasswordSettings.ValidationInstructions is not copied out at
 * all.
 */
using System.Collections.Generic;
using Telsarel.Fortress.Libraries.Entities.Htng;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Libraries.Mapping;
using Xunit;

namespace Telsarel.Tests.Fortress
{
    public class MappingDirectionTests
    {
        /// <summary>
        /// These records mirror the entity property names and carry no mapping attributes, so what
        /// gets copied depends only on the entity side.
        /// </summary>
        public class RoomRecord
        {
            public string Id { get; set; }
            public List<RoomStay> RoomStays { get; set; }
        }

        public class PasswordSettingsRecord
        {
            public int MinimumNumberOfCharacters { get; set; }
            public List<string> ValidationInstructions { get; set; }
        }

        [Fact]
        public void Outbound_members_map_only_out_and_inbound_members_only_in()
        {
            var record = new Room { Id = "101", RoomStays = new List<RoomStay> { new RoomStay() } }.Map<RoomRecord>();
            Assert.Single(record.RoomStays);

            var room = record.Map<Room>();
            Assert.Equal("101", room.Id);
            // Id comes back but RoomStays stays null, because the list maps out and never in.
            Assert.Null(room.RoomStays);

            var settings = new PasswordSettings { MinimumNumberOfCharacters = 8 }.Map<PasswordSettingsRecord>();
            Assert.Equal(8, settings.MinimumNumberOfCharacters);
            Assert.Null(settings.ValidationInstructions);
        }
    }
}
