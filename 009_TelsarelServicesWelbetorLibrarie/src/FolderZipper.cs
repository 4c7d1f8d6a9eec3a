using System;
using System.IO;
using System.IO.Compression;

namespace Telsarel.Services.Welbetor.Libraries
{
    /// <summary>
    /// Writes folderName.zip beside the folder, overwriting any existing one.
    /// </summary>
    public static class FolderZipper
    {
        /// <summary>
        /// Safely zips a folder into a .zip archive placed next to the folder.
        /// Continues zipping other files if one is locked or inaccessible.
        /// </summary>
        /// <param name="folderPath">The path to the folder to zip.</param>
        /// <param name="searchOption">Optional: whether to include subdirectories (AllDirectories) or just top-level files (TopDirectoryOnly).</param>
        /// <returns>The full path to the created .zip file.</returns>
        /// <exception cref="ArgumentException">Thrown when folderPath is null or empty.</exception>
        /// <exception cref="DirectoryNotFoundException">Thrown when the folder does not exist.</exception>
        /// <exception cref="InvalidOperationException">Thrown if the zip process encounters an unrecoverable error.</exception>
        public static string ZipFolderSafely(
            string folderPath,
            SearchOption searchOption = SearchOption.AllDirectories)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                throw new ArgumentException("Folder path cannot be null or empty.", nameof(folderPath));
            }

            if (!Directory.Exists(folderPath))
            {
                throw new DirectoryNotFoundException("Folder does not exist: " + folderPath);
            }

            // Prepare output .zip path: folderName.zip next to the folder.
            var folderInfo = new DirectoryInfo(folderPath);
            // Parent is null for a drive root such as C:\, which turns into the
            // InvalidOperationException below.
            var parentDirectory = folderInfo.Parent.FullName;
            var folderName = folderInfo.Name;
            // If folderPath ends in a separator, DirectoryInfo.Name still gives the folder's own
            // name.
            var zipFilePath = Path.Combine(parentDirectory, folderName + ".zip");

            try
            {
                // If an older zip exists, delete it first.
                if (File.Exists(zipFilePath))
                {
                    File.Delete(zipFilePath);
                }

                // Create the new .zip archive for writing.
                using (var zipStream = new FileStream(zipFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
                {
                    // Enumerate all files under folderPath according to the chosen search option.
                    foreach (var fullPath in Directory.EnumerateFiles(folderPath, "*", searchOption))
                    {
                        try
                        {
                            // Entry name is everything after "folderPath\".
                            string relativePath = fullPath.Substring(folderPath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                            // Open the file for reading:
                            using (var sourceStream = new FileStream(
                                       fullPath,
                                       FileMode.Open,
                                       FileAccess.Read,
                                       FileShare.Read))
                            {
                                // Create an entry in the archive.
                                var entry = archive.CreateEntry(relativePath, CompressionLevel.Optimal);

                                // Write the file data into the archive entry.
                                using (var entryStream = entry.Open())
                                {
                                    // A file that fails during the copy leaves an entry with
                                    // partial or empty data rather than none.
                                    sourceStream.CopyTo(entryStream);
                                }
                            }
                        }
                        catch (IOException)
                        {
                            // A specific file was locked or I/O error occurred reading it.
                            // We skip that file and continue zipping others.
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // Permissions issue on a specific file: skip it and continue.
                        }
                    }
                    // End of foreach file
                } // ZipArchive and FileStream disposed here, finalizing the .zip.

                // Return the path to the newly created zip.
                return zipFilePath;
            }
            catch (Exception exZip)
            {
                // If something unexpected happens, wrap it and rethrow.
                throw new InvalidOperationException("Failed to create zip archive for folder '" + folderPath + "'.", exZip);
            }
        }
    }
}
