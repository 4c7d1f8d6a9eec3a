/*
 * Turns installer command-line parameters held in an ArgContainer into validated values, one
 * static method per parameter, with no state shared between them. Most methods look a key up by
 * its long and short names, take its single value, then check blankness, length and, for some,
 * integer or ASCII alphanumeric form. File id, lane, COM port and the upgrade flag are optional,
 * and the source serial falls back to 0; the others throw when absent or blank. A breach is
 * logged, shown through DisplayUsage and thrown as ArgumentException, which the outer catch
 * reports to Sentry, logs and rethrows, and each parse method's finally block logs the result even
 * when throwing.
 */
#region Usings
using System;
using System.Linq;
using System.Windows;
using Sentry;
using Telsarel.ConsoleApps;
using Telsarel.Libraries.Logging;
using Telsarel.Services.Welbetor.Libraries;
#endregion
namespace Telsarel.Services.Welbetor.Installer.UiHost;
public partial class App : Application
{
    #region Methods
    /// <summary>
    /// Implementation detail of the <see cref="ParseFileId"/> method.
    /// </summary>
    private static string? ParseFileIdArg(ArgContainer argContainer)
    {
        // Stays null unless a non-blank value of at most 20 characters is found, so the finally
        // block logs null on a missing key, a blank value or any thrown failure.
        string? result = null;

        try
        {
            string message;
            string? fileId;

            // The file id is optional: a missing key only logs and leaves the result null, and the
            // method then returns normally instead of throwing.
            if (!argContainer.HasKey(CliArgKeys.ArgKeyFileId, CliArgKeys.ArgKeyFileIdShort))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyFileId} parameter was not found. Leaving this parameter empty.";
                Logger.Info(message);
                DisplayUtils.DisplayVerbose(message);
            }
            else
            {
                // Found.
                message = $"Found {CliArgKeys.ArgKeyFileId} parameter.";
                Logger.Info(message);
                DisplayUtils.DisplayVerbose(message);

                // Both key names are passed, matching the HasKey check above, so the value is read
                // under whichever spelling was found.
                var list = argContainer.GetValue(CliArgKeys.ArgKeyFileId, CliArgKeys.ArgKeyFileIdShort);

                // SingleOrDefault gives null for an empty list, the null-conditional gives null
                // for a null list, and two or more values make SingleOrDefault throw
                // InvalidOperationException, which is wrapped below into an ArgumentException.
                try
                {
                    // Expecting single value.
                    fileId = list?.SingleOrDefault();
                }
                catch (Exception ex)
                {
                    // Reported to Sentry with the original exception; the wrapping
                    // ArgumentException thrown below is then caught by the outer catch and
                    // reported a second time.
                    SentryLogger.CaptureException(ex);
                    message = $"The {CliArgKeys.ArgKeyFileId} parameter contains multiple space separated values. " +
                              "This is invalid. The values are: " +
                              $"{LogFormatter.ToLog(list)}";
                    Logger.Error(message, ex);
                    DisplayUsage(message);
                    throw new ArgumentException(message, ex);
                }

                // Validate.
                message = $"Found {CliArgKeys.ArgKeyFileId} parameter (value={fileId}).";
                Logger.Info(message);
                DisplayUtils.DisplayVerbose(message);

                // Blank or whitespace-only values count as not supplied, so a key given with an
                // empty value still yields null instead of an error.
                if (String.IsNullOrWhiteSpace(fileId))
                {
                    // Accept null or empty.
                    message = $"The {CliArgKeys.ArgKeyFileId} parameter was null or empty. Leaving this parameter empty.";
                    Logger.Info(message);
                    DisplayUtils.DisplayVerbose(message);
                }
                else
                {
                    // Validate length.
                    if (fileId.Length > 20)
                    {
                        // The limit counts raw characters with no trimming, so 20 characters pass
                        // and 21 fail, and any leading or trailing spaces count toward the total.
                        message = $"The {CliArgKeys.ArgKeyFileId} parameter cannot be longer than 20 characters.";
                        Logger.Error(message);
                        DisplayUsage(message);
                        throw new ArgumentException(message);
                    }

                    // Success.
                    result = fileId;
                    
                    // Done.
                    message = $"{CliArgKeys.ArgKeyFileId} parameter is set to {result}.";
                    Logger.Info(message);
                    DisplayUtils.DisplayVerbose(message);
                }
            }
            
