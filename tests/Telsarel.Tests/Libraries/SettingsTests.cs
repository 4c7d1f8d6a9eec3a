/*
 * Tests the settings helper against the test app.config. It covers typed reads with fallbacks,
 * saving and deleting entries, parsing lists of ip:port pairs, and values encrypted with an RSA
 * key container. SavedValue reopens the configuration from disk, so checks see what was actually
 * written rather than a cached copy.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using Telsarel.Libraries.Settings;
using Xunit;
using RSA = Telsarel.Libraries.Encryption.RSA;

namespace Telsarel.Tests.Libraries
{
    public class SettingsTests
    {
        // Mono caches appSettings after the first read (RefreshSection does not reload it) and does not save removals.
        private static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;

        private static string SavedValue(string name) => ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[name]?.Value;

        [Fact]
        public void Settings_are_read_from_the_app_config_and_saved_to_it()
        {
            Assert.Equal(42, SettingsHelper.GetIntegerSetting("Test:Count", 0));
            Assert.Equal("42", SettingsHelper.GetStringSetting("Test:Count", "x"));
            Assert.Equal(7, SettingsHelper.GetIntegerSetting("Test:Missing", 7));

            SettingsHelper.SetSetting("Test:Saved", "5");
            Assert.Equal("5", SavedValue("Test:Saved"));
            // The read-back and removal checks run only off Mono, for the reasons noted at the top
            // of the class.
            if (!OnMono) { Assert.Equal(5, SettingsHelper.GetIntegerSetting("Test:Saved")); }
            SettingsHelper.DeleteSetting("Test:Saved");
            if (!OnMono) { Assert.Null(SavedValue("Test:Saved")); }
        }

        [Theory]
        [InlineData("Test:FlagTrue", true, true, null)]
        [InlineData("Test:FlagOne", null, false, 1)]
        [InlineData("Test:Blank", null, false, null)]
        [InlineData("Test:Missing", null, false, null)]
        public void Bool_and_int_settings_fall_back_when_missing_or_unparsable(string name, bool? flag, bool flagOrDefault, int? number)
        {
            // Test:FlagOne reads as integer 1 but not as a bool. For blank, missing or non-bool
            // values, the nullable read gives null and the overload with a default gives false.
            Assert.Equal(flag, SettingsHelper.GetBooleanSetting(name));
            Assert.Equal(flagOrDefault, SettingsHelper.GetBooleanSetting(name, false));
            Assert.Equal(number, SettingsHelper.GetIntegerSetting(name));
        }

        [Theory]
        [InlineData("Test:Hosts", true, 2)]
        [InlineData("Test:HostsBadIp", false, 1)]
        [InlineData("Test:HostsBadPort", false, 0)]
        public void Host_address_lists_parse_ip_port_pairs(string name, bool ok, int count)
        {
            // The out list is set even when parsing fails, and a successful entry becomes an http
            // URI with a trailing slash.
            Assert.Equal(ok, SettingsHelper.ParseHostAddressList(out List<Uri> addresses, name));
            Assert.Equal(count, addresses.Count);
            if (ok) { Assert.Equal("http://10.0.0.2:90/", addresses[1].ToString()); }
        }

        [Fact]
        public void Encrypted_settings_are_read_and_saved_with_the_key_container()
        {
            using (var container = TestKeyContainer.Fixed())
            {
                const string key = "AQIDBAUGBwgJCgsMDQ4PEBESExQVFhcYGRobHB0eHyA=";
                // The string, UTF-8 byte and char array readers all return the same decrypted
                // value, and a missing name gives null.
                Assert.Equal(key, SettingsHelper.GetEncryptedStringSetting(container.Name, "Test:AesKey"));
                Assert.Equal(key, Encoding.UTF8.GetString(SettingsHelper.GetEncryptedSetting(container.Name, "Test:AesKey")));
                Assert.Equal(key, new string(SettingsHelper.GetEncryptedStringSettingAsCharArray(container.Name, "Test:AesKey")));
                Assert.Null(SettingsHelper.GetEncryptedSetting(container.Name, "Test:Missing"));

                var secret = new string('s', 250);
                // The saved value is base64 cipher text with no plaintext run in it, and it
                // decrypts with the same container name back to the 250-character secret.
                SettingsHelper.SetEncryptedSetting(container.Name, "Test:Secret", Encoding.UTF8.GetBytes(secret));
                var saved = SavedValue("Test:Secret");
                Assert.DoesNotContain("sss", saved);
                Assert.Equal(secret, new RSA().DecryptString(container.Name, Convert.FromBase64String(saved)));
                SettingsHelper.DeleteSetting("Test:Secret");
            }
        }
    }
}
