/*
 * Reports messages and exceptions to Sentry, tagged with the calling method, optional custom tags
 * and an optional file attachment, behind a simple in-process rate limit. CaptureException and
 * CaptureMessage resolve the caller's stack frame and pass it to CaptureImplementation. That
 * method derives the tag values, asks RateLimitExceeded for a slot, then calls SentrySdk with a
 * scope set up for the event. The rate-limit fields are static, so every caller in the process
 * draws on one bucket. CaptureExtendedInfo writes a diagnostics text file into a relative logs
 * folder and returns its path so it can be attached; TryCleanTempFile later flushes Sentry and
 * deletes that file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Telsarel.Libraries.Logging;
using Telsarel.Products.Libraries;
using Sentry;
using System.Reflection;

namespace Telsarel.Services.Welbetor.Libraries
{
    public static class SentryLogger
    {
        #region Members

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Sentry tag values longer than this are cut from the front, keeping their last
        /// characters.
        /// </summary>
        public const int SENTRY_MAX_TAG_VALUE_LENGTH = 200;
        /// <summary>
        /// A relative path, so it resolves against the process's current working directory rather
        /// than the executable's folder.
        /// </summary>
        public const string TEMP_FILE_FOR_UPLOAD_OUTPUT_PATH = @".\logs";

        public const int RATE_LIMIT_BUCKET_HOURS_TO_REFILL = 24; // once every 24 hours
        public const int DEFAULT_MAX_MESSAGES_PER_BUCKET = 10;
        /// <summary>
        /// Mutable at runtime, but only read when the bucket refills, so a change takes effect at
        /// the next refill.
        /// </summary>
        public static int MaxMessagesPerBucket = DEFAULT_MAX_MESSAGES_PER_BUCKET;
        /// <summary>
        /// Starts at 0. Because the fill time starts at DateTime.MinValue, the first call always
        /// refills before checking, so the empty starting bucket never blocks the first message.
        /// </summary>
        static volatile int _rateLimitMessagesLeft;
        static DateTime _lastTimeMessagesLeftBucketFilled = DateTime.MinValue;

        public const string SentryBusinessEntityIdTag = "BusinessEntityId";
        public const string SentryMachinePermanentIdTag = "MachinePermanentId";
        public const string SentryVerificationIdTag = "VerificationId";
        public const string SentryMethodNameTag = "MethodName";
        public const string SentryTypeNameAndMethodNameTag = "FullMethodName";

        public const string AgentSentryIoEnvironment = "all-environments";
        public const string AgentSentryIoDsn = "https://<public-key>@<sentry-host>/<project-id>";
        #endregion

        /// <summary>
        /// Extension method on Exception. A null exception is logged and dropped, and exceptions
        /// raised in the body are written to the console rather than thrown back to the caller.
        /// </summary>
        public static void CaptureException(this Exception exception, 
                                            string attachFileAtPath = null, 
                                            StackFrame stackFrame = null, 
                                            Dictionary<string, string> customTags = null)
        {
            Logger.Info("Begin");
            try
            {
                if (exception == null)
                {
                    Logger.Error("Exception is required.");
                    return;
                }

                // Frame 0 would be CaptureException itself, so frame 1 is its caller. That frame
                // supplies the MethodName tags unless the caller passed its own frame.
                stackFrame = stackFrame ?? new StackFrame(1);

                CaptureImplementation(stackFrame: stackFrame,
                                      exception: exception,
                                      attachFileAtPath: attachFileAtPath,
                                      customTags: customTags);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: {0}", e.Message);
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Message counterpart of CaptureException. Only null is rejected; an empty string is still
        /// sent.
        /// </summary>
        public static void CaptureMessage(string message, 
                                          string attachFileAtPath = null, 
                                          StackFrame stackFrame = null, 
                                          Dictionary<string, string> customTags = null)
        {
            Logger.Info("Begin");
            try
            {
                if (message == null)
                {
                    Logger.Error("Message is required.");
                    return;
                }

                stackFrame = stackFrame ?? new StackFrame(1);

                CaptureImplementation(stackFrame: stackFrame,
                                      message: message,
                                      attachFileAtPath: attachFileAtPath,
                                      customTags: customTags);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: {0}", e.Message);
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Expects exactly one of message or exception. That choice decides both the SDK call
        /// (message at Info level, or exception) and the branch taken below.
        /// </summary>
        private static void CaptureImplementation(StackFrame stackFrame,
                                                  string message = null,
                                                  Exception exception = null,
                                                  string attachFileAtPath = null,
                                                  Dictionary<string, string> customTags = null)
        {
            Logger.Info($"Begin. message={message}, exception={exception?.Message}, attachFileAtPath={attachFileAtPath}");

            // these MUST have defaults because they're set to use stackFrame.GetMethod() and there's no guarantee we came to this call site from a Method
            string methodName = string.Empty;
            string typeAndMethodName = string.Empty;

            // Both arguments set, or neither set, is logged and dropped with no event sent.
            if (message != null && exception != null)
            {
                Logger.Error("Error: Must provide one of message or exception, but not both.");
                return;
            }
            else if (message == null && exception == null)
            {
                Logger.Error("Error: Must provide one of message or exception, but not both.");
                return;
            }

            try
            {
                // GetMethod can return null. The resulting exception is caught below, and the tags
                // then go out as empty strings.
                var methodBase = stackFrame.GetMethod();
                methodName = methodBase.Name;
                typeAndMethodName = methodBase.DeclaringType + "." + methodBase.Name;

                // Max length of string for tag values is 200, truncate the value to the last 200 chars of the string
                if (methodName.Length > SENTRY_MAX_TAG_VALUE_LENGTH)
                {
                    // Example: a 250-character name keeps characters 50 to 249. That preserves the
                    // method name at the end of the type-and-method string.
                    methodName = methodName.Substring(methodName.Length - SENTRY_MAX_TAG_VALUE_LENGTH);
                }

                if (typeAndMethodName.Length > SENTRY_MAX_TAG_VALUE_LENGTH)
                {
                    typeAndMethodName = typeAndMethodName.Substring(typeAndMethodName.Length - SENTRY_MAX_TAG_VALUE_LENGTH);
                }
            }
            catch (Exception reflectionException)
            {
                Logger.Error($"There was an error using reflection to grab type and method information.", reflectionException);
            }

            // we don't want to throw exceptions ever due to any potential rate limiting lockout
            // we also don't want to overwhelm Sentry.IO or ourselves with logging
            try
            {
                // A false result also consumes one slot from the bucket.
                if (RateLimitExceeded())
                {
                    Logger.Warn($"Rate limit exceeded. Dropping this message/exception on the floor. Message: {message ?? "(null)"}, Exception: {exception?.ToString() ?? "(null)"}");
                    return;
                }
            }
            catch (Exception rateLimitException)
            {
                // If the limiter itself fails, that failure is reported straight to Sentry,
                // bypassing the limit, and the original event is still sent below.
                SentrySdk.CaptureException(new Exception("Rate limiting in SentryLogger is broken. Allowing Sentry logging by default to maintain observability. See inner exception for more details.", rateLimitException));
            }

            // A null, empty or whitespace path means no attachment.
            if (!string.IsNullOrWhiteSpace(attachFileAtPath))
            {
                if (!(message is null))
                {
                    // Messages go out at Info level. The exception branches leave the SDK's
                    // default level in place.
                    SentrySdk.CaptureMessage(message: message,
                                             configureScope: scope => {
                                                 scope.AddAttachment(attachFileAtPath);
                                                 scope.SetTag(SentryMethodNameTag, methodName);
                                                 scope.SetTag(SentryTypeNameAndMethodNameTag, typeAndMethodName);

                                                 // Custom tags are applied after the method tags, so
                                                 // a custom key equal to MethodName or FullMethodName
                                                 // overrides the derived value.
                                                 if (customTags != null && customTags.Keys.Count > 0)
                                                 {
                                                     foreach (var customTag in customTags)
                                                     {
                                                         scope.SetTag(customTag.Key, customTag.Value);
                                                     }
                                                 }
                                             }, 
                                             level: SentryLevel.Info);
                    return;
                }
                else
                {
                    // Same scope setup as the message branch, but the exception itself is
                    // captured.
                    SentrySdk.CaptureException(exception: exception,
                                               configureScope: scope => {
                                                   scope.AddAttachment(attachFileAtPath);
                                                   scope.SetTag(SentryMethodNameTag, methodName);
                                                   scope.SetTag(SentryTypeNameAndMethodNameTag, typeAndMethodName);

                                                   if (customTags != null && customTags.Keys.Count > 0)
                                                   {
                                                       foreach (var customTag in customTags)
                                                       {
                                                           scope.SetTag(customTag.Key, customTag.Value);
                                                       }
                                                   }
                                               });
                    return;
                }
            }
            else
            {
                // These two branches match the ones above, minus the attachment.
                if (!(message is null))
                {
                    SentrySdk.CaptureMessage(message: message,
                                             configureScope: scope => {
                                                 scope.SetTag(SentryMethodNameTag, methodName);
                                                 scope.SetTag(SentryTypeNameAndMethodNameTag, typeAndMethodName);

                                                 if (customTags != null && customTags.Keys.Count > 0)
                                                 {
                                                     foreach (var customTag in customTags)
                                                     {
                                                         scope.SetTag(customTag.Key, customTag.Value);
                                                     }
                                                 }
                                             }, 
                                             level: SentryLevel.Info);
                    return;
                }
                else
                {
                    SentrySdk.CaptureException(exception: exception,
                                               configureScope: scope => {
                                                   scope.SetTag(SentryMethodNameTag, methodName);
                                                   scope.SetTag(SentryTypeNameAndMethodNameTag, typeAndMethodName);

                                                   if (customTags != null && customTags.Keys.Count > 0)
                                                   {
                                                       foreach (var customTag in customTags)
                                                       {
                                                           scope.SetTag(customTag.Key, customTag.Value);
                                                       }
                                                   }
                                               });
                    return;
                }
            }
        }

        // simple, naive rate limiting. this is approximate at best.
        private static bool RateLimitExceeded()
        {
            // Token bucket. More than 24 hours after the last fill it refills to
            // MaxMessagesPerBucket; each allowed event then takes one token. With the default of
            // 10, calls 1 to 10 return false and call 11 returns true until the next refill.
            try
            {
                Logger.Info("Begin");

                // did we reset the bucket?
                if ((DateTime.UtcNow - _lastTimeMessagesLeftBucketFilled).TotalHours > RATE_LIMIT_BUCKET_HOURS_TO_REFILL)
                {
                    Logger.Info($"Refreshing Sentry rate limit bucket. {nameof(_lastTimeMessagesLeftBucketFilled)}={_lastTimeMessagesLeftBucketFilled}, {nameof(_rateLimitMessagesLeft)}={_rateLimitMessagesLeft}"); 
                    // The fill time moves only on a refill, so the 24-hour window runs from the
                    // first event after the previous window expired, not on a fixed schedule.
                    _rateLimitMessagesLeft = MaxMessagesPerBucket;
                    _lastTimeMessagesLeftBucketFilled = DateTime.UtcNow;
                    Logger.Info($"Refreshed Sentry rate limit bucket. {nameof(_lastTimeMessagesLeftBucketFilled)}={_lastTimeMessagesLeftBucketFilled}, {nameof(_rateLimitMessagesLeft)}={_rateLimitMessagesLeft}");
                }
                else
                {
                    Logger.Info($"Not yet time to refresh Sentry rate limit bucket. {nameof(_lastTimeMessagesLeftBucketFilled)}={_lastTimeMessagesLeftBucketFilled}, {nameof(_rateLimitMessagesLeft)}={_rateLimitMessagesLeft}");
                }

                // Below 1 means the bucket is empty. The counter is not decremented here, so it
                // never drops below 0 through this path.
                if (_rateLimitMessagesLeft < 1)
                {
                    Logger.Info($"Rate limit hit. {nameof(_rateLimitMessagesLeft)}={_rateLimitMessagesLeft}");
                    return true;
                }

                Logger.Info($"Rate limit space remaining. {nameof(_rateLimitMessagesLeft)}={_rateLimitMessagesLeft}");
                // don't constrain this value to positive values, because they're all only assigned whole numbers
                _rateLimitMessagesLeft--;
                return false;
            }
            catch (Exception ex)
            {
                // Wrapped with the bucket state and rethrown, so CaptureImplementation's catch
                // reports the failure to Sentry and carries on.
                var rateLimitingException = new Exception($"Rate limiting broke with the inner exception. currentTime={DateTime.UtcNow}, {nameof(_lastTimeMessagesLeftBucketFilled)}={_lastTimeMessagesLeftBucketFilled}, {nameof(_rateLimitMessagesLeft)}={_rateLimitMessagesLeft}", ex);
                Logger.Error($"There was an error while computing rate limit remaining!", rateLimitingException);
                throw rateLimitingException;
            }
        }

        /// <summary>
        /// Builds one report with the sections timestamp, system info, disks, agent tree, UTG
        /// executables and UTG tree. It saves the report as a temp file and returns that file's
        /// path, or null if any step throws.
        /// </summary>
        public static string CaptureExtendedInfo(string agentPath, string utgPath, string sentryEntryMessage = "Extended information file")
        {
            try
            {
                // we must have multiple full file paths for out info gathering function to find the files reliably
                if (!agentPath.EndsWith(@"\"))
                {
                    // Example: "C:\Agent" becomes "C:\Agent\", and a path already ending in a
                    // backslash is left unchanged.
                    agentPath += @"\";
                }

                if (!utgPath.EndsWith(@"\"))
                {
                    utgPath += @"\";
                }

                StringBuilder sb = new StringBuilder();
                // Local time in 12-hour form with AM/PM, followed by the caller's heading text.
                sb.AppendFormat($"-------------------------\r\n{DateTime.Now:ddd yyyy-MM-dd hh:mm tt}\r\n{sentryEntryMessage}\r\n");
                sb.Append("-------------------------\r\nSystem Info\r\n-------------------------\r\n");
                sb.Append(GetSystemInfo());
                sb.Append("-------------------------\r\nDisk Space\r\n-------------------------\r\n");
                sb.Append(GetDiskInfo());
                sb.Append($"-------------------------\r\nTraverse Agent Path: {agentPath}\r\n-------------------------\r\n");
                sb.Append(string.IsNullOrWhiteSpace(agentPath) ? "No agent path provided" : GetDirTreeInfo(agentPath));
                sb.Append($"-------------------------\r\nUTG Info at Path: {utgPath}\r\n-------------------------\r\n");
                sb.Append(string.IsNullOrWhiteSpace(utgPath) ? "No UTG path provided" : GetUtgInfo(utgPath));
                sb.Append($"-------------------------\r\nTraverse UTG Path: {utgPath}\r\n-------------------------\r\n");
                sb.Append(string.IsNullOrWhiteSpace(utgPath) ? "No UTG path provided" : GetDirTreeInfo(utgPath));

                String ErrInfoText = sb.ToString();

                // The name has one-second resolution. Because the save opens in append mode, two
                // reports made in the same second end up in the same file, one after the other.
                return SaveTextTempFileToSentryLoggerTempDirectory(string.Format(@"ErrInfo-{0:yyMMddHHmmss}.txt", DateTime.Now), ErrInfoText);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while capturing extended info", ex);
                return null;
            }
        }

        /// <summary>
        /// Writes the text under the relative logs folder and returns the combined relative path,
        /// such as ".\logs\" plus the file name. It has no catch, so I/O errors reach the caller.
        /// </summary>
        public static string SaveTextTempFileToSentryLoggerTempDirectory(string filename, string textToSave)
        {
            Logger.Info("Begin");
            try
            {
                String fullFilepath = TEMP_FILE_FOR_UPLOAD_OUTPUT_PATH;

                // Create directory if necessary
                if (!Directory.Exists(fullFilepath))
                {
                    // Creates the folder on first use, relative to the working directory.
                    Directory.CreateDirectory(fullFilepath);
                }

                fullFilepath = Path.Combine(fullFilepath, filename);

                // Append creates the file if it is missing, or adds to its end if it exists.
                // FileShare.Read lets other readers open the file while it is being written.
                using (StreamWriter outfile = new StreamWriter(new FileStream(fullFilepath, FileMode.Append, FileAccess.Write, FileShare.Read, textToSave.Length, true)))
                {
                    outfile.Write(textToSave);
                }

                return fullFilepath;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Returns true only when File.Delete does not throw. The out exception holds the deletion
        /// error, or null after a successful delete.
        /// </summary>
        public static bool TryCleanTempFile(string filepath, out Exception deletionException, int secondsTimeout = 30)
        {
            Logger.Info("Begin");

            try
            {
                // flush Sentry events before trying to the file up
                try
                {
                    Logger.Debug($"Attempting to flush Sentry events");
                    // Blocks for up to secondsTimeout seconds. Flushing first gives events queued
                    // with this file attached a chance to be sent before the file is removed.
                    SentrySdk.FlushAsync(new TimeSpan(0, 0, secondsTimeout)).Wait();
                    Logger.Debug("Event flush complete");
                }
                catch (Exception executionException)
                {
                    // A flush failure is recorded here but doesn't stop the delete, and the
                    // delete's result overwrites it.
                    deletionException = executionException;
                    Logger.Warn($"There was a timeout or other error while trying to flush the Sentry.io cache", executionException);
                }

                try
                {
                    Logger.Debug($"Attempting to delete file at {nameof(filepath)}={filepath}");
                    // File.Delete does not throw when the file is already gone, so a missing file
                    // still counts as cleaned.
                    File.Delete(filepath);
                    Logger.Debug("File deletion complete");
                    deletionException = null;
                }
                catch(Exception ex)
                {
                    deletionException = ex;
                    Logger.Warn($"There was an error while attempting the File.Delete operation", ex);
                    return false;
                }

                return true;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Reports the version and running state of the standalone UTG executable, then the version
        /// and Windows service status of the service executable. It stops early at the first
        /// missing directory or file.
        /// </summary>
        private static string GetUtgInfo(string utgPath)
        {
            FileVersionInfo utgFileVersionInfo = null;
            FileVersionInfo utgServiceFileVersionInfo = null;

            StringBuilder sb = null;
            string utgExePath = string.Empty;
            string utgServiceExePath = string.Empty;

            try
            {
                sb = new StringBuilder();

                if (!Directory.Exists(utgPath))
                {
                    // A missing directory returns only this line, with no version details.
                    return "Error: UTG directory missing.\r\n";
                }

                utgExePath = Path.Combine(utgPath, "utg2.exe");
                utgServiceExePath = Path.Combine(utgPath, "utg2Svc.exe");

                if (File.Exists(utgExePath))
                {
                    try
                    {
                        utgFileVersionInfo = FileVersionInfo.GetVersionInfo(utgExePath);

                        sb.Append("UTG Software Version: " + utgFileVersionInfo.FileVersion);

                        // is process running?
                        try
                        {
                            // Zero matching processes is reported as not running. Any other count
                            // is reported as running.
                            if (Process.GetProcessesByName("Utg2").Length == 0)
                            {
                                sb.Append(" (Not Running)");
                            }
                            else
                            {
                                sb.Append(" (Running)");
                            }
                        }
                        catch (Exception exeLocator)
                        {
                            sb.Append($" Run-Check Exception: {exeLocator}");
                        }
                    }
                    catch (Exception exe)
                    {
                        sb.Append($" Exception: {exe}");
                        return sb.ToString();
                    }
                    finally
                    {
                        sb.Append("\r\n");
                    }
                }
                else
                {
                    // Without the standalone executable, the service executable is never checked.
                    return "Error: Utg standalone executable not found at: " + utgExePath + "\r\n";
                }

                if (File.Exists(utgServiceExePath))
                {
                    try
                    {
                        utgServiceFileVersionInfo = FileVersionInfo.GetVersionInfo(utgServiceExePath);

                        sb.Append("Utg Service Version: " + utgServiceFileVersionInfo.FileVersion);
                        
                        // get service status
                        try
                        {
                            // The service is looked up by display/service name, and its status
                            // appears in parentheses, for example " (Running)". A missing service
                            // surfaces as an exception when Status is read.
                            var sc = new System.ServiceProcess.ServiceController("Telsarel UTG2");
                            
                            sb.Append($" ({ sc.Status.ToString()})");
                        }
                        catch (Exception Ex)
                        {
                            sb.Append($" Encountered an error while attempting to get UTG Windows Service status. Exception: {Ex}");
                            return sb.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        sb.Append($" Encountered an error while attempting to get UTG Windows Service status. Exception: {ex}");
                        return sb.ToString();
                    }
                    finally
                    {
                        sb.Append("\r\n");
                    }
                }
                else
                {
                    // The standalone version line is kept, and this error is appended after it.
                    sb.Append("Error: Utg Windows Service executable not found at path " + utgServiceExePath + "\r\n");
                    return sb.ToString();
                }

                return sb.ToString();
            }
            catch(Exception ex)
            {
                return $"Exception: {ex}\r\n";
            }
        }

        /// <summary>
        /// Lists one line per drive from DriveInfo and adds size and free space from a WMI
        /// Win32_LogicalDisk query. Any failure replaces the whole section with an error line.
        /// </summary>
        private static string GetDiskInfo()
        {
            try
            {
                var driveLetter = string.Empty;

                var stringBuilder = new StringBuilder();

                foreach (DriveInfo d in DriveInfo.GetDrives())
                {
                    if (d == null || string.IsNullOrEmpty(d.Name))
                    {
                        // nothing do to here, this disk has no name or is null
                        continue;
                    }

                    driveLetter = d.Name;
                    if (driveLetter.EndsWith(@"\"))
                    {
                        // WMI DeviceID has no trailing backslash, so "C:\" becomes "C:" to match
                        // it in the query.
                        driveLetter = driveLetter.Substring(0, driveLetter.Length - 1);
                    }

                    System.Management.ManagementObjectSearcher _ManagementObjectSearcher = new System.Management.ManagementObjectSearcher("select * from Win32_LogicalDisk WHERE DeviceID='" + driveLetter + "'");

                    foreach (System.Management.ManagementObject queryObj in _ManagementObjectSearcher.Get())
                    {
                        if (queryObj == null)
                        {
                            // nothing do to here, this disk is null
                            continue;
                        }

                        // The label becomes, for example, "C: (Fixed|Data)", or "C: (Fixed|No
                        // Label)", or "C: (Removable|Not Ready)".
                        driveLetter = $"{driveLetter} ({d.DriveType}";
                        if (!d.IsReady)
                        {
                            driveLetter += $"|Not Ready)";
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(d.VolumeLabel))
                            {
                                driveLetter = $"{driveLetter}|No Label)";
                            }
                            else
                            {
                                driveLetter = $"{driveLetter}|{d.VolumeLabel})";
                            }
                        }

                        var freeSpacePropertyData = queryObj.Properties["FreeSpace"];
                        var sizePropertyData = queryObj.Properties["Size"];
                        // Sizes are printed only when both properties exist, are UInt64 and are
                        // non-null. Otherwise only the label line is written.
                        if (freeSpacePropertyData != null && freeSpacePropertyData.Type == System.Management.CimType.UInt64 && freeSpacePropertyData.Value != null &&
                            sizePropertyData != null && sizePropertyData.Type == System.Management.CimType.UInt64 && sizePropertyData.Value != null)
                        {
                            // Integer division by 1,000,000 gives decimal megabytes. Example: a
                            // Size of 500,000,000,000 and a FreeSpace of 125,000,000,000 give
                            // 500000 and 125000.
                            var freeMB = (UInt64)queryObj["FreeSpace"] / 1000000;
                            var sizeMB = (UInt64)queryObj["Size"] / 1000000;

                            // Continuing the example, the result is 25.0 and the line reads "…
                            // 500,000 Mb / 125,000 Mb = 25.0% Free". The division is done in
                            // double, so a zero size gives NaN or infinity instead of throwing.
                            double freePercent = ((double)freeMB / (double)sizeMB) * 100;

                            stringBuilder.AppendFormat("{0} {1:0,0} Mb / {2:0,0} Mb = {3:0,0.0}% Free\r\n", driveLetter, sizeMB, freeMB, freePercent);
                        }
                        else
                        {
                            stringBuilder.Append(driveLetter + "\r\n");
                        }
                    }
                }

                return stringBuilder.ToString();
            }
            catch (Exception ex)
            {
                return $"An error occurred while trying to extract drive info from the machine. Exception: {ex}\r\n";
            }
        }

        /// <summary>
        /// One "Name = value" line each for machine, domain, OS, CLR, processor count and uptime.
        /// Any failure replaces the whole section with an error line.
        /// </summary>
        private static string GetSystemInfo()
        {
            try
            {
                var stringBuilder = new StringBuilder();

                stringBuilder.AppendFormat("MachineName = {0}\r\n", Environment.MachineName);
                stringBuilder.AppendFormat("UserDomainName = {0}\r\n", Environment.UserDomainName);
                stringBuilder.AppendFormat("OSVersion.ServicePack = {0}\r\n", Environment.OSVersion.ServicePack);
                stringBuilder.AppendFormat("OSVersion = {0}\r\n", Environment.OSVersion);
                stringBuilder.AppendFormat("OSVersion.Platform = {0}\r\n", Environment.OSVersion.Platform);
                stringBuilder.AppendFormat("CLRVersion = {0}\r\n", Environment.Version);
                stringBuilder.AppendFormat("ProcessorCount = {0}\r\n", Environment.ProcessorCount);
                // Milliseconds are converted to hours and rounded to one decimal. Example: a
                // TickCount of 5,400,000 gives 1.5 hrs.
                stringBuilder.AppendFormat("MachineUptime = {0:0,0.0} hrs.\r\n", Math.Round(Convert.ToDecimal(Environment.TickCount) / 1000m / 60m / 60m, 1));

                return stringBuilder.ToString();
            }
            catch(Exception ex)
            {
                return string.Format("Error while gathering system info. Exception: {0}\r\n", ex);
            }
        }

        /// <summary>
        /// Lists every file under the path, including subfolders, with its product version in
        /// parentheses when it has one.
        /// </summary>
        private static string GetDirTreeInfo(string path)
        {
            StringBuilder stringBuilder = null;
            string fileVersion = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return "Error: Path " + path + " is invalid. Unable to get directory tree info.\r\n";
                }

                stringBuilder = new StringBuilder();

                // Enumeration is recursive. If it throws, for example on an inaccessible
                // subfolder, the whole listing is replaced by the catch's "Exception:" text.
                String[] AllFiles = Directory.GetFiles(path, "*", SearchOption.AllDirectories);

                foreach (string fileName in AllFiles)
                {
                    try
                    {
                        // Files with no version resource give a null or empty ProductVersion, and
                        // the line then ends after "fileVersion: ".
                        fileVersion = FileVersionInfo.GetVersionInfo(fileName).ProductVersion;

                        if (!string.IsNullOrEmpty(fileVersion))
                        {
                            fileVersion = " (" + fileVersion + ")";
                        }
                        else
                        {
                            fileVersion = string.Empty;
                        }

                        stringBuilder.Append("file: " + fileName + ", fileVersion: " + fileVersion + "\r\n");
                    }
                    catch (Exception ex)
                    {
                        // A failure on one file is recorded on its own line, and the loop moves on
                        // to the next file.
                        stringBuilder.Append(string.Format("Encountered an exception while trying to get file info for file {0}. Exception: {1}\r\n", fileName, ex));
                    }
                }

                return stringBuilder.ToString();
            }
            catch(Exception ex)
            {
                return $"Exception: {ex}";
            }
        }
    }
}
