/*
 * Tests three helpers for loosely typed data. The first is a path reader that walks dotted names
 * and bracketed indexes through JSON or plain objects. The second is a dynamic bag that reads
 * absent members without throwing. The third is a mapper that copies members by name into a new
 * type. Each test builds its input inline, so no state is shared between tests.
 */
using Newtonsoft.Json.Linq;
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Mapping;
using Xunit;

namespace Telsarel.Tests.Libraries
{
    public class DynamicMappingTests
    {
        /// <summary>
        /// Port is a field here but a property on the DTO, so the mapping test also shows that
        /// fields are copied onto same-named properties.
        /// </summary>
        public class Agent { public string InstallLocation { get; set; } public int Port; }
        public class AgentDto { public string InstallLocation { get; set; } public int Port { get; set; } public string Extra { get; set; } }

        [Fact]
        public void GetValueOrDefault_walks_dotted_paths_and_indexes_in_json()
        {
            dynamic config = JObject.Parse("{\"agent\":{\"installLocation\":\"C:\\\\Agent\",\"devices\":[{\"name\":\"a\"},{\"name\":\"b\"}]}}");

            Assert.Equal("C:\\Agent", (string)DynamicHelper.GetValueOrDefault<string>(config, "agent.installLocation"));
            Assert.Equal("b", (string)DynamicHelper.GetValueOrDefault<string>(config, "agent.devices[1].name"));
            // Index 5 lies past the two-element array and a missing segment ends the walk early;
            // both give null rather than an exception.
            Assert.Null(DynamicHelper.GetValueOrDefault<string>(config, "agent.devices[5].name"));
            Assert.Null(DynamicHelper.GetValueOrDefault<string>(config, "agent.missing.deeper"));
            // The member holds a string but int is requested, and the expected result is the
            // default 0 rather than a conversion or an exception.
            Assert.Equal(0, (int)DynamicHelper.GetValueOrDefault<int>(new Agent { InstallLocation = "x" }, "InstallLocation"));
            Assert.Equal("x", (string)DynamicHelper.GetValueOrDefault<string>(new Agent { InstallLocation = "x" }, "InstallLocation"));
        }

        [Fact]
        public void SafeDynamicObject_reads_missing_members_as_null_or_value_default()
        {
            dynamic bag = new SafeDynamicObject();
            bag.Name = "agent";
            bag.Count = 3;

            Assert.Equal("agent", (string)bag.Name);
            Assert.Null(bag.Missing);
            Assert.Equal(0, (int)bag.GetValueOrDefault<int>().Missing);
            Assert.Equal(3, (int)bag.GetValueOrDefault<int>().Count);
            Assert.Equal("{Name=agent, Count=3}", (string)bag.ToLog());
        }

        [Fact]
        public void AutoMapper_copies_members_by_name_between_types()
        {
            var dto = new Agent { InstallLocation = "/opt/agent", Port = 8080 }.Map<AgentDto>();
            Assert.Equal("/opt/agent", dto.InstallLocation);
            Assert.Equal(8080, dto.Port);
            Assert.Null(dto.Extra);
            Assert.Null(((Agent)null).Map<AgentDto>());
        }
    }
}
