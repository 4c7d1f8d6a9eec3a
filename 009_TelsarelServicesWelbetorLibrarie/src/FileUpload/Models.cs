/*
 * Defines the JSON records for a log upload: a manifest header copied from upload task
 * instructions, and a per-file record built from a FileInfo. Both classes round-trip through
 * Newtonsoft.Json with ToJson and FromJson, so their property names are the JSON keys. The
 * per-file constructor reads the whole file to compute a SHA-256 hash, and it marks the file as
 * locked when that read fails with an IOException.
 */
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;
using Telsarel.Services.Welbetor.Libraries.Entities.TaskInstructions;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Telsarel.Services.Welbetor.Libraries.FileUpload
{
    /// <summary>
    /// Upload-wide settings (time window, target directory, label, bucket, size cap), kept as plain
    /// properties so they can be serialized as a single JSON object.
    /// </summary>
    public class UploadLogFileManifestHeader
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string TargetDirectory { get; set; }
        public string Label { get; set; }
        public string Bucket { get; set; }
        public int maxFileSize { get; set; }
        /// <summary>
        /// Json.NET builds the object through this parameterless constructor in FromJson, then
        /// fills the properties by name.
        /// </summary>
        public UploadLogFileManifestHeader()
        {
        }
        /// <summary>
        /// Copies the six matching values from the task instructions. Note that the source members
        /// bucket and maxFileSize are lower-case.
        /// </summary>
        public UploadLogFileManifestHeader(UploadLogsAndTraceInstructions taskInstructions) {
            StartDate = taskInstructions.StartDate;
            EndDate = taskInstructions.EndDate;
            TargetDirectory = taskInstructions.TargetDirectory;
            Label = taskInstructions.Label;
            Bucket = taskInstructions.bucket;
            maxFileSize = taskInstructions.maxFileSize;
        }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static UploadLogFileManifestHeader FromJson(string json)
        {
            return JsonConvert.DeserializeObject<UploadLogFileManifestHeader>(json);
        }
    }

    public class UploadedLogFileInfo
    {
        /// <summary>
        /// Sentinel hash used when the file can't be read. It is 64 characters long, the same
        /// length as a real hex SHA-256 hash, so it fits wherever a hash is expected.
        /// </summary>
        private const string ZERO_HASH = @"0000000000000000000000000000000000000000000000000000000000000000";

        public string filename { get; set; }
        public long filesize { get; set; }
        public string application { get; set; }
        public DateTime last_modified { get; set; }
        public DateTime uploaded_on { get; set; }
        /// <summary>
        /// Neither uploaded_on nor deleted_on is set by the FileInfo constructor, so both stay
        /// DateTime.MinValue until something else assigns them.
        /// </summary>
        public DateTime deleted_on { get; set; }
        public string full_path { get; set; }
        public string status { get; set; }
        public string status_detail { get; set; }
        public bool scanned { get; set; }
        public bool clean { get; set; }
        public string scan_detail { get; set; }
        public string SHA256 { get; set; }
        public bool isLocked { get; set; }

        public UploadedLogFileInfo()
        {

        }
        /// <summary>
        /// Builds a pending record for a local file. Size, name, path and last write time come
        /// straight from the FileInfo, and the record starts unscanned and not clean.
        /// </summary>
        public UploadedLogFileInfo(FileInfo fileInfo)
        {
            filesize = fileInfo.Length;
            filename = fileInfo.Name;
            full_path = fileInfo.FullName;
            last_modified = fileInfo.LastWriteTime;

            application = ApplicationLogType.Unknown;
            status = UploadFileStatus.Pending;
            status_detail = "Pending upload";
            scanned = false;
            clean = false;
            scan_detail = "";
            // Reads the entire file synchronously, so building this record costs time in
            // proportion to the file's size.
            SHA256 = ComputeSHA256FileHash(fileInfo.FullName);

            // Only the sentinel marks a file as locked. Any real hash, including the hash of an
            // empty file, leaves isLocked false.
            isLocked = (SHA256 == ZERO_HASH) ? true : false;
        }

        /// <summary>
        /// Returns the hash as uppercase hex with no separators. BitConverter yields a form such as
        /// "1A-2B-…", and removing the hyphens leaves 64 characters.
        /// </summary>
        public static string ComputeSHA256FileHash(string filepath)
        {
            using (var sha256 = SHA256Managed.Create())
            {
                try
                {
                    // FileNotFoundException also derives from IOException, so a missing file
                    // returns the sentinel too. Exceptions outside IOException, such as
                    // UnauthorizedAccessException, propagate to the caller.
                    using (var fileStream = File.OpenRead(filepath))
                        return BitConverter.ToString(sha256.ComputeHash(fileStream)).Replace("-", "");
                }
                catch (IOException)
                {
                    // if we couldn't compute the hash because the file was locked, return the ZERO_HASH and assume it's locked.
                    // We do it this way because all we need to know is it has a Hash, not the Hash value itself, so we don't
                    // care what the hash is.
                    return ZERO_HASH;
                }
            }
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static UploadedLogFileInfo FromJson(string json) {
            return JsonConvert.DeserializeObject<UploadedLogFileInfo>(json);
        }
    }
}
