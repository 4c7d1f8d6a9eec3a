/*
 * Covers component configuration JSON: merging a partial config over a profile config, validating
 * it against a JSON schema, encrypting it with a key container, and a schema validator that
 * accepts numbers written as strings. ProfileConfig and Schema are shared by the tests; the schema
 * only requires coreGlobal with an integer port.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Xunit;

namespace Telsarel.Tests.Welbetor
{
    public class ComponentConfigTests
    {
        private const string ProfileConfig = "{\"coreGlobal\":{\"name\":\"front\",\"port\":1},\"deviceConfig\":{\"device\":[{\"deviceType\":\"ped\",\"terminalList\":\"T1\",\"ip\":\"10.0.0.1\"}]}}";
        private const string Schema = "{\"type\":\"object\",\"required\":[\"coreGlobal\"],\"properties\":{\"coreGlobal\":{\"type\":\"object\",\"required\":[\"port\"],\"properties\":{\"port\":{\"type\":\"integer\"}}}}}";

        [Fact]
        public void W3_partial_config_merges_into_the_profile_config_and_is_validated_against_the_schema()
        {
            var partial = "{\"coreGlobal\":{\"port\":2},\"deviceConfig\":{\"device\":[{\"deviceType\":\"ped\",\"terminalList\":\"T1\",\"ip\":\"10.0.0.2\"}]}}";

            // The partial's port overrides the profile's, keys absent from the partial such as
            // name survive, and the device entry comes from the partial.
            var merged = JObject.Parse(ComponentConfig.MergePartialConfigJson(partial, ProfileConfig));

            Assert.Equal(2, (int)merged["coreGlobal"]["port"]);
            Assert.Equal("front", (string)merged["coreGlobal"]["name"]);
            Assert.Equal("10.0.0.2", (string)merged["deviceConfig"]["device"][0]["ip"]);

            var schema = new ComponentConfigSchema { Schema = Schema };
            // IsValidConfig accepts a JObject config; a string port fails this plain schema check,
            // unlike in FlexibleSchemaValidator below.
            Assert.True(new ComponentConfig { Config = merged }.IsValidConfig(schema));
            Assert.False(new ComponentConfig { Config = JObject.Parse("{\"coreGlobal\":{\"port\":\"two\"}}") }.IsValidConfig(schema));

            var component = new ComponentConfig { Config = ProfileConfig };
            // MergeComponentConfig returns a config whose Config holds JSON text; here port 3
            // replaces 1 and passes the schema.
            Assert.Equal(3, (int)JObject.Parse((string)component.MergeComponentConfig("{\"coreGlobal\":{\"port\":3}}", Schema).Config)["coreGlobal"]["port"]);
            // A partial whose coreGlobal is empty makes MergeComponentConfig return null rather
            // than a config.
            Assert.Null(component.MergeComponentConfig("{\"coreGlobal\":{}}", Schema));
        }

        [Fact]
        public void W3_config_is_protected_and_unprotected_with_the_service_key()
        {
            // Protect and Unprotect take the container name, so both must run inside this block
            // while the container exists.
            using (var container = new TestKeyContainer("telsarel-test-component-config", TestKeyContainer.FixedKeyXml))
            {
                var component = new ComponentConfig { Config = ProfileConfig };

                component.Protect(container.Name);
                Assert.True(component.IsProtected);
                // Once protected, the Config text no longer contains the plain key names.
                Assert.DoesNotContain("coreGlobal", (string)component.Config);

                component.Unprotect(container.Name);
                Assert.False(component.IsProtected);
                Assert.Equal("front", (string)JObject.Parse((string)component.Config)["coreGlobal"]["name"]);
            }
        }

        /// <summary>
        /// Each case gives the expected result and the start of the error message; an empty
        /// expected message matches any text, since every string starts with "".
        /// </summary>
        [Theory]
        [InlineData("{\"coreGlobal\":{\"port\":\"65000\"}}", true, "")]
        [InlineData("{\"coreGlobal\":{\"port\":\"many\"}}", false, "IntegerExpected")]
        [InlineData("{\"coreGlobal\":{\"port\":", false, "Invalid JSON")]
        public void FlexibleSchemaValidator_takes_numbers_written_as_strings(string json, bool valid, string message)
        {
            var validator = new FlexibleSchemaValidator(Newtonsoft.Json.Schema.JSchema.Parse(Schema));

            Assert.Equal(valid, validator.IsValid(new JsonTextReader(new System.IO.StringReader(json)), out var errorMessage));
            Assert.StartsWith(message, errorMessage);
        }
    }
}