            // Reached on every non-throwing path: null when the key was missing or its value
            // blank, otherwise the value exactly as given.
            return result;
        }
        catch (Exception ex)
        {
            // Catches the ArgumentExceptions raised above as well as any unexpected failure from
            // the ArgContainer or display calls; the bare throw keeps the original stack trace for
            // the caller.
            SentryLogger.CaptureException(ex);
            Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyFileId} parameter.", ex);
            throw;
        }
        finally
        {
            // Runs on every exit path, so a failed parse logs an End entry with a null result
            // after its error lines.
            Logger.Info("End: Result={0}", result);
        }
    }
    /// <summary>
    /// Implementation detail of the <see cref="ParseMerchantDescription"/> method.
    /// </summary>
    private static string? ParseMerchantDescriptionArg(ArgContainer argContainer)
    {
        // Assigned only after every check passes, so any thrown failure leaves it null for the
        // finally log.
        string? result = null;

        try
        {
            string message;

            // Unlike the file id, this parameter is required: a missing key is an immediate
            // ArgumentException, raised before any value is read.
            if (!argContainer.HasKey(CliArgKeys.ArgKeyMerchantDescription, CliArgKeys.ArgKeyMerchantDescriptionShort))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyMerchantDescription} parameter is required when using command line parameters in silent installation mode.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Found.
            message = $"Found {CliArgKeys.ArgKeyMerchantDescription} parameter.";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // Long and short names are both accepted, matching the HasKey check above.
            var list = argContainer.GetValue(CliArgKeys.ArgKeyMerchantDescription, CliArgKeys.ArgKeyMerchantDescriptionShort);

            string? merchantDescription;
            // SingleOrDefault gives null for an empty or null list, which the blank check below
            // then rejects, and throws when two or more values were passed.
            try
            {
                // Expecting single value.
                merchantDescription = list?.SingleOrDefault();
            }
            catch (Exception ex)
            {
                // Captured here and again by the outer catch once the wrapping ArgumentException
                // propagates.
                SentryLogger.CaptureException(ex);
                message = $"The {CliArgKeys.ArgKeyMerchantDescription} parameter contains multiple space separated values. " +
                          $"This is invalid. The values are: {LogFormatter.ToLog(list)}";
                Logger.Error(message, ex);
                DisplayUsage(message);
                throw new ArgumentException(message, ex);
            }

            // Validate.

            message = $"Found {CliArgKeys.ArgKeyMerchantDescription} parameter (value={merchantDescription}).";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // The key may be present without a value, so a null or whitespace value is rejected
            // here even though HasKey already succeeded.
            if (String.IsNullOrWhiteSpace(merchantDescription))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyMerchantDescription} parameter was either not found, or empty. This parameter is required.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Found.

            // Validate length.
            if (merchantDescription.Length > 50)
            {
                // The cap is 50 raw characters: exactly 50 passes, 51 fails, and surrounding
                // spaces are counted as given.
                message = $"The {CliArgKeys.ArgKeyMerchantDescription} parameter cannot be longer than 50 characters.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Success.
            result = merchantDescription;

            // Done.
            message = $"{CliArgKeys.ArgKeyMerchantDescription} parameter is set to {result}.";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            return result;
        }
        catch (Exception ex)
        {
            // Rethrows whatever arrived, including the ArgumentExceptions above, after a Sentry
            // capture and an info-level log entry carrying the exception.
            SentryLogger.CaptureException(ex);
            Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyMerchantDescription} parameter.", ex);
            throw;
        }
        finally
        {
            // Logs null when any check threw, since the result is assigned only on success.
            Logger.Info("End: Result={0}", result);
        }
    }
    /// <summary>
    /// Implementation detail of the <see cref="ParseLocation"/> method.
    /// </summary>
    private static string? ParseLocationArg(ArgContainer argContainer)
    {
        string? result = null;

        try
        {
            string message;

            // Required in the same way as the merchant description and held to the same
            // 50-character cap; the two methods differ only in key names and messages.
            if (!argContainer.HasKey(CliArgKeys.ArgKeyLocation, CliArgKeys.ArgKeyLocationShort))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyLocation} parameter is required when using command line parameters in silent installation mode.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Found.
            message = $"Found {CliArgKeys.ArgKeyLocation} parameter.";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // Read under both key names, as in the HasKey check.
            var list = argContainer.GetValue(CliArgKeys.ArgKeyLocation, CliArgKeys.ArgKeyLocationShort);

            string? location;
            // Two or more values under the key make SingleOrDefault throw; the resulting message
            // lists them as space separated values.
            try
            {
                // Expecting single value.
                location = list?.SingleOrDefault();
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex);
                message = $"The {CliArgKeys.ArgKeyLocation} parameter contains multiple space separated values. This is invalid. The values are: {LogFormatter.ToLog(list)}";
                Logger.Error(message, ex);
                DisplayUsage(message);
                throw new ArgumentException(message, ex);
            }

            // Validate.
            message = $"Found {CliArgKeys.ArgKeyLocation} parameter (value={location}).";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // A key given with no value reaches here as null and is rejected as a missing required
            // parameter.
            if (String.IsNullOrWhiteSpace(location))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyLocation} parameter was either not found, or empty. This parameter is required.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Found.

            // Validate length.
            if (location.Length > 50)
            {
                // Exactly 50 characters passes and 51 fails; no trimming is done first.
                message = $"The {CliArgKeys.ArgKeyLocation} parameter cannot be longer than 50 characters.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Success.
            result = location;

            // Done.
            message = $"{CliArgKeys.ArgKeyLocation} parameter is set to {result}.";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            return result;
        }
        catch (Exception ex)
        {
            // Also receives the ArgumentExceptions thrown above, so each of them is captured and
            // logged here before being rethrown unchanged.
            SentryLogger.CaptureException(ex);
            Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyLocation} parameter.", ex);
            throw;
        }
        finally
        {
            Logger.Info("End: Result={0}", result);
        }
    }
    /// <summary>
    /// Implementation detail of the <see cref="ParseLane"/> method.
    /// </summary>
    private static string? ParseLaneArg(ArgContainer argContainer)
    {
        // Null unless a non-blank lane of at most 50 characters is found.
        string? result = null;

        try
        {
            string message;
            string? lane;

            // Only the long key name is checked and read for the lane; no short form is passed
            // here, unlike the file id.
            if (!argContainer.HasKey(CliArgKeys.ArgKeyLane))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyLane} parameter was not found. Leaving this parameter empty.";
                Logger.Info(message);
                DisplayUtils.DisplayVerbose(message);
            }
            else
            {
                // Found.
                message = $"Found {CliArgKeys.ArgKeyLane} parameter.";
                Logger.Info(message);
                DisplayUtils.DisplayVerbose(message);

                // Read with the same single key as the HasKey check above.
                var list = argContainer.GetValue(CliArgKeys.ArgKeyLane);

                // More than one value makes SingleOrDefault throw, which is wrapped below into an
                // ArgumentException; an empty list gives null.
                try
                {
                    // Expecting single value.
                    lane = list?.SingleOrDefault();
                }
                catch (Exception ex)
                {
                    SentryLogger.CaptureException(ex);
                    message = $"The {CliArgKeys.ArgKeyLane} parameter contains multiple space separated values. " +
                              "This is invalid. The values are: " +
                              $"{LogFormatter.ToLog(list)}";
                    Logger.Error(message, ex);
                    DisplayUsage(message);
                    throw new ArgumentException(message, ex);
                }

                // Validate.
                message = $"Found {CliArgKeys.ArgKeyLane} parameter (value={lane}).";
                Logger.Info(message);
                DisplayUtils.DisplayVerbose(message);

                // As with the file id, a blank lane is treated as not supplied and the result
                // stays null without an error.
                if (String.IsNullOrWhiteSpace(lane))
                {
                    // Accept null or empty.
                    message = $"The {CliArgKeys.ArgKeyLane} parameter was null or empty. Leaving this parameter empty.";
                    Logger.Info(message);
                    DisplayUtils.DisplayVerbose(message);
                }
                else
                {
                    // Validate length.
                    if (lane.Length > 50)
                    {
                        // The cap is 50 characters counted without trimming, so 51 fails.
                        message = $"The {CliArgKeys.ArgKeyLane} parameter cannot be longer than 50 characters.";
                        Logger.Error(message);
                        DisplayUsage(message);
                        throw new ArgumentException(message);
                    }

                    // Success.
                    result = lane;

                    // Done.
                    message = $"{CliArgKeys.ArgKeyLane} parameter is set to {result}.";
                    Logger.Info(message);
                    DisplayUtils.DisplayVerbose(message);
                }
            }

            // Null when the key was missing or blank, otherwise the lane as given.
            return result;
        }
        catch (Exception ex)
        {
            SentryLogger.CaptureException(ex);
            Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyLane} parameter.", ex);
            throw;
        }
        finally
        {
            Logger.Info("End: Result={0}", result);
        }
    }
    /// <summary>
    /// Implementation detail of the <see cref="ParseSourceSerial"/> method.
    /// </summary>
    private static int ParseSourceSerialArg(ArgContainer argContainer)
    {
        // Stays 0 until a value parses, so a thrown failure logs 0 in the finally block.
        int result = default;

        try
        {
            // Starts as the found message and is replaced when the key is missing; in both cases
            // the method carries on instead of returning, so the same steps below run either way.
            string message = $"Found {CliArgKeys.ArgKeySourceSerial} parameter.";

            if (!argContainer.HasKey(CliArgKeys.ArgKeySourceSerial, CliArgKeys.ArgKeySourceSerialShort))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeySourceSerial} parameter is was not found, will be set to 0";
            }

            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // Called even when HasKey was false; if it yields a null or empty list, the fallback
            // below supplies "0".
            var list = argContainer.GetValue(CliArgKeys.ArgKeySourceSerial, CliArgKeys.ArgKeySourceSerialShort);

            string sourceSerial;
            // The fallback to "0" applies only when no value came back; a single value that is
            // itself empty is kept and fails the blank check below.
            try
            {
                // Expecting single value.
                sourceSerial = list?.SingleOrDefault() ?? "0";
            }
            catch (Exception ex)
            {
                // Two or more values end here and are rethrown as an ArgumentException naming all
                // of them.
                SentryLogger.CaptureException(ex);
                message = $"The {CliArgKeys.ArgKeySourceSerial} parameter contains multiple space separated values. " +
                          "This is invalid. The values are: " +
                          $"{LogFormatter.ToLog(list)}";
                Logger.Error(message, ex);
                DisplayUsage(message);
                throw new ArgumentException(message, ex);
            }

            // Validate.
            message = $"Found {CliArgKeys.ArgKeySourceSerial} parameter (value={sourceSerial}).";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // Only reachable with a blank single value such as an empty or all-space string, since
            // a missing value was already replaced by "0".
            if (String.IsNullOrWhiteSpace(sourceSerial))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeySourceSerial} parameter was either not found, or empty. This parameter is required.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Found.

            // Validate length.
            if (sourceSerial.Length > 8)
            {
                // Eight characters keep any digit string inside Int32 range: 99999999 fits, so
                // TryParse below fails only on non-numeric text, never on overflow.
                message = $"The {CliArgKeys.ArgKeySourceSerial} parameter cannot be longer than 8 characters.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Validate we can parse it.
            if (!Int32.TryParse(sourceSerial, out var iSourceSerial))
            {
                // TryParse uses the default integer style, so a leading sign and surrounding
                // whitespace are allowed: "-5" yields -5 while "12a" is rejected here.
                message = $"The {CliArgKeys.ArgKeySourceSerial} parameter must be an integer value.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Success.
            result = iSourceSerial;

            // Done.
            message = $"{CliArgKeys.ArgKeySourceSerial} parameter is set to {result}.";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // Returns 0 for a missing key and the parsed number otherwise.
            return result;
        }
        catch (Exception ex)
        {
            SentryLogger.CaptureException(ex);
            Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeySourceSerial} parameter.", ex);
            throw;
        }
        finally
        {
            Logger.Info("End: Result={0}", result);
        }
    }

    /// <summary>
    /// Implementation detail of the <see cref="ParseDeviceApiTid"/> method.
    /// </summary>
    private static string? ParseDeviceApiTidArg(ArgContainer argContainer)
    {
        // Null unless the value passes presence, length and character checks.
        string? result = null;

        try
        {
            string message;

            // Required: a missing key throws before GetValue is called.
            if (!argContainer.HasKey(CliArgKeys.ArgKeyDeviceApiTid, CliArgKeys.ArgKeyDeviceApiTidShort))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyDeviceApiTid} parameter is required when using command line parameters in silent installation mode.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Found.
            message = $"Found {CliArgKeys.ArgKeyDeviceApiTid} parameter.";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            var list = argContainer.GetValue(CliArgKeys.ArgKeyDeviceApiTid, CliArgKeys.ArgKeyDeviceApiTidShort);

            string? deviceApiTid;
            // The same single-value rule as the other parameters; more than one value throws and
            // is wrapped as an ArgumentException below.
            try
            {
                // Expecting single value.
                deviceApiTid = list?.SingleOrDefault();
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex);
                message = $"The {CliArgKeys.ArgKeyDeviceApiTid} parameter contains multiple space separated values. " +
                          "This is invalid. The values are: " +
                          $"{LogFormatter.ToLog(list)}";
                Logger.Error(message, ex);
                DisplayUsage(message);
                throw new ArgumentException(message, ex);
            }

            // Validate.
            message = $"Found {CliArgKeys.ArgKeyDeviceApiTid} parameter (value={deviceApiTid}).";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // Null from an empty list and whitespace-only values both fail here as a missing
            // required value.
            if (String.IsNullOrWhiteSpace(deviceApiTid))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyDeviceApiTid} parameter was either not found, or empty. This parameter is required.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Found.

            // Validate length.
            if (deviceApiTid.Length > 32)
            {
                // Up to 32 characters are accepted; length is checked before content, so an
                // over-long value reports its length even if it also has bad characters.
                message = $"The {CliArgKeys.ArgKeyDeviceApiTid} parameter cannot be longer than 32 characters.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Validate it's Alphanumeric.
            if (!IsAlphanumeric(deviceApiTid))
            {
                // IsAlphanumeric is reached only with a non-blank value, so "AB12" passes while
                // "AB-12" or "AB_12" fails here.
                message = $"The {CliArgKeys.ArgKeyDeviceApiTid} parameter must be an alphanumeric value.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }
            
            // Success.
            result = deviceApiTid;

            // Done.
            message = $"{CliArgKeys.ArgKeyDeviceApiTid} parameter is set to {result}.";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // The returned value has passed presence, blankness, length and ASCII letter-or-digit
            // checks.
            return result;
        }
        catch (Exception ex)
        {
            SentryLogger.CaptureException(ex);
            Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyDeviceApiTid} parameter.", ex);
            throw;
        }
        finally
        {
            Logger.Info("End: Result={0}", result);
        }
    }

    /// <summary>
    /// Implementation detail of the <see cref="ParseDeviceComPort"/> method.
    /// </summary>
    private static int ParseDeviceComPortArg(ArgContainer argContainer)
    {
        // A missing key returns 0, the default kept here.
        int result = default;

        try
        {
            string message;

            // Optional: a missing key logs and returns 0 without reading any value.
            if (!argContainer.HasKey(CliArgKeys.ArgKeyDeviceComPort, CliArgKeys.ArgKeyDeviceComPortShort))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyDeviceComPort} parameter was not found. Leaving this parameter empty.";
                Logger.Info(message);
                DisplayUtils.DisplayVerbose(message);
            }
            else
            {
                // Found.
                message = $"Found {CliArgKeys.ArgKeyDeviceComPort} parameter.";
                Logger.Info(message);
                DisplayUtils.DisplayVerbose(message);

                var list = argContainer.GetValue(CliArgKeys.ArgKeyDeviceComPort, CliArgKeys.ArgKeyDeviceComPortShort);

                // Holds null when the list is null or empty; that null skips the length check but
                // fails TryParse below.
                string? deviceComPort;

                // Two or more values make SingleOrDefault throw, rethrown below as an
                // ArgumentException.
                try
                {
                    // Expecting single value.
                    deviceComPort = list?.SingleOrDefault();
                }
                catch (Exception ex)
                {
                    SentryLogger.CaptureException(ex);
                    message = $"The {CliArgKeys.ArgKeyDeviceComPort} parameter contains multiple space separated values. " +
                              "This is invalid. The values are: " +
                              $"{LogFormatter.ToLog(list)}";
                    Logger.Error(message, ex);
                    DisplayUsage(message);
                    throw new ArgumentException(message, ex);
                }

                // Validate.
                message = $"Found {CliArgKeys.ArgKeyDeviceComPort} parameter (value={deviceComPort}).";
                Logger.Info(message);
                DisplayUtils.DisplayVerbose(message);

                // The null-conditional makes this comparison false for null, skipping the check;
                // two characters allow values such as "7", "12" or "-1".
                if (deviceComPort?.Length > 2)
                {
                    message = $"The {CliArgKeys.ArgKeyDeviceComPort} parameter cannot be longer than 2 characters.";
                    Logger.Error(message);
                    DisplayUsage(message);
                    throw new ArgumentException(message);
                }

                // Validate we can parse it.
                if (!Int32.TryParse(deviceComPort, out var iDeviceComPort))
                {
                    // TryParse returns false for null or empty input, so a key present without a
                    // value ends here; with the two-character cap the accepted numbers run from -9
                    // to 99.
                    message = $"The {CliArgKeys.ArgKeyDeviceComPort} parameter must be an integer value.";
                    Logger.Error(message);
                    DisplayUsage(message);
                    throw new ArgumentException(message);
                }

                // Success.
                result = iDeviceComPort;

                // Done.
                message = $"{CliArgKeys.ArgKeyDeviceComPort} parameter is set to {result}.";
                Logger.Info(message);
                DisplayUtils.DisplayVerbose(message);
            }

            // 0 when the key was missing, otherwise the parsed port number.
            return result;
        }
        catch (Exception ex)
        {
            SentryLogger.CaptureException(ex);
            Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyDeviceComPort} parameter.", ex);
            throw;
        }
        finally
        {
            Logger.Info("End: Result={0}", result);
        }
    }

    /// <summary>
    /// Implementation detail of the <see cref="ParseUpgradeAgent"/> method.
    /// </summary>
    private static bool ParseUpgradeAgentArg(ArgContainer argContainer)
    {
        // False unless the key is present.
        bool result = default;

        try
        {
            string message;

            // Only presence matters and only the long key name is checked; no value is read, so
            // the key alone sets the result to true whatever follows it.
            if (!argContainer.HasKey(CliArgKeys.ArgKeyUpgradeAgent))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyUpgradeAgent} parameter was not found. Leaving this parameter set to false.";
                Logger.Info(message);
                DisplayUtils.DisplayVerbose(message);
            }
            else
            {
                // Found.
                message = $"Found {CliArgKeys.ArgKeyUpgradeAgent} parameter.";
                Logger.Info(message);
                DisplayUtils.DisplayVerbose(message);

                // Inform True.
                result = true; 
            }

            // True when the key was present, false otherwise; nothing in this method throws
            // ArgumentException.
            return result;
        }
        catch (Exception ex)
        {
            // Catches failures from HasKey or the logging and display calls, reports them and
            // rethrows.
            SentryLogger.CaptureException(ex);
            Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyUpgradeAgent} parameter.", ex);
            throw;
        }
        finally
        {
            Logger.Info("End: Result={0}", result);
        }
    }

    /// <summary>
    /// Implementation detail of the <see cref="ParseAgentDownloadUri"/> method.
    /// </summary>
    private static string? ParseAgentDownloadUriArg(ArgContainer argContainer)
    {
        // Null unless a non-blank single value is found.
        string? result = null;

        try
        {
            string message;

            // Required and checked under the long key name only; a missing key throws at once.
            if (!argContainer.HasKey(CliArgKeys.ArgKeyAgentDownloadUri))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyAgentDownloadUri} parameter is required when using command line parameters in upgrade agent mode.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Found.
            message = $"Found {CliArgKeys.ArgKeyAgentDownloadUri} parameter.";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // Read with the same single key as the HasKey check.
            var list = argContainer.GetValue(CliArgKeys.ArgKeyAgentDownloadUri);

            string? agentDownloadUri;
 
            // More than one value makes SingleOrDefault throw; an empty or null list gives null,
            // rejected by the blank check below.
            try
            {
                // Expecting single value.
                agentDownloadUri = list?.SingleOrDefault();
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex);
                message = $"The {CliArgKeys.ArgKeyAgentDownloadUri} parameter contains multiple space separated values. " +
                          "This is invalid. The values are: " +
                          $"{LogFormatter.ToLog(list)}";
                Logger.Error(message, ex);
                DisplayUsage(message);
                throw new ArgumentException(message, ex);
            }

            // Validate.
            message = $"Found {CliArgKeys.ArgKeyAgentDownloadUri} parameter (value={agentDownloadUri}).";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // Only blankness is checked; any other single value is accepted as given, with no
            // length or format limit in this method.
            if (String.IsNullOrWhiteSpace(agentDownloadUri))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyAgentDownloadUri} parameter was either not found, or empty. " +
                          $"This parameter is required.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Success.
            result = agentDownloadUri;

            // Done.
            message = $"{CliArgKeys.ArgKeyAgentDownloadUri} parameter is set to {result}.";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // The value as given, already known to be non-blank.
            return result;
        }
        catch (Exception ex)
        {
            SentryLogger.CaptureException(ex);
            Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyAgentDownloadUri} parameter.", ex);
            throw;
        }
        finally
        {
            Logger.Info("End: Result={0}", result);
        }
    }

    /// <summary>
    /// Implementation detail of the <see cref="ParseAgentInstallLocation"/> method.
    /// </summary>
    private static string? ParseAgentInstallLocation(ArgContainer argContainer)
    {
        // Null unless a non-blank single value is found.
        string? result = null;

        try
        {
            string message;

            // Follows the download URI rules: long key name only, required, a single value,
            // non-blank, no length limit.
            if (!argContainer.HasKey(CliArgKeys.ArgKeyAgentInstallLocation))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyAgentInstallLocation} parameter is required when using command line parameters in upgrade agent mode.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Found.
            message = $"Found {CliArgKeys.ArgKeyAgentInstallLocation} parameter.";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // Read with the same single key as the HasKey check.
            var list = argContainer.GetValue(CliArgKeys.ArgKeyAgentInstallLocation);

            string? agentInstallLocation;

            // Two or more values throw and are wrapped below; an empty or null list gives null.
            try
            {
                // Expecting single value.
                agentInstallLocation = list?.SingleOrDefault();
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex);
                message = $"The {CliArgKeys.ArgKeyAgentInstallLocation} parameter contains multiple space separated values. " +
                          "This is invalid. The values are: " +
                          $"{LogFormatter.ToLog(list)}";
                Logger.Error(message, ex);
                DisplayUsage(message);
                throw new ArgumentException(message, ex);
            }

            // Validate.
            message = $"Found {CliArgKeys.ArgKeyAgentInstallLocation} parameter (value={agentInstallLocation}).";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            // Whitespace-only values fail here; any other value is returned untrimmed.
            if (String.IsNullOrWhiteSpace(agentInstallLocation))
            {
                // Not found.
                message = $"The {CliArgKeys.ArgKeyAgentInstallLocation} parameter was either not found, or empty. " +
                          "This parameter is required.";
                Logger.Error(message);
                DisplayUsage(message);
                throw new ArgumentException(message);
            }

            // Success.
            result = agentInstallLocation;

            // Done.
            message = $"{CliArgKeys.ArgKeyAgentInstallLocation} parameter is set to {result}.";
            Logger.Info(message);
            DisplayUtils.DisplayVerbose(message);

            return result;
        }
        catch (Exception ex)
        {
            // Receives the ArgumentExceptions thrown above as well, so each one is captured,
            // logged and rethrown unchanged.
            SentryLogger.CaptureException(ex);
            Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyAgentInstallLocation} parameter.", ex);
            throw;
        }
        finally
        {
            // Logs null whenever a check threw, since the result is set only on success.
            Logger.Info("End: Result={0}", result);
        }
    }

    /// <summary>
    /// True when the value holds only ASCII letters and digits.
    /// </summary>
    private static bool IsAlphanumeric(string value)
    {
        // Compares against ASCII ranges rather than Unicode categories, so "Ab9" passes while
        // accented letters such as "é" or non-ASCII digits fail; an empty string returns true
        // because All finds no failing character.
        return value.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'));
    }
    #endregion
}
