/*
 * Builds a JSON manifest of log files for an UploadLogsAndTraceInstructions task: a header made
 * from the instructions, a list of file entries and a stored count. Callers construct it, add
 * files from a list, a directory or the standard .s4d names, and can filter by modification date.
 * ToJson then serializes it, and FromJson rebuilds it through the private constructor. Every
 * method that changes the list replaces it with a new one and resets fileCount, and ToJson
 * refreshes the count again.
 */
using Newtonsoft.Json;
using Telsarel.Libraries.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Telsarel.Services.Welbetor.Libraries.FileUpload
{
    [JsonObject]
    public class UploadedLogFileManifest : IEnumerable
    {
        /// <summary>
        /// Serialized next to files; each method that changes files sets it back to files.Count.
        /// </summary>
        [JsonProperty]
        private int fileCount;
        /// <summary>
        /// Private, but JsonProperty makes Newtonsoft read and write it.
        /// </summary>
        [JsonProperty]
        private UploadLogFileManifestHeader taskInstructionsHeader;
        [JsonProperty]
        private List<UploadedLogFileInfo> files;

        public UploadedLogFileManifest(Entities.TaskInstructions.UploadLogsAndTraceInstructions taskInstructions)
        {
            fileCount = 0;
            taskInstructionsHeader = new UploadLogFileManifestHeader(taskInstructions);
            files = new List<UploadedLogFileInfo>();
        }

        /// <summary>
        /// Used by FromJson, which fills the fields from the JSON.
        /// </summary>
        [JsonConstructor]
        private UploadedLogFileManifest()
        {
        }

        public UploadedLogFileInfo Find(string filename)
        {
            // Exact, case-sensitive match on filename; returns the first hit, or null when none
            // matches.
            return files.FirstOrDefault(fi => fi.filename == filename);
        }

        public void AddFiles(List<FileInfo> filesToAdd, string application)
        {
            // Each entry is tagged with the given application; unlike the directory overload, no
            // entries are filtered out on isLocked.
            List<UploadedLogFileInfo> l = (from fi in filesToAdd select new UploadedLogFileInfo(fi) { application = application}).ToList();
            // No duplicate check, so adding the same file twice gives two entries.
            files = files.Concat(l).ToList();
            fileCount = files.Count;
        }

        /// <summary>
        /// Adds all files in a directory to the manifest.
        /// </summary>
        /// <param name="directory">The directory of files to be added to the manifest.</param>
        public void AddFiles(string directory, string application)
        {
            Logger.Info($"Begin. directory={directory}, application={application}");
            try
            {
                // A missing directory is skipped quietly: nothing is added and no error is logged.
                if (Directory.Exists(directory))
                {
                    // Only top-level files are listed, since GetFiles gets no search option, and
                    // entries whose isLocked is true are dropped.
                    List<UploadedLogFileInfo> l = (from fi in ((from fi in Directory.GetFiles(directory) select new FileInfo(fi)).ToList()) select new UploadedLogFileInfo(fi) { application = application }).Where(ulfi => ulfi.isLocked == false).ToList();
                    files = files.Concat(l).ToList();
                    fileCount = files.Count;
                }
            }
            catch(Exception ex)
            {
                string msg = $"Error while adding files for directory={directory}, application={application}.";
                Logger.Error(msg, ex);
                // A bare throw rethrows the original exception with its stack after logging.
                throw;
            }
            finally
            {
                // Logged on both success and failure.
                Logger.Info($"End");
            }
        }

        /// <summary>
        /// Adds the standard .s4d files from a UTG directory and its utg2 subfolder to the manifest.
        /// </summary>
        /// <param name="directory">The UTG directory to search for .s4d files.</param>
        /// <param name="application">The application name written to the log.</param>
        public void Adds4dFiles(string directory, string application)
        {
            Logger.Info($"Begin. directory={directory}, application={application}");
            try
            {
                if (string.IsNullOrWhiteSpace(directory))
                {
                    // Null, empty or whitespace-only paths fail before any file system access; the
                    // catch below logs and rethrows.
                    throw new ArgumentNullException("Directory path cannot be null or empty.");
                }

                if (!Directory.Exists(directory))
                {
                    // Unlike AddFiles(directory), a missing directory is an error here.
                    throw new DirectoryNotFoundException(directory);
                }

                const string UTG_S4D_FILE_NAME = "UTGU.s4d";        // standard name, e.g. UTGU.s4d
                const string SHADOW_S4D_FILE_NAME = "UTGUShadow.s4d"; // standard name, e.g. UTGUShadow.s4d

                string[] standardS4dNames = new[] { UTG_S4D_FILE_NAME, SHADOW_S4D_FILE_NAME };

                // Get unique s4d files by name and path
                var uniqueS4dFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // name -> full path

                HashSet<string> standardNames = new HashSet<string>(standardS4dNames, StringComparer.OrdinalIgnoreCase);

                // Directories to search: main and utg2 folder
                var directoriesToSearch = new List<string> { directory };
                // The utg2 subfolder is searched second, and only if it exists, so a name found in
                // both places is taken from the main directory.
                string utg2Dir = Path.Combine(directory, "utg2");
                if (Directory.Exists(utg2Dir))
                {
                    directoriesToSearch.Add(utg2Dir);
                }

                foreach (var dir in directoriesToSearch)
                {
                    foreach (var fileInfo in Directory.GetFiles(dir).Select(fi => new FileInfo(fi)).ToList())
                    {
                        string fileName = fileInfo.Name;

                        // Names are compared ignoring case, so "utgu.S4D" also matches; all other
                        // files are ignored.
                        if (standardNames.Contains(fileName))
                        {
                            // Only keep the first occurrence by filename
                            if (!uniqueS4dFiles.ContainsKey(fileName))
                            {
                                // First occurrence wins; with two standard names, one call adds at
                                // most two entries.
                                uniqueS4dFiles[fileName] = fileInfo.FullName;
                            }
                        }
                    }
                }

                // Create UploadedLogFileInfo objects only for unique files
                List<UploadedLogFileInfo> newFiles = new List<UploadedLogFileInfo>();
                foreach (var path in uniqueS4dFiles.Values)
                {
                    // These entries get no application value and are not filtered on isLocked; the
                    // application argument is only logged.
                    var fileInfo = new UploadedLogFileInfo(new FileInfo(path));
                    newFiles.Add(fileInfo);
                }

                // Uniqueness holds within one call only; calling again appends the same files
                // again.
                files = files.Concat(newFiles).ToList();
                fileCount = files.Count;
            }
            catch (Exception ex)
            {
                string msg = $"Error while adding s4d files for directory={directory}.";
                Logger.Error(msg, ex);
                throw;
            }
            finally
            {
                Logger.Info($"End");
            }

        }

        public void RemoveFilesOutsideDateRange(DateTime startDate, DateTime endDate)
        {
            // Both bounds are exclusive, so a file whose last_modified equals startDate or endDate
            // is removed.
            files = ((from fi in files where fi.last_modified < endDate && fi.last_modified > startDate select fi)).ToList();
            fileCount = files.Count;
        }

        /// <summary>
        /// Reads the live list, not the stored fileCount.
        /// </summary>
        public int Count()
            => files.Count;

        public string ToJson()
        {
            // Refreshes the stored count so the written fileCount matches the list, even if a
            // count read by FromJson did not.
            fileCount = files.Count;
            // Private fields are included because of their JsonProperty attributes.
            return JsonConvert.SerializeObject(this);
        }

        public static UploadedLogFileManifest FromJson(string json)
        {
            // A field missing from the JSON keeps its default, e.g. files stays null, and later
            // calls that read it then throw.
            return JsonConvert.DeserializeObject<UploadedLogFileManifest>(json);
        }

        /// <summary>
        /// Items come out typed as object through the non-generic IEnumerable; a foreach that names
        /// UploadedLogFileInfo casts each one.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // files is read once when the loop starts, and changing methods replace the list
            // rather than edit it, so adding files mid-enumeration keeps walking the old list.
            foreach (var file in files)
            {
                yield return file;
            }
        }
        /// <summary>
        /// Inside a static initializer, GetCurrentMethod resolves to the type's static constructor,
        /// whose DeclaringType is this class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
