/*
 * Walks the log upload flow in a temporary folder: files are collected into an
 * UploadedLogFileManifest per application, filtered by date, round-tripped through JSON, and then
 * the folder is zipped and the CSV field encoder is checked. The folder is deleted in finally, so
 * a failing assertion leaves no files behind.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities.TaskInstructions;
using Telsarel.Services.Welbetor.Libraries.FileUpload;
using Xunit;

namespace Telsarel.Tests.Welbetor
{
    public class LogUploadTests
    {
        [Fact]
        public void W8_log_files_are_listed_in_the_manifest_zipped_and_exported()
        {
            var folder = Path.Combine(Path.GetTempPath(), "w8-" + Guid.NewGuid().ToString("N"));
            // Creating logs/old also creates logs; the nested file ends up in the zip but not in
            // the manifest.
            Directory.CreateDirectory(Path.Combine(folder, "logs", "old"));
            try
            {
                File.WriteAllText(Path.Combine(folder, "logs", "agent.log"), "today");
                File.WriteAllText(Path.Combine(folder, "logs", "old", "agent.1.log"), "last year");
                // agent.log is dated an hour back, so it falls inside the one-day range passed
                // below.
                File.SetLastWriteTime(Path.Combine(folder, "logs", "agent.log"), DateTime.Now.AddHours(-1));

                var manifest = new UploadedLogFileManifest(new UploadLogsAndTraceInstructions
                {
                    StartDate = DateTime.Now.AddDays(-1), EndDate = DateTime.Now, Label = "ticket-1", maxFileSize = 1024
                });
                manifest.AddFiles(Path.Combine(folder, "logs"), "agent");
                // A folder that does not exist adds nothing and does not throw.
                manifest.AddFiles(Path.Combine(folder, "missing"), "utg");
                manifest.RemoveFilesOutsideDateRange(DateTime.Now.AddDays(-1), DateTime.Now);

                var copy = UploadedLogFileManifest.FromJson(manifest.ToJson());
                // Only agent.log is left after the date filter and the JSON round trip.
                Assert.Equal(1, copy.Count());
                var file = copy.Find("agent.log");
                Assert.Equal("agent", file.application);
                // The stored SHA256 matches a fresh hash of the file on disk.
                Assert.Equal(UploadedLogFileInfo.ComputeSHA256FileHash(Path.Combine(folder, "logs", "agent.log")), file.SHA256);

                var zip = FolderZipper.ZipFolderSafely(Path.Combine(folder, "logs"));
                using (var archive = ZipFile.OpenRead(zip))
                {
                    // The zip keeps entry paths relative to the zipped folder, including the
                    // subfolder.
                    Assert.Equal(new[] { "agent.log", Path.Combine("old", "agent.1.log") },
                        archive.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray());
                }

                // Embedded quotes are doubled and the field is wrapped in quotes; null encodes as
                // an empty string.
                Assert.Equal("\"say \"\"hi\"\"\"", DataExportHelper.CsvEncodeField("say \"hi\""));
                Assert.Equal(string.Empty, DataExportHelper.CsvEncodeField(null));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
