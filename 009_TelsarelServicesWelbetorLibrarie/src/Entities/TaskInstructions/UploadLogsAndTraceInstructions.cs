using System;

namespace Telsarel.Services.Welbetor.Libraries.Entities.TaskInstructions
{
    /// <summary>
    /// Represents the Logs and Trace instructions.
    /// </summary>
    public class UploadLogsAndTraceInstructions : TaskInstructionsBase
    {
        /// <summary>
        /// The start date to gather logs from.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// The end date to gather logs from.
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Where the gathered files are placed before upload.
        /// </summary>
        public string TargetDirectory { get; set; }


        public string Label { get; set; }

        /// <summary>
        /// Get or set key from S3.
        /// </summary>
        public string s3AccessToken { get; set; }

        /// <summary>
        /// Get or set key from S3.
        /// </summary>
        public string s3AccessKey { get; set; }

        /// <summary>
        /// Get or set secret from S3.
        /// </summary>
        public string s3SecretKey { get; set; }

        /// <summary>
        /// Region in S3.
        /// </summary>
        public string region { get; set; }

        /// <summary>
        /// Bucket in S3.
        /// </summary>
        public string bucket { get; set; }

        /// <summary>
        /// Maximum file size in bytes.
        /// </summary>
        public int maxFileSize { get; set; }

        /// <summary>
        /// Gets or sets whether to include s4d files and folders.
        /// </summary>
        public bool includeS4dFiles { get; set; } = false;

        /// <summary>
        /// Gets or sets whether to include the log files for the agent.
        /// </summary>
        public bool includeAgentLogs { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to include the trace files for UTG.
        /// </summary>
        public bool includeUtgTraceFiles { get; set; } = true;
    }
}
