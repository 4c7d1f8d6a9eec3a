/*
 * Exercises InstallerRuntime and the sign-in clients against a local ServicesStandIn HTTP server
 * that one StandInFixture starts for the whole class and tears down after its last test. The R1 to
 * R6 tests walk the installer's steps in order: find an installation by verification id, trade its
 * auth code for a token, read account and profile, write components.json and config.json, check
 * signatures, run the installation, and report task status and agent version. The I1 and W1 tests
 * sign in and out with RestAuthenticationClient, RestClient and RuntimeApi. TokenIsAccepted checks
 * each token from a fresh runtime, so no sign-in state carries over from the object under test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telsarel.Identity.Rest;
using Telsarel.Identity.WcfRest;
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Utilities;
using Telsarel.Services.Welbetor.Installer;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;
using Xunit;

namespace Telsarel.Tests.Installer
{
    /// <summary>One stand-in of the remote services for all tests of the class (its keys take seconds to make).</summary>
    public sealed class StandInFixture : IDisposable
    {
        /// <summary>
        /// Unique per fixture: an "N" GUID is 32 hex digits with no dashes, so parallel or leftover
        /// runs never share a folder. The path goes to the server and is removed, contents and all,
        /// in Dispose.
        /// </summary>
        public readonly string InstallRoot = Path.Combine(Path.GetTempPath(), "standin-install-" + Guid.NewGuid().ToString("N"));
        public readonly ServicesStandIn.ServicesStandIn StandIn;

        public StandInFixture()
        {
            // The port is found free at run time rather than fixed, so the server can bind on any
            // machine running the tests.
            var port = LoopbackHttpServer.FreePort();
            // The data file and the base directory both come from the test output folder;
            // InstallRoot is passed last.
            StandIn = new ServicesStandIn.ServicesStandIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin-data.json"), port, AppDomain.CurrentDomain.BaseDirectory, InstallRoot);
            // Start runs once here, before any test builds a runtime from this instance's URLs.
            StandIn.Start();
        }

        public void Dispose()
        {
            StandIn.Dispose();
            // Dispose does not throw when no test ever created the folder; the true flag deletes
            // it with every file the tests wrote.
            if (Directory.Exists(InstallRoot))
            {
                Directory.Delete(InstallRoot, true);
            }
        }
    }

    /// <summary>
    /// Same xUnit collection as InstallerRuntimeTests, so tests of the two classes never run at the
    /// same time.
    /// </summary>
    [Collection("SentryLogger")]
    public class InstallerRuntimeStandInTests : IClassFixture<StandInFixture>
    {
        /// <summary>
        /// SignedInRuntime hands this token to SetAccessToken and asserts that the call returns
        /// true.
        /// </summary>
        private const string PresetAccessToken = "5b1d0c8e-3f43-4c55-9d2a-0a0e6f1b7c01";
        /// <summary>
        /// Shared by the users installer, busy, locked and nobody; only the wrong-password case
        /// sends something else.
        /// </summary>
        private const string Password = "Passw0rd!";
        /// <summary>
        /// Machine id sent with UpdateTaskStatus and UpdateAgentVersion in R6.
        /// </summary>
        private static readonly Guid MachinePermanentId = Guid.Parse("3c2b1a09-8f7e-4d6c-9b5a-4f3e2d1c0b01");

        // The program's own master public key, as the agent upgrade hands it in (001 App.2.cs).
        private const string ProgramMasterKey = @"AAEAAAD/////AQAAAAAAAAAEAQAAACpTeXN0ZW0uU2NznAFrnRueW1H9cFIqT1FjiLg2ZyEAPHDnucRfHSNeymKDCOLKPTD3oG1vFL46W34qIILaoLRNItHLZOVIBITUQfQWFH4KXVYIGzRYZCMIJMDLLpRGIFLAQMKSc4nfjTGI/rk6RsxPWIuO2db3+5bKe8ckcdyF4SJ1v4UFnBsIhj6qK5CYpDyGWxg1IKecEhgE4Xp5CejPcHXu/BE6ftiQ8uqV7YY44fDro6Q5JvDQLQBTwTkaNq976S+d1sbOBKCPpumutJiRmoYSU4sFFCLpXgcEHJOoNlOkRMoTTrJJhJMDvENXPwu2X2DRCOGWng1UX0bqc8i2osZfC4Lm7J+0oOofjlsqqrYt0TFmqu5SKKYeF4Dx0ppGX/TTyXNuUgHKN7QK6Dneywyk3BwsbeGy3Nd3nYd/1DoK1Mcc9UM4XGakEkM4JertmpsP0uNxAlSoaMVImKlidNoTQD7QayJrenTv9HgxQxu+NW5+6O2blcM/NUGPmC+N+/weUi7pnfckfOQbbo5M5re2/h8HvvFEUInzQwgH1PLOdU8KTh5ytzY0NFwGhGNJ6HwK83yYreubnv7RqyKvFe0vd30KR02gXQSt7K300DeVECmQqKslAH+o+2+QLQxKQg7h4NEpjcNnufBsIm+Yoz65g4XOt6VM7c33Pe0PRAH3vA5bSJjA62yqc7/WxE+QZ0SDN2rGCsKGlzD/QejNHRIcKdsfW1HXOaN4ndEB95smCNrQlio6ZjceRIT8s83xtvgiZuEAOuKoSq5k+M08mX/J8HdGf/Faj7uycmadzP4L9qMD";

        private readonly StandInFixture _fixture;
        private readonly ServicesStandIn.ServicesStandIn _standIn;

        /// <summary>
        /// xUnit passes the one shared fixture to every test instance; its server is kept in
        /// _standIn.
        /// </summary>
        public InstallerRuntimeStandInTests(StandInFixture fixture)
        {
            _fixture = fixture;
            _standIn = fixture.StandIn;
        }

        // As 001 App.xaml.cs joins the runtime to the four services.
        private InstallerRuntime NewRuntime() => new InstallerRuntime(_standIn.WelbetorUrl, _standIn.SsoUrl, _standIn.SecurityUrl, _standIn.FileSignatureUrl);

        /// <summary>
        /// Signs in with the preset token alone, without an auth-code exchange, for tests that only
        /// read or verify.
        /// </summary>
        private InstallerRuntime SignedInRuntime()
        {
            var runtime = NewRuntime();
            Assert.True(runtime.SetAccessToken(Guid.Parse(PresetAccessToken)));
            return runtime;
        }

        /// <summary>
        /// Proves a token works by using it from a brand-new runtime: reading business entity 1001
        /// must return the expected name, and a null summary makes ?. yield false. The
        /// SetAccessToken result is ignored, so the read alone decides.
        /// </summary>
        private bool TokenIsAccepted(Guid token)
        {
            var runtime = NewRuntime();
            runtime.SetAccessToken(token);
            return runtime.GetBusinessEntitySummary(1001)?.Name == "Stand-in Diner";
        }

        /// <summary>
        /// "AB12CD34" is found, an unknown eight-character id gives null, and the four-character
        /// "AB12" throws ArgumentException, so length is checked apart from the lookup. A second
        /// exchange of the same code, from a fresh runtime, yields Guid.Empty, so each code works
        /// only once.
        /// </summary>
        [Fact]
        public void R1_installation_is_found_by_verification_id_and_its_auth_code_exchanged_once()
        {
            var runtime = NewRuntime();

            var installation = runtime.GetInstallation("AB12CD34");
            Assert.Null(runtime.GetInstallation("ZZ99ZZ99"));
            Assert.Throws<ArgumentException>(() => runtime.GetInstallation("AB12"));

            Assert.Equal(InstallationType.New, installation.Type);
            Assert.Equal("standin-machine", (string)installation.Manifest.machine.nickname);
            // Dotted path into the dynamic manifest; the same code is exchanged again further
            // down.
            Guid authCode = DynamicHelper.GetValueOrDefault<Guid>(installation.Manifest, "credentials.authenticationCode");
            var accessToken = runtime.ExchangeAuthCodeForAccessToken(authCode);
            Assert.NotEqual(Guid.Empty, accessToken);
            Assert.True(runtime.IsLoggedIn());
            Assert.True(TokenIsAccepted(accessToken));

            Assert.Equal(Guid.Empty, NewRuntime().ExchangeAuthCodeForAccessToken(authCode));
        }

        [Fact]
        public void R2_account_name_and_profile_are_read_and_the_partial_config_merged_into_the_profile()
        {
            var runtime = SignedInRuntime();
            var installation = runtime.GetInstallation("AB12CD34");

            Assert.Equal("Stand-in Diner", runtime.GetBusinessEntitySummary(installation.BusinessEntityId).Name);
            // ProfileBusinessEntityId and ProfileId are nullable; .Value relies on this
            // installation having both set.
            var profile = runtime.GetComponentProfile(installation.ProfileBusinessEntityId.Value, installation.ProfileId.Value);
            Assert.Equal("Stand-in UTG profile", profile.Name);
            Assert.True(profile.HasDevices());
            // An unknown profile id returns null rather than throwing.
            Assert.Null(runtime.GetComponentProfile(1001, 99));

            // As App.RunSilentInstallation does with a partial_config.json next to a profile.
            var merged = JObject.Parse(ComponentConfig.MergePartialConfigJson("{\"coreGlobal\":{\"port\":2}}", JsonConvert.SerializeObject(profile.Config), true));
            // In the merge, the partial's coreGlobal.port wins and becomes 2, while deviceConfig,
            // which the partial omits, keeps the profile's first device serial.
            Assert.Equal(2, (int)merged["coreGlobal"]["port"]);
            Assert.Equal("SN-0001", (string)merged["deviceConfig"]["device"][0]["sourceSerialNumber"]);
        }

        /// <summary>
        /// Order matters: the folder must exist before CreateComponentsFile writes components.json
        /// into it, and UpdateComponentsFile then edits that file, setting merchant and, under
        /// ComponentNicknameJsonKey, the nickname. StoreDeviceConfigurations writes the profile's
        /// devices into config.json.
        /// </summary>
        [Fact]
        public void R3_components_and_config_files_are_written_from_the_installation_and_its_profile()
        {
            var runtime = SignedInRuntime();
            var installation = runtime.GetInstallation("AB12CD34");
            var profile = runtime.GetComponentProfile(installation.ProfileBusinessEntityId.Value, installation.ProfileId.Value);

            // App.CreateAgentInstallationDirectory, App.WriteAgentComponentsFile, then the devices into config.json.
            string directory = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "agent.installLocation");
            Assert.True(FileHelper.CreateDirectory(directory, true));
            Assert.True(runtime.CreateComponentsFile(installation, directory));
            Assert.True(runtime.UpdateComponentsFile(directory, new Dictionary<string, string> { { "merchant", "Diner" }, { InstallerRuntime.ComponentNicknameJsonKey, "Lane 1" } }));
            var configFile = Path.Combine(directory, "config.json");
            Assert.True(runtime.StoreDeviceConfigurations(configFile, profile.Config.deviceConfig.device, profile));

            // Single also asserts that the file holds exactly one component.
            var component = JsonConvert.DeserializeObject<List<Component>>(File.ReadAllText(Path.Combine(directory, "components.json"))).Single();
            Assert.Equal(ComponentType.Utg, component.Type);
            Assert.Equal("Diner", component.Merchant);
            Assert.Equal("Lane 1", component.Nickname);
            Assert.Equal("LANE1", (string)JObject.Parse(File.ReadAllText(configFile))["deviceConfig"]["device"][0]["taskDesc"]);
        }

        /// <summary>
        /// GetSigningKeys keeps only keys signed by the master key given: the server's master key
        /// yields exactly one and the program's own yields none. Changing the nickname after
        /// loading breaks the manifest signature, so that field is covered by it.
        /// </summary>
        [Fact]
        public void R4_only_keys_signed_by_the_master_key_are_kept_and_only_signed_manifests_and_files_accepted()
        {
            var runtime = SignedInRuntime();
            var keys = runtime.GetSigningKeys(new SigningKey { Active = true, PublicKey = _standIn.MasterPublicKey });
            Assert.Single(keys);
            Assert.Empty(runtime.GetSigningKeys(new SigningKey { Active = true, PublicKey = ProgramMasterKey }));

            var installation = runtime.GetInstallation("AB12CD34");
            Assert.True(runtime.IsInstallationSignatureValid(installation, keys));
            installation.Manifest.machine.nickname = "not-signed";
            Assert.False(runtime.IsInstallationSignatureValid(installation, keys));

            var folder = Directory.CreateDirectory(Path.Combine(_fixture.InstallRoot, "r4")).FullName;
            // DownloadFile saves under the URL's file name inside the folder;
            // VerifyInstallationFile returns a (result, reason) tuple.
            Assert.True(FileHelper.DownloadFile(_standIn.BaseUrl + "files/agent.zip", folder));
            Assert.True(runtime.VerifyInstallationFile(Path.Combine(folder, "agent.zip"), "Agent Zip", keys).result);
            File.WriteAllText(Path.Combine(folder, "other.zip"), "not signed");
            var refused = runtime.VerifyInstallationFile(Path.Combine(folder, "other.zip"), "Agent Zip", keys);
            Assert.False(refused.result);
            // The refusal message starts with the label passed in, "Agent Zip".
            Assert.StartsWith("Signature for Agent Zip", refused.reason.Message);
        }

        /// <summary>
        /// Uses installation EF56GH78 and signs in only through its auth-code exchange.
        /// RunInstallation takes the master public key and the sentryIoEnvironment value as named
        /// settings. Afterwards the test checks the setup arguments logged under the component's
        /// install root, the SoftwareVersion written into components.json, and the two agent runs
        /// logged in agent.args.log.
        /// </summary>
        [Fact]
        public void R5_installation_run_downloads_verifies_and_extracts_and_runs_the_setup_and_the_agent()
        {
            // As App.RunSilentInstallation: look up, agent folder, auth code, components.json, run.
            var runtime = NewRuntime();
            var installation = runtime.GetInstallation("EF56GH78");
            string agentDirectory = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "agent.installLocation");
            Assert.True(FileHelper.CreateDirectory(agentDirectory, true));
            Assert.NotEqual(Guid.Empty, runtime.ExchangeAuthCodeForAccessToken(DynamicHelper.GetValueOrDefault<Guid>(installation.Manifest, "credentials.authenticationCode")));
            Assert.True(runtime.CreateComponentsFile(installation, agentDirectory));

            var result = runtime.RunInstallation(installation, new Dictionary<string, string>
            {
                { "base64EncodedMasterKeyPublicKey", _standIn.MasterPublicKey },
                { "sentryIoEnvironment", "production" },
            });

            string utgRoot = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "components[0].InstallLocationRoot");
            // The setup gets the silent flag /S and an INSTALLPATH equal to
            // components[0].InstallLocationRoot from the manifest.
            Assert.Equal($"/S IN4MINSTALL=TRUE INSTALLPATH={utgRoot}", File.ReadAllText(Path.Combine(utgRoot, "utg2setup.args.log")).Trim());
            Assert.Equal("4.7.0.3011", JsonConvert.DeserializeObject<List<Component>>(File.ReadAllText(Path.Combine(agentDirectory, "components.json"))).Single().SoftwareVersion);
            var agentRuns = File.ReadAllLines(Path.Combine(agentDirectory, "agent.args.log"));
            // The first agent run only stores the environment value as Agent:SentryIoEnvironment;
            // the second carries installation id 502 and execute-tasks and ends with the API key
            // setting value from the server.
            Assert.Equal("--create-config-setting Agent:SentryIoEnvironment --config-setting-value production", agentRuns[0]);
            Assert.Contains("--installation-id 502", agentRuns[1]);
            Assert.Contains("--execute-tasks", agentRuns[1]);
            Assert.EndsWith("--config-setting-value standin-aws-api-key-0001", agentRuns[1]);

            // Mono has no Windows service control: the run stops at starting the agent service.
            if (Type.GetType("Mono.Runtime") != null)
            {
                Assert.False(result.Result);
                Assert.StartsWith("A problem occurred starting the Agent Service.", result.Message);
            }
            else
            {
                // Passing the message makes a failure show why the run stopped.
                Assert.True(result.Result, result.Message);
            }
        }

        /// <summary>
        /// A 10-character Completed message is stored whole. A 300-character Failed message is
        /// stored as its first 252 characters plus "...", 255 in all. The version read from
        /// agent.exe in the output folder must come back as machine 301's AgentVersion.
        /// </summary>
        [Theory]
        [InlineData(TaskStatus.Completed, 10, 10)]
        [InlineData(TaskStatus.Failed, 300, 252)]
        public void R6_upgrade_signs_in_with_user_and_password_and_reports_task_status_and_agent_version(TaskStatus status, int messageLength, int keptLength)
        {
            var runtime = NewRuntime();
            Assert.NotEqual(Guid.Empty, runtime.RuntimeApi.LogIn("installer", Password.ToCharArray()));

            runtime.RuntimeApi.UpdateTaskStatus(1001, MachinePermanentId, 901, status, new string('m', messageLength), "details");
            var version = FileHelper.GetFileVersion(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "agent.exe"));
            runtime.RuntimeApi.UpdateAgentVersion(1001, MachinePermanentId, version);

            // Reads the server's Data directly to see what task 901 received.
            var task = _standIn.Data["tasks"].Single(t => (int)t["Id"] == 901);
            Assert.Equal((int)status, (int)task["Status"]);
            Assert.Equal(new string('m', keptLength) + (keptLength < messageLength ? "..." : ""), (string)task["ResultMessage"]);
            Assert.Equal(version, (string)_standIn.Data["machines"].Single(m => (int)m["Id"] == 301)["AgentVersion"]);
        }

        /// <summary>
        /// Logs in as the busy user; the third constructor argument is null.
        /// </summary>
        [Fact]
        public void I1_rest_authentication_client_signs_in_over_an_active_session()
        {
            var client = new RestAuthenticationClient(RuntimeApi.WelbetorApplicationId, _standIn.SsoUrl, null);

            client.LogIn("busy", Password.ToCharArray());

            Assert.True(client.IsLoggedIn);
            Assert.True(TokenIsAccepted(client.AccessToken));
        }

        /// <summary>
        /// Each case must throw AuthenticationException with exactly the given message and leave
        /// the client signed out: locked user, wrong password, unknown user.
        /// </summary>
        [Theory]
        [InlineData("locked", Password, RestAuthenticationClient.LOCKED_USER_MESSAGE)]
        [InlineData("installer", "wrong", RestAuthenticationClient.INVALID_LOGIN_MESSAGE)]
        [InlineData("nobody", Password, "A user with the provided username was not found.")]
        public void I1_rest_authentication_client_refuses_locked_unknown_and_wrong_password(string username, string password, string message)
        {
            var client = new RestAuthenticationClient(RuntimeApi.WelbetorApplicationId, _standIn.SsoUrl, null);

            Assert.Equal(message, Assert.Throws<AuthenticationException>(() => client.LogIn(username, password.ToCharArray())).Message);
            Assert.False(client.IsLoggedIn);
        }

        /// <summary>
        /// After LogOut, IsLoggedIn is false and AccessToken is reset to Guid.Empty.
        /// </summary>
        [Fact]
        public void I1_rest_client_signs_in_over_an_active_session_and_out()
        {
            var client = new RestClient(_standIn.AccountUrl);

            client.LogIn("busy", Password.ToCharArray());

            Assert.True(client.IsLoggedIn);
            Assert.True(TokenIsAccepted(client.AccessToken));
            client.LogOut();
            Assert.False(client.IsLoggedIn);
            Assert.Equal(Guid.Empty, client.AccessToken);
        }

        [Fact]
        public void W1_runtime_api_signs_in_with_user_and_password_and_out()
        {
            var api = new RuntimeApi(_standIn.SsoUrl);

            var token = api.LogIn("installer", Password.ToCharArray());

            Assert.True(api.IsLoggedIn);
            // The token LogIn returns is the one the API keeps as CurrentAccessToken.
            Assert.Equal(token, api.CurrentAccessToken);
            Assert.True(TokenIsAccepted(token));
            api.LogOut();
            Assert.False(api.IsLoggedIn);
        }
    }
}
