/*
 * Wraps System.IO and WebClient calls that copy, delete and create files and directories, download
 * a file over HTTP and read a file's version string, logging a Begin and End line around most
 * calls through the shared Logger. Most public methods turn failures into a false result, while
 * the obsolete CopyAllFilesInDirectory, GetFileVersion and CopyDirectoryRecursively (unless
 * continueOnFailure is set) log and rethrow. The filtered CopyAllFilesInDirectory overload relies
 * on DeleteFileWithRetryTimeout to clear existing targets, and that method polls IsFileLocked to
 * decide whether another attempt is worth waiting for. The class holds no state besides the
 * logger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Telsarel.Libraries.Logging;

namespace Telsarel.Libraries.Utilities
{
    public static class FileHelper
    {
        /// <summary>
        /// The logger is named after this class, taken from the declaring type of the static
        /// initializer that runs this line.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Copies all the files inside a directory to another directory. Creates the
        /// destination directory if it does not exist. This is intended to be used
        /// in a self-extracting batch file CC installer and no longer used. Please
        /// replace with CopyDirectoryRecursively.
        /// </summary>
        /// <param name="sourceDirectory">The source directory.</param>
        /// <param name="targetDirectory">The target directory.</param>
        /// <returns>True if successful.</returns>
        [Obsolete("This is only used by the old self-extracting/batch file CC installer and should be removed. Use CopyDirectoryRecursively instead.")]
        public static bool CopyAllFilesInDirectory(string sourceDirectory, string targetDirectory)
        {
            Logger.Info("Begin: Parameters: sourceDirectory={0}, targetDirectory={1}");

            var retVal = false;

            try
            {
                Logger.Info("Creating target directory");
                // The target is created up front, and Directory.CreateDirectory does nothing when
                // it already exists.
                Directory.CreateDirectory(targetDirectory);
                Logger.Info("Target directory created successfully");

                var files = Directory.EnumerateFiles(sourceDirectory).ToList();

                Logger.Info($"Starting to copy {files.Count} files");
                foreach (var filePath in files)
                {
                    if (filePath == null)
                    {
                        throw new InvalidOperationException("The file path is null. This is invalid.");
                    }

                    var fileName = Path.GetFileName(filePath);
                    var targetPath = Path.Combine(targetDirectory, Path.GetFileName(filePath));

                    // File.Copy runs without overwrite, so a file already present in the target
                    // throws IOException; the catch logs and rethrows it, and files copied before
                    // it stay in place.
                    File.Copy(filePath, targetPath);

                    Logger.Debug($"Successfully copied {fileName} to {targetPath}");
                }

                Logger.Info("All files copied successfully");

                retVal = true;

                return retVal;
            }
            catch (Exception ex)
            {
                Logger.Info($"An error occurred while copying the files from {sourceDirectory} to {targetDirectory}.", ex);
                throw;
            }
            finally
            {
                // retVal is still false here whenever an exception escapes, so the End line then
                // logs false.
                Logger.Info("End: Result={0}", retVal);
            }
        }

        /// <summary>
        /// Copies all the files inside a directory to another directory. Creates the
        /// destination directory if it does not exist.
        /// </summary>
        /// <param name="sourceDirectory">The source directory.</param>
        /// <param name="targetDirectory">The target directory.</param>
        /// <param name="fileExtensionsToInclude">The list of file extensions to include.</param>
        /// <returns>True if successful.</returns>
        public static bool CopyAllFilesInDirectory(
            string sourceDirectory,
            string targetDirectory,
            IEnumerable<string> fileExtensionsToInclude,
            int timeoutSeconds = 30,
            bool includeSubFolders = false)
        {
            Logger.Info("Begin: Parameters: sourceDirectory={0}, targetDirectory={1}");

            var retVal = false;

            try
            {
                Logger.Info("Creating target directory");
                Directory.CreateDirectory(targetDirectory);
                Logger.Info("Target directory created successfully");

                // With includeSubFolders true, files from every subfolder are copied flat into the
                // root of targetDirectory by file name, so of two same-named files in different
                // subfolders the later one replaces the earlier copy.
                var searchOption = includeSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                // Extensions match by a case-insensitive suffix test on the whole path: .txt
                // matches REPORT.TXT, and txt without the dot would also match a name ending in
                // filetxt. An empty extension list selects nothing and the method still returns
                // true.
                var files =
                    Directory.EnumerateFiles(sourceDirectory, "*.*", searchOption)
                        .Where(
                            f =>
                                fileExtensionsToInclude.Any(
                                    x => f.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
                        .ToList();

                Logger.Info($"Starting to copy {files.Count} files");
                foreach (var filePath in files)
                {
                    if (filePath == null)
                    {
                        throw new InvalidOperationException("The file path is null. This is invalid.");
                    }

                    var fileName = Path.GetFileName(filePath);
                    var targetPath = Path.Combine(targetDirectory, Path.GetFileName(filePath));

                    // File.Copy below does not overwrite, so an existing target is deleted first;
                    // if the delete gives up, the copy throws on the file still present and the
                    // catch turns that into false.
                    if (File.Exists(targetPath))
                    {
                        Logger.Debug($"File named {targetPath} already exists. Attempting to delete.");
                        DeleteFileWithRetryTimeout(targetPath, timeoutSeconds);
                        Logger.Debug($"{targetPath} deleted.");
                    }
                    File.Copy(filePath, targetPath);

                    Logger.Debug($"Successfully copied {fileName} to {targetPath}");
                }

                Logger.Info("All files copied successfully");

                retVal = true;
                return retVal;
            }
            catch (Exception ex)
            {
                // Failures here are logged and returned as false rather than rethrown; a null
                // fileExtensionsToInclude also lands here once the filter first runs.
                Logger.Info($"An error occurred while copying the files from {sourceDirectory} to {targetDirectory}.", ex);
                retVal = false;
                return retVal;
            }
            finally
            {
                Logger.Info("End: Result={0}", retVal);
            }
        }

        /// <summary>
        /// Deletes a file, retrying once a second while IsFileLocked reports a lock, and returns
        /// whether any attempt succeeded; timeoutSeconds caps the number of attempts.
        /// </summary>
        internal static bool DeleteFileWithRetryTimeout(string filename, int timeoutSeconds)
        {
            var counter = 0;
            var success = false;

            // ReSharper disable GenericCatchClause
            // ReSharper disable EmptyGeneralCatchClause
            try
            {
                Logger.Debug($"Deleting {filename} (first attempt).");
                File.Delete(filename);
                success = true;
                return success;
            }
            catch (Exception ex)
            {
                Logger.Info($"File named {filename} could not be deleted.", ex);
                // counter holds the failed attempts, 1 after the first. With timeoutSeconds 30 the
                // loop retries while counter runs from 1 to 29: at most 29 retries about a second
                // apart, 30 attempts in all.
                counter++;

                // Retries happen only while the file is reported locked; once IsFileLocked reports
                // it free, the loop ends and false is returned without another attempt.
                while (IsFileLocked(filename) && counter < timeoutSeconds)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        Logger.Debug($"Deleting {filename} (failed attempts: {counter}).");
                        File.Delete(filename);
                        success = true;
                        return success;
                    }
                    catch (Exception)
                    {
                        Logger.Info($"File named {filename} could not be deleted.", ex);
                        counter++;
                    }
                }
            }
            // Reached only when every attempt failed, so success is false here.
            return success;
            // ReSharper restore GenericCatchClause
            // ReSharper restore EmptyGeneralCatchClause
        }

        /// <summary>
        /// Reports a file as locked when it cannot be opened for exclusive read/write access.
        /// </summary>
        internal static bool IsFileLocked(string filename)
        {
            var file = new FileInfo(filename);

            FileStream stream = null;

            try
            {
                // FileShare.None asks for exclusive access, so any other open handle on the file
                // makes this open fail with IOException.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                // FileNotFoundException derives from IOException, so a missing file is reported as
                // locked too; other exceptions, such as UnauthorizedAccessException, propagate to
                // the caller.
                return true;
            }
            finally
            {
                // The probe handle is closed at once so it does not itself keep the file open.
                stream?.Close();
            }
            return false;
        }
        /// <summary>
        /// Mirrors a tree: every subdirectory is created under destinationDirectory first, then
        /// every file is copied to the same relative path, so folders exist before any file lands
        /// in them.
        /// </summary>
        public static bool CopyDirectoryRecursively(
            string sourceDirectory,
            string destinationDirectory,
            bool continueOnFailure = false,
            bool overwriteExisting = true)
        {
            Logger.Info("Begin: Parameters: sourceDirectory={0}, destinationDirectory={1}", sourceDirectory, destinationDirectory);

            var retVal = false;

            // Records any failure swallowed under continueOnFailure, so the method can finish the
            // remaining items and still return false.
            var threwException = false;
            try
            {
                //Now Create all of the directories
                foreach (var dirPath in Directory.EnumerateDirectories(sourceDirectory, "*", SearchOption.AllDirectories))
                {
                    // The relative part is cut after the source prefix plus one separator, so
                    // sourceDirectory must come without a trailing separator: source C:\a and
                    // C:\a\b\c give b\c. destinationDirectory itself is not created here and must
                    // exist for top-level files.
                    var directoryPath = Path.Combine(destinationDirectory, dirPath.Substring(sourceDirectory.Length + 1));
                    try
                    {
                        Directory.CreateDirectory(directoryPath);
                    }
                    catch (Exception exception)
                    {
                        threwException = true;
                        Logger.Warn("There was an error creating directory at path: " + directoryPath, exception);

                        // Without continueOnFailure the first error leaves both loops; the outer
                        // catch logs it again and rethrows, and the End line shows false.
                        if (!continueOnFailure)
                        {
                            throw;
                        }
                        Logger.Info("continueOnFailure is true... will swallow exception and continue...");
                    }
                }

                //Copy all the files & Replaces any files with the same name
                foreach (var newPath in Directory.EnumerateFiles(sourceDirectory, "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        // overwriteExisting goes straight to File.Copy, so with false an existing
                        // destination file throws and is handled like any other copy failure.
                        File.Copy(newPath, Path.Combine(destinationDirectory, newPath.Substring(sourceDirectory.Length + 1)), overwriteExisting);
                    }
                    catch (Exception exception)
                    {
                        threwException = true;
                        Logger.Warn("There was an error copying " + newPath + " to " + destinationDirectory, exception);
                        if (!continueOnFailure)
                        {
                            throw;
                        }
                        Logger.Info("continueOnFailure is true... will swallow exception and continue...");
                    }
                }

                retVal = !threwException;
                return retVal;
            }
            catch (Exception ex)
            {
                Logger.Info($"An error occurred while copying the files from {sourceDirectory} to {destinationDirectory}.", ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", retVal);
            }
        }

        // When using this function, make sure to add extension to the end - i.e. "foo"+".jpg"
        public static string MakeFilenameSafe(this string filename)
        {
            // The platform's invalid file name characters plus a space are each replaced with '-';
            // for example a b/c becomes a-b-c, since '/' is invalid on every platform. Dots are
            // kept.
            var invalChars = Path.GetInvalidFileNameChars();
            //Add space to invalid char list. We will not allow it for now.
            var extraInvalidChars = new[] { ' ' };
            var allInvalidChars = invalChars.Concat(extraInvalidChars);
            var filenameSafe = new string
                 (filename.Select(ch => allInvalidChars.Contains(ch) ? '-' : ch).ToArray());
            return filenameSafe;
        }

        /// <summary>
        /// Downloads uri into directoryName under the name taken from the URI path, replacing a
        /// file of that name, and returns true only when the download finishes; every failure is
        /// logged and returned as false.
        /// </summary>
        public static bool DownloadFile(string uri, string directoryName, List<Tuple<string, string>> customHeaderList = null)
        {
            Logger.Info("Begin: Parameters: uri={0}, directoryName={1}, customHeaderList={2}", uri, directoryName, customHeaderList);

            var success = false;

            try
            {
                var logString = $"Starting to download the file from {uri}.";
                Logger.Info(logString);
                // A null or malformed uri makes this constructor throw, and the outer catch turns
                // that into false.
                var myUri = new Uri(uri);

                // LocalPath excludes query and fragment, so a path ending in /files/app.zip yields
                // app.zip, while a path ending in / yields an empty name and false before any
                // client is made.
                var fileName = Path.GetFileName(myUri.LocalPath);

                if (string.IsNullOrEmpty(fileName))
                {
                    logString = $"The file name could not be parsed from the download URI ({uri}).";
                    Logger.Info(logString);
                    return success;
                }

                try
                {
                    var client = new WebClient();

                    // Each header needs a non-empty name and value; a bad entry throws
                    // ArgumentException, which the inner catch logs and turns into false before
                    // anything is downloaded.
                    if (customHeaderList != null && customHeaderList.Count > 0)
                    {
                        foreach (var customHeader in customHeaderList)
                        {
                            if (string.IsNullOrEmpty(customHeader.Item1))
                            {
                                throw new ArgumentException("Custom Header field name invalid or missing.");
                            }
                            if (string.IsNullOrEmpty(customHeader.Item2))
                            {
                                throw new ArgumentException("Custom Header field value invalid or missing.");
                            }
                            // Names compare case-insensitively, so a header listed twice ends with
                            // the later value replacing the earlier one instead of both being
                            // sent.
                            if (client.Headers.AllKeys.Contains(customHeader.Item1, StringComparer.OrdinalIgnoreCase))
                            {
                                Logger.Info($"Header {customHeader.Item1} already exists. Setting value to {customHeader.Item2}.");
                                client.Headers.Set(customHeader.Item1, customHeader.Item2);
                            }
                            else
                            {
                                Logger.Info($"Header {customHeader.Item1} not found. Adding new value {customHeader.Item2}.");
                                client.Headers.Add(customHeader.Item1, customHeader.Item2);
                            }
                        }
                    }

                    var localFilePath = Path.Combine(directoryName, fileName);

                    // A failure to create the directory is only logged; the download then fails
                    // and the method returns false.
                    if (!Directory.Exists(directoryName))
                    {
                        try
                        {
                            Directory.CreateDirectory(directoryName);
                        }
                        catch (Exception exception)
                        {
                            logString = $"An error occurred while creating directory at ({localFilePath}).";
                            Logger.Info(logString, exception);
                        }
                    }

                    if (File.Exists(localFilePath))
                    {
                        try
                        {
                            File.Delete(localFilePath);
                        }
                        catch (Exception exception)
                        {
                            logString = $"An error occurred while deleting the old local file ({localFilePath}).";
                            Logger.Info(logString, exception);
                        }
                    }

                    client.DownloadFile(uri, localFilePath);

                    logString = $"Downloaded the file successfully to {localFilePath}.";
                    Logger.Info(logString);
                    success = true;

                    return success;
                }
                catch (Exception exception)
                {
                    // Errors from the header checks, the file handling and the download itself end
                    // here, logged with their message, and yield false.
                    logString =
                        $"An error occurred while downloading the file and saving it to the temporary file location. Message: {exception.Message}";
                    Logger.Info(logString, exception);

                    return success;
                }
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred while downloading the file.", ex);

                return success;
            }
            finally
            {
                Logger.Info("End: Result={0}", success);
            }
        }

        /// <summary>
        /// Creates directoryName, first deleting an existing one and all its contents when
        /// removeIfExists is true; with removeIfExists false an existing directory is left alone
        /// and the result is false.
        /// </summary>
        public static bool CreateDirectory(string directoryName, bool removeIfExists = true)
        {
            Logger.Info("Begin: Parameters: directoryName={0}, removeIfExists={1}", directoryName, removeIfExists);

            var success = false;

            try
            {
                if (Directory.Exists(directoryName))
                {
                    if (removeIfExists)
                    {
                        Logger.Info($"The directory {directoryName} already exists. removeIfExists is set to true - attempting to delete it.");
                        Directory.Delete(directoryName, true);
                        Logger.Info($"Directory {directoryName} was deleted successfully.");
                    }
                    else
                    {
                        Logger.Info($"Directory {directoryName} already exists and removeIfExists is set to false.");
                        success = false;
                        return success;
                    }
                }
                Logger.Info($"Creating directory {directoryName}.");
                // After creation the code polls every 100 ms, at most 50 times or 5000 ms, until
                // Directory.Exists reports the directory; if it never does, the result is false.
                Directory.CreateDirectory(directoryName);
                var waitTimeMs = 0;
                const int waitIntervalMs = 100;
                const int waitTimeoutMs = 5000;

                while (!Directory.Exists(directoryName) && waitTimeMs < waitTimeoutMs)
                {
                    Thread.Sleep(waitIntervalMs);
                    waitTimeMs += waitIntervalMs;
                }

                if (!Directory.Exists(directoryName))
                {
                    Logger.Info($"Directory creation of {directoryName} timed out after {waitTimeoutMs}ms.");
                    success = false;
                    return success;
                }

                Logger.Info($"Directory {directoryName} was created successfully.");
                success = true;

                return success;
            }
            catch (Exception ex)
            {
                // An exception from the delete, the create or the checks is logged and returned as
                // false.
                Logger.Info("An error has occurred while creating a directory.", ex);
                success = false;

                return success;
            }
            finally
            {
                Logger.Info("End: Result={0}", success);
            }
        }

        /// <summary>
        /// Copies the file of the same name from one directory to another, logging failures and
        /// returning false instead of throwing.
        /// </summary>
        public static bool CopyFile(string filename, string sourceDirectoryName, string destinationDirectoryName, bool overwrite = true)
        {
            Logger.Info("Begin: Parameters: filename={0}, sourceDirectoryName={1}, destinationDirectoryName={2}", filename, sourceDirectoryName, destinationDirectoryName);

            var success = false;

            try
            {
                var sourcePath = Path.Combine(sourceDirectoryName, filename);
                var destinationPath = Path.Combine(destinationDirectoryName, filename);

                if (overwrite)
                {
                    File.Copy(sourcePath, destinationPath, true);
                }
                else
                {
                    // With overwrite false, an existing destination yields false without copying;
                    // the copy below runs only when no file was found.
                    if (File.Exists(destinationPath))
                    {
                        Logger.Info($"File {destinationPath} already exists and overwrite is set to false.");
                        success = false;
                        return success;
                    }
                    File.Copy(sourcePath, destinationPath, true);
                }

                success = true;

                return success;
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred while copying the file.", ex);
                success = false;

                return success;
            }
            finally
            {
                Logger.Info("End: Result={0}", success);
            }
        }

        public static bool DeleteDirectory(string directoryName)
        {
            Logger.Info("Begin: Parameters: directoryName={0}", directoryName);

            var success = false;

            try
            {
                // A missing directory counts as deleted and returns true; an existing one is
                // removed with all its contents.
                if (Directory.Exists(directoryName))
                {
                    Directory.Delete(directoryName, true);
                }

                success = true;

                return success;
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred while deleting the directory.", ex);
                success = false;

                return success;
            }
            finally
            {
                Logger.Info("End: Result={0}", success);
            }
        }
        public static bool DeleteAllFilesInDirectory(string directoryName, List<string> filesToExclude = null)
        {
            Logger.Info("Begin: Parameters: directoryName={0}, filesToExclude={1}", directoryName, filesToExclude);

            var success = false;

            try
            {
                // Only files directly inside directoryName are considered; subdirectories and
                // their files stay.
                IEnumerable<string> files = Directory.EnumerateFiles(directoryName);
                if (filesToExclude != null && filesToExclude.Count > 0)
                {
                    // Exclusions compare by exact, case-sensitive file name without the directory,
                    // so keep.txt protects dir/keep.txt but not Keep.txt.
                    files = files.Where(f => filesToExclude.All(f2 => f2 != Path.GetFileName(f))).ToList();
                }
                foreach (var filePath in files)
                {
                    // Deleting stops at the first failure; files removed before it stay removed
                    // and the method returns false.
                    File.Delete(filePath);
                }

                success = true;

                return success;
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred while deleting the files.", ex);
                success = false;

                return success;
            }
            finally
            {
                Logger.Info("End: Result={0}", success);
            }
        }

        /// <summary>
        /// Returns the trimmed FileVersion string; every failure is logged and rethrown, so the End
        /// line shows null whenever an exception escapes.
        /// </summary>
        public static string GetFileVersion(string fileLocation)
        {
            Logger.Info("Begin: Parameters: fileLocation:{0}", fileLocation);

            string version = null;

            try
            {
                var logString = $"Retrieving the file version from file at {fileLocation}.";
                Logger.Info(logString);

                // A missing file raises a plain Exception carrying the logged message; the outer
                // catch logs it once more and rethrows it.
                if (!File.Exists(fileLocation))
                {
                    logString = $"The file could not be found at {fileLocation}.";
                    Logger.Info(logString);
                    throw new Exception(logString);
                }

                try
                {
                    version = FileVersionInfo.GetVersionInfo(fileLocation).FileVersion.Trim();

                    return version;
                }
                catch (Exception exception)
                {
                    logString = $"An error occurred while verifying the version information. Message: {exception.Message}";
                    Logger.Info(logString, exception);
                    throw;
                }
            }
            catch (Exception ex)
            {
                Logger.Info($"An error occurred while retrieving the file version.", ex);
                throw;
            }
            finally
            {
                Logger.Info("End: result={0}", version);
            }
        }
    }
}
