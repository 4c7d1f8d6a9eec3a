/*
 * Removes leftover backup folders from the agent and utg folders under ProgramDataDirectory. Each
 * deletion is logged, and any exception becomes a false result with a message instead of being
 * thrown.
 */
using System;
using System.IO;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Types;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Contracts;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Installer
{
  public partial class InstallerRuntime
  {
    /// <summary>
    /// Deletes the backup folders ("backup-&lt;stamp&gt;") that earlier agent upgrades and UTG updates left under the
    /// agent and utg folders of ProgramDataDirectory; anything else there stays. On success the second item is
    /// null.
    /// </summary>
    public (bool result, ResultWithMessage<bool> reason) CleanupBackupDirectories(ref Installation installation)
    {
      // The null-conditional keeps a null installation from throwing while logging.
      Logger.Info($"Begin: Parameters: installation.Id={installation?.Id}");
      try
      {
        foreach (var directoryName in new[] { AgentInstallerHelper.AgentDirectoryName, AgentInstallerHelper.UtgDirectoryName })
        {
          var parentDirectory = Path.Combine(Constants.ProgramDataDirectory, directoryName);
          // A missing parent folder is skipped. Otherwise GetDirectories would throw and the
          // cleanup would fail on a machine that lacks one of the two folders.
          if (!Directory.Exists(parentDirectory))
            continue;

          // Matches only the direct subfolders whose names start with "backup-", such as
          // "backup-1". Nested folders are not searched.
          foreach (var backupDirectory in Directory.GetDirectories(parentDirectory, "backup-*"))
          {
            Logger.Info($"Deleting old backup directory {backupDirectory}");
            // The recursive flag also removes the contents; without it, a non-empty folder throws
            // IOException.
            Directory.Delete(backupDirectory, true);
          }
        }

        return (true, null);
      }
      catch (Exception ex)
      {
        var message = "An error occurred while deleting the old agent and UTG backup directories.";
        // The first failure ends both loops, so any folders after it remain.
        SentryLogger.CaptureException(new Exception(message, ex));
        Logger.Error(message, ex);
        return (false, new ResultWithMessage<bool> { Result = false, Message = message });
      }
      finally
      {
        // Runs on both the success path and the error path.
        Logger.Info("End");
      }
    }
  }
}
