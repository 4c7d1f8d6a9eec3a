/*
 * Gathers installer-wide constants (a key container name, relative JSON file paths, JSON field
 * keys, per-component install timeouts and a minimum version string) together with the core
 * runtime API and the installation options. A public constructor either builds a CoreRuntimeApi
 * from four service URLs or takes one already made, and each starts with default
 * InstallationOptions.
 */
using Telsarel.Libraries.Logging;
using Telsarel.Services.Welbetor.Libraries.Entities;
using System.Security.Cryptography;

namespace Telsarel.Services.Welbetor.Installer
{
	public partial class InstallerRuntime
	{
		public const string AgentKeyContainerName = "Telsarel_Agent_Key_Container";

		/// <summary>
		/// The ".\" prefix makes these paths relative to the process's current working directory,
		/// not to the executable's folder.
		/// </summary>
		public const string VerificationCodeJsonFilePath = @".\verification_code.json";
		public const string VerificationCodeJsonKey = "verificationCode";

		public const string MachineInfoJsonFilePath = @".\machine_info.json";

		public const string PartialConfigJsonFilePath = @".\partial_config.json";
		public const string FullConfigJsonFilePath = @".\full_config.json";

		/// <summary>
		/// Readonly, so it is assigned only by the constructors and cannot be swapped afterwards.
		/// </summary>
		public readonly ICoreRuntimeApi RuntimeApi;

		public const string MerchantNameJsonKey = "merchantName";
        private const string DevicesLocationInConfig = "deviceConfig.device";
        public const string ComponentNicknameJsonKey = "nickname";
		public const string SerialJsonKey = "serial";
		public const string LaneJsonKey = "lane";
		public const string FileIdJsonKey = "fileId";

		public InstallationOptions InstallationOptions { get; set; }

		public const int AgentInstallTimeout = 120;
		public const int UtgInstallTimeout = 900;
		public const int MicrosBridgeInstallTimeout = 30;

		public const string MinimumRequiredUtgVersion = "4.7.0.3011";

		/// <summary>
		/// Empty; both public constructors chain to it through this().
		/// </summary>
		private InstallerRuntime()
		{

		}

		public InstallerRuntime(string welbetorApiUrl, string ssoApiUrl, string securityApiUrl, string fileSignatureApiUrl) : this()
		{
			// Argument order differs from this constructor's own parameters: the SSO URL goes
			// first and the Welbetor URL second.
			RuntimeApi = new CoreRuntimeApi(ssoApiUrl, welbetorApiUrl, securityApiUrl, fileSignatureApiUrl);
            InstallationOptions = new InstallationOptions();
        }

        /// <summary>
        /// Uses the given API object as is, without building one from URLs.
        /// </summary>
        public InstallerRuntime(ICoreRuntimeApi coreRuntimeApi) : this()
        {
            RuntimeApi = coreRuntimeApi;
            // Starts with defaults; the public setter lets callers replace them later.
            InstallationOptions = new InstallationOptions();
        }
    }
}
