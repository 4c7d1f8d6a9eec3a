/*
 * Tests Installation.PreProcess, which turns manifest text received from the server into component
 * entries with normalized keys. FromServer builds an installation as it arrives, with the manifest
 * only in _internalManifestRepresentation. DataLayerWithProfile mocks the data layer so that
 * profile 7 of business entity 3 returns a given config. The tests cover a new installation (type
 * 10), an existing one (type 30) that must not touch the data layer, and a profile whose
 * microsBridge section asks for an install, which throws.
 */
using System;
using System.IO;
using Moq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Contracts;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Xunit;

namespace Telsarel.Tests.Welbetor
{
    public class InstallationTests
    {
        // As the Welbetor API sends it: the manifest travels only as text.
        private static Installation FromServer(int type, JObject component)
        {
            var manifest = new JObject
            {
                ["agent"] = new JObject { ["installLocation"] = "/opt/agent", ["downloadLocation"] = "http://127.0.0.1/files/agent.zip" },
                ["components"] = new JArray(component)
            };
            // Serializing an anonymous object and deserializing it as Installation mimics the wire
            // format, so PreProcess starts from text and not from a prebuilt Manifest.
            return JsonConvert.DeserializeObject<Installation>(JsonConvert.SerializeObject(new { Id = 5, Type = type, BusinessEntityId = 3, _internalManifestRepresentation = manifest.ToString() }));
        }

        private static Mock<WelbetorCoreDataLayer> DataLayerWithProfile(string profileConfig)
        {
            var dataLayer = new Mock<WelbetorCoreDataLayer>();
            // Only the call for business entity 3 and profile 7 is set up; other arguments get the
            // mock's default result.
            dataLayer.Setup(d => d.GetComponentProfile(3, 7)).Returns(new ComponentProfile { Config = JObject.Parse(profileConfig) });
            return dataLayer;
        }

        [Fact]
        public void W4_new_installation_manifest_is_preprocessed_from_the_server_text()
        {
            var installation = FromServer(10, new JObject
            {
                ["type"] = 1, ["runInstall"] = true, ["downloadLocation"] = "http://127.0.0.1/files/utg2setup.exe",
                ["installLocation"] = "/opt/shift4", ["profileId"] = 7, ["profileBusinessEntityId"] = 3, ["extra"] = "dropped"
            });
            var dataLayer = DataLayerWithProfile("{\"microsBridge\":{\"installMicrosBridge\":false}}");

            // PreProcess uses the data layer for the profile lookup and returns true on success.
            Assert.True(installation.PreProcess(dataLayer.Object));

            JObject component = installation.Manifest.components[0];
            Assert.True(installation.IsPreProcessed);
            // After preprocessing, type becomes Type, installLocation becomes InstallLocationRoot,
            // profileBusinessEntityId becomes BusinessEntityId, and unknown keys such as extra are
            // dropped.
            Assert.Equal(1, (int)component["Type"]);
            Assert.True((bool)component["runInstall"]);
            Assert.Equal("http://127.0.0.1/files/utg2setup.exe", (string)component["downloadLocation"]);
            Assert.Equal("/opt/shift4", (string)component["InstallLocationRoot"]);
            Assert.Equal(7, (int)component["profileId"]);
            Assert.Equal(3, (int)component["BusinessEntityId"]);
            Assert.Null(component["extra"]);
            // A connection string is generated whose executable path is built under the install
            // location.
            Assert.Equal(Path.Combine("/opt/shift4", "utg2", "utg2.exe"), (string)JObject.Parse((string)component["connectionString"])["UtgExeFilePath"]);
            // A profile with installMicrosBridge false leaves no microsBridge section on the
            // manifest.
            Assert.Null(installation.Manifest.microsBridge);
            dataLayer.Verify(d => d.GetComponentProfile(3, 7));
        }

        [Fact]
        public void Existing_installation_keeps_the_utg_defaults_and_takes_no_profile()
        {
            var installation = FromServer(30, new JObject { ["type"] = 1, ["installLocation"] = "/opt/shift4/utg2", ["profileId"] = 7, ["profileBusinessEntityId"] = 3 });

            // A strict mock throws on any call, so passing shows that an existing installation
            // never fetches the profile.
            Assert.True(installation.PreProcess(new Mock<WelbetorCoreDataLayer>(MockBehavior.Strict).Object));

            JObject component = installation.Manifest.components[0];
            Assert.False((bool)component["runInstall"]);
            // profileId is kept as an explicit JSON null rather than removed.
            Assert.Equal(JTokenType.Null, component["profileId"].Type);
            Assert.Equal("/opt/shift4/utg2", (string)component["installLocation"]);
        }

        [Fact]
        public void Micros_bridge_profile_without_a_product_stops_the_preprocessing()
        {
            var installation = FromServer(10, new JObject { ["type"] = 1, ["installLocation"] = "/opt/shift4", ["profileId"] = 7, ["profileBusinessEntityId"] = 3 });
            var dataLayer = DataLayerWithProfile("{\"microsBridge\":{\"installMicrosBridge\":true}}");

            // The failure leaves IsPreProcessed false, so the installation is not marked as
            // processed.
            Assert.Throws<InvalidOperationException>(() => installation.PreProcess(dataLayer.Object));
            Assert.False(installation.IsPreProcessed);
        }
    }
}
