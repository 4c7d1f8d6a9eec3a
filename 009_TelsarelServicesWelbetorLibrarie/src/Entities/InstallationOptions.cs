namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    using System;
    using System.Linq;
    using Libraries.Entities.Enumerations;
    using Telsarel.Libraries.Logging;

    /// <summary>
    /// Represents the available options on the Install Welbetor command line
    /// interface.
    /// </summary>
    public class InstallationOptions
    {
        /// <summary>
        /// Maximum length of VerificationId.
        /// </summary>
        public const int VerificationIdMaxLength = 9;

        /// <summary>
        /// Maximum length of FileId.
        /// </summary>
        public const int FileIdMaxLength = 20;

        /// <summary>
        /// Maximum length of MerchantDescription.
        /// </summary>
        public const int MerchantDescriptionMaxLength = 50;

        /// <summary>
        /// Maximum length of ComponentNickname.
        /// </summary>
        public const int ComponentNicknameMaxLength = 50;

        /// <summary>
        /// Maximum length of Location.
        /// </summary>
        public const int LocationMaxLength = 50;

        /// <summary>
        /// Maximum length of Lane.
        /// </summary>
        public const int LaneMaxLength = 50;

        /// <summary>
        /// Maximum length of SourceSerial.
        /// </summary>
        public const int SourceSerialMaxLength = 8;

        /// <summary>
        /// Maximum length of DeviceApiTid.
        /// </summary>
        public const int DeviceApiTidMaxLength = 32;

        /// <summary>
        /// Maximum length of DeviceComPort.
        /// </summary>
        public const int DeviceComPortMaxLength = 2;

        /// <summary>
        /// Gets or sets a value indicating whether help was requested.
        /// </summary>
        public bool Help { get; set; }

        /// <summary>
        /// Gets or sets the verification ID.
        /// </summary>
        public string VerificationId { get; set; }

        /// <summary>
        /// Gets or sets the file ID.
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// Gets or sets the merchant description.
        /// </summary>
        public string MerchantDescription { get; set; }

        /// <summary>
        /// Gets or sets the component nickname.
        /// </summary>
        public string ComponentNickname { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the lane.
        /// </summary>
        public string Lane { get; set; }

        /// <summary>
        /// Gets or sets the source serial.
        /// </summary>
        public int SourceSerial { get; set; }

        /// <summary>
        /// Gets or sets the device API terminal ID.
        /// </summary>
        public string DeviceApiTid { get; set; }

        /// <summary>
        /// Gets or sets the device COM port.
        /// </summary>
        public int DeviceComPort { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the agent is upgraded.
        /// </summary>
        public bool UpgradeAgent { get; set; }

        /// <summary>
        /// Gets or sets the URI the agent is downloaded from.
        /// </summary>
        public string AgentDownloadUri { get; set; }

        /// <summary>
        /// Gets or sets the location the agent is installed to.
        /// </summary>
        public string AgentInstallLocation { get; set; }

        /// <summary>
        /// Gets or sets the URI the UTG is downloaded from.
        /// </summary>
        public string UtgDownloadUri { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the UTG download URI is
        /// overridden.
        /// </summary>
        public bool UtgDownloadUriOverride { get; set; }

        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        [FieldMask("4*4", '0')]
        public Guid? AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the business entity ID.
        /// </summary>
        public int BusinessEntityId { get; set; }

        /// <summary>
        /// Gets or sets the machine permanent ID.
        /// </summary>
        public Guid MachinePermanentId { get; set; }

        /// <summary>
        /// Gets or sets the task ID.
        /// </summary>
        public int TaskId { get; set; }

        /// <summary>
        /// Gets or sets the partial configuration as JSON.
        /// </summary>
        public string PartialConfigJson { get; set; }

        /// <summary>
        /// Gets or sets the full configuration as JSON.
        /// </summary>
        public string FullConfigJson { get; set; }
    }
}
