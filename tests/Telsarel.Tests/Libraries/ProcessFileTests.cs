/*
 * Covers the external process runner and the file and directory helpers the installer uses. It
 * also covers HTTP download into a folder, reading a file's version resource, and mapping .NET
 * Framework release keys to version labels. Every test gets its own temporary root, which Dispose
 * deletes afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Telsarel.Libraries.Utilities;
using Xunit;

namespace Telsarel.Tests.Libraries
{
    public class ProcessFileTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "telsarel-" + Guid.NewGuid());

        public void Dispose() { FileHelper.DeleteDirectory(_root); }

        [Theory]
        [InlineData("/bin/sh", "-c \"exit 0\"", 5, true)]
        [InlineData("/bin/sh", "-c \"echo out; echo err >&2; exit 3\"", 5, false)]
        [InlineData("/bin/sh", "-c \"sleep 10\"", 1, false)]
        [InlineData("/no/such/program", null, 0, false)]
        public void RunAndWaitForExit_reports_success_only_for_exit_code_zero(string program, string args, int timeoutSeconds, bool expected)
        {
            var watch = Stopwatch.StartNew();
            // Only exit code 0 counts as success. A nonzero exit, a program killed at its timeout
            // and a missing program all return false rather than throwing. The elapsed check shows
            // the sleep is cut off instead of running its full ten seconds.
            Assert.Equal(expected, ExternalProcessHelper.RunAndWaitForExit(program, args, timeoutSeconds, killOnTimeout: true));
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(8));
        }

        [Fact]
        public void Files_are_copied_filtered_and_deleted_as_the_installer_does()
        {
            var source = Path.Combine(_root, "src");
            var target = Path.Combine(_root, "dst");
            Assert.True(FileHelper.CreateDirectory(Path.Combine(source, "sub")));
            // The earlier call already created src along with sub, so with removeIfExists false
            // this call reports false.
            Assert.False(FileHelper.CreateDirectory(source, removeIfExists: false));
            File.WriteAllText(Path.Combine(source, "a.log"), "a");
            File.WriteAllText(Path.Combine(source, "b.txt"), "b");
            File.WriteAllText(Path.Combine(source, "sub", "c.LOG"), "c");

            // The extension filter ignores case, so c.LOG matches, and the file from sub lands
            // directly in the target rather than under a sub folder.
            Assert.True(FileHelper.CopyAllFilesInDirectory(source, target, new[] { ".log" }, includeSubFolders: true));
            Assert.Equal(new[] { "a.log", "c.LOG" }, Array.ConvertAll(Directory.GetFiles(target), Path.GetFileName).OrderBy(n => n));

            Assert.True(FileHelper.CopyDirectoryRecursively(source, Path.Combine(_root, "copy")));
            Assert.True(File.Exists(Path.Combine(_root, "copy", "sub", "c.LOG")));

            // The target already has b.txt and overwrite is false, so the copy returns false, and
            // a missing source also returns false instead of throwing.
            Assert.False(FileHelper.CopyFile("b.txt", source, Path.Combine(_root, "copy"), overwrite: false));
            Assert.True(FileHelper.CopyFile("b.txt", source, target));
            Assert.False(FileHelper.CopyFile("missing.txt", source, target));

            // The list names files to keep, so only b.txt remains afterwards.
            Assert.True(FileHelper.DeleteAllFilesInDirectory(target, new List<string> { "b.txt" }));
            Assert.Equal(new[] { "b.txt" }, Array.ConvertAll(Directory.GetFiles(target), Path.GetFileName));
            // Spaces and slashes are both replaced by hyphens.
            Assert.Equal("my-file-name.txt", "my file/name.txt".MakeFilenameSafe());
        }

        [Fact]
        public void DownloadFile_saves_the_file_under_its_uri_name_with_custom_headers()
        {
            using (var server = new LoopbackHttpServer(r => r.Path.EndsWith("agent.zip") ? (200, "zip-bytes") : (404, "")))
            {
                // The saved name comes from the last URI segment, and the custom header reaches
                // the server. A 404 reply and a URI with no file name both return false.
                Assert.True(FileHelper.DownloadFile(server.Url + "files/agent.zip", _root, new List<Tuple<string, string>> { Tuple.Create("X-Key", "k") }));
                Assert.Equal("zip-bytes", File.ReadAllText(Path.Combine(_root, "agent.zip")));
                Assert.Equal("k", server.Requests[0].Headers["X-Key"]);

                Assert.False(FileHelper.DownloadFile(server.Url + "files/missing.zip", _root));
                Assert.False(FileHelper.DownloadFile(server.Url, _root));
            }
        }

        [Fact]
        public void GetFileVersion_reads_the_version_resource_and_refuses_missing_files()
        {
            Assert.Equal("13.0.3.27908", FileHelper.GetFileVersion(typeof(Newtonsoft.Json.JsonConvert).Assembly.Location));
            Assert.ThrowsAny<Exception>(() => FileHelper.GetFileVersion(Path.Combine(_root, "none.dll")));
        }

        [Theory]
        [InlineData(533320, "4.8+")]
        [InlineData(461808, "4.7.2")]
        [InlineData(394802, "4.6.2")]
        [InlineData(378389, "4.5")]
        [InlineData(0, "No 4.5 or later version detected")]
        public void DotNetVersion_maps_release_keys(int releaseKey, string version)
        {
            Assert.Equal(version, DotNetVersionHelper.GetVersionFromReleaseKey(releaseKey));
        }
    }
}
