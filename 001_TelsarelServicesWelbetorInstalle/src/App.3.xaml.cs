/*
 * The partial App class holds static helpers that read installer command-line values out of an
 * ArgContainer and turn them into typed values: a credential (a GUID access token or an agent
 * username and password), a business entity id integer, a machine permanent id GUID and a task id
 * integer. Each helper runs the same path: check that the key is present, take its single value,
 * validate and parse it, then log and show verbose progress at each step. Validation failures are
 * logged, shown through DisplayUsage and thrown as ArgumentException. An outer catch records every
 * exception with CaptureException and rethrows it, and a finally block logs the end result. The
 * helpers share no state, so they can be called in any order.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Reflection;
using Telsarel.Services.Welbetor.Installer;
using Telsarel.ConsoleApps;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Fortress.Libraries;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Static Methods

        /// <summary>
        /// Parses the credential command line args
        /// </summary>
        /// <param name="argContainer">The container of command line args</param>
        /// <returns>The access token, or the agent username and password</returns>
        private static (Guid?, string, string) ParseCredentialArgs(ArgContainer argContainer)
        {

            // Starts as Guid.Empty so the finally block logs "none" unless a token was parsed. The
            // username and password path never sets it, so that success also logs "none".
            var accessToken = Guid.Empty;

            try
            {
                // These three presence checks choose the branch below. Only presence is tested
                // here; the values are read and validated later.
                var hasAccessToken = argContainer.HasKey(CliArgKeys.ArgKeyAccessToken);
                string msg;
                var hasAgentUserName = argContainer.HasKey(CliArgKeys.ArgKeyAgentUserName);
                var hasAgentPassword = argContainer.HasKey(CliArgKeys.ArgKeyAgentPassword);

                //if the agent credenentials are missing then we bail
                if (!hasAccessToken && !hasAgentUserName && !hasAgentPassword)
                {
                    // Reached only when none of the three credential keys is present, for example
                    // when the arguments carry only a task id.
                    msg = $"Credentials are required when using command line parameters in upgrade agent mode.";
                    Logger.Error(msg);
                    DisplayUsage(msg);
                    throw new ArgumentException(msg);
                }

                // An access token takes precedence. When it is present, the username and password
                // keys are ignored even if they are also supplied.
                if (hasAccessToken)
                {
                    msg = $"Found {CliArgKeys.ArgKeyAccessToken} parameter.";
                    Logger.Info(msg);
                    DisplayUtils.DisplayVerbose(msg);

                    string accessTokenStr;
                    var argValues = argContainer.GetValue(CliArgKeys.ArgKeyAccessToken);
                    try
                    {
                        // SingleOrDefault returns null for an empty value list and throws when the
                        // key has more than one value, which the catch below reports. A null list
                        // also gives null through the ?. operator, and that null then fails
                        // Guid.TryParse.
                        accessTokenStr = argValues?.SingleOrDefault();
                    }
                    catch (Exception inner)
                    {
                        msg = $"The {CliArgKeys.ArgKeyAccessToken} parameter for agent upgrade operation contains multiple space separated values. " +
                                $"This is invalid. The number of values is: {argValues?.Count}";
                        Logger.Error(msg, inner);
                        DisplayUsage(msg);
                        new ArgumentException(msg, inner).CaptureException();
                        throw new ArgumentException(msg, inner);
                    }
                    
                    // The token value is masked as *** in the log and on screen, unlike the ids
                    // parsed further down.
                    msg = $"Found {CliArgKeys.ArgKeyAccessToken} parameter (value=***).";
                    Logger.Info(msg);
                    DisplayUtils.DisplayVerbose(msg);

                    // A value such as "abc", or a null from a key without a value, fails here.
                    // Guid.TryParse also accepts forms such as braced or unhyphenated GUIDs.
                    if (!Guid.TryParse(accessTokenStr, out accessToken))
                    {
                        msg = $"The {CliArgKeys.ArgKeyAccessToken} parameter for agent upgrade operation must be a valid GUID.";
                        Logger.Error(msg);
                        DisplayUsage(msg);
                        new ArgumentException(msg).CaptureException();
                        throw new ArgumentException(msg);
                    }

                    msg = $"{CliArgKeys.ArgKeyAccessToken} parameter is set.";
                    Logger.Info(msg);
                    DisplayUtils.DisplayVerbose(msg);

                    // The token is returned with null username and password. Callers tell the two
                    // credential forms apart by which tuple slot is set.
                    return (accessToken, null, null);
                }

                // Both keys are required together. Supplying only one of them falls through to the
                // error at the end of the try block.
                if (hasAgentUserName && hasAgentPassword)
                {
                    msg = $"Found {CliArgKeys.ArgKeyAgentUserName} and {CliArgKeys.ArgKeyAgentPassword} parameters.";
                    Logger.Info(msg);
                    DisplayUtils.DisplayVerbose(msg);

                    // No inner try guards this call. When the key has several values,
                    // SingleOrDefault throws InvalidOperationException straight to the outer
                    // catch, without a DisplayUsage message.
                    var agentUsername = argContainer.GetValue(CliArgKeys.ArgKeyAgentUserName)?.SingleOrDefault();

                    var agentPassword = argContainer.GetValue(CliArgKeys.ArgKeyAgentPassword)?.SingleOrDefault();

                    // Only the username is validated. The password is passed on as read and may be
                    // null or empty.
                    if (string.IsNullOrWhiteSpace(agentUsername))
                    {
                        msg = "Username for upgrade agent operation is null or whitespace";
                        Logger.Error(msg);
                        DisplayUsage(msg);
                        new ArgumentException(msg).CaptureException();
                        throw new ArgumentException(msg);
                    }

                    //don't log the password.
                    msg = $"Successfully parsed username ({agentUsername}) and password";
                    Logger.Info(msg);
                    DisplayUtils.DisplayVerbose(msg);

                    return (null, agentUsername, agentPassword);
                }

                // Reached when no token is given and exactly one of the username and password keys
                // is present.
                msg = "Username or password was not provided. Credentials are required when using command line parameters in upgrade agent mode.";
                Logger.Error(msg);
                DisplayUsage(msg);
                throw new ArgumentException(msg);
            }
            catch (Exception ex)
            {
                // Catches the ArgumentExceptions thrown above as well as any error from the
                // container calls. It logs them at Info level and rethrows with throw, which keeps
                // the original stack trace.
                ex.CaptureException();
                Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyAccessToken} parameter.", ex);
                throw;
            }
            finally
            {
                // Runs on both success and failure. A parsed token is always logged as *** and
                // never in clear text.
                Logger.Info("End: Result={0}", accessToken == Guid.Empty ? "none" : "***");
            }

        }

        /// <summary>
        /// Parses the business entity id command line args
        /// </summary>
        /// <param name="argContainer">The container of command line args</param>
        /// <returns>The business entity id</returns>
        private static int ParseBusinessEntityIdArg(ArgContainer argContainer)
        {
            // Stays 0 if parsing never succeeds. int.TryParse also writes 0 into it on failure, so
            // the finally block logs 0 in every error case.
            var businessEntityId = 0;

            try
            {
                string msg;

                // A missing key is rejected before any value is read, so GetValue is only called
                // for keys that exist.
                if (!argContainer.HasKey(CliArgKeys.ArgKeyBusinessEntityId))
                {
                    msg = $"The {CliArgKeys.ArgKeyBusinessEntityId} parameter is required when using command line parameters in silent installation mode.";
                    Logger.Error(msg);
                    DisplayUsage(msg);
                    throw new ArgumentException(msg);
                }

                msg = $"Found {CliArgKeys.ArgKeyBusinessEntityId} parameter.";
                Logger.Info(msg);
                DisplayUtils.DisplayVerbose(msg);

                string businessEntityIdStr;
                var businessEntityIdStrArgValues = argContainer.GetValue(CliArgKeys.ArgKeyBusinessEntityId);
                try
                {
                    // Null comes from an empty or null value list and is caught by the whitespace
                    // check below. Two values, such as "12 34", make SingleOrDefault throw, and
                    // the catch reports this as multiple values.
                    businessEntityIdStr = businessEntityIdStrArgValues?.SingleOrDefault();
                }
                catch (Exception inner)
                {
                    inner.CaptureException();
                    msg = $"The {CliArgKeys.ArgKeyBusinessEntityId} parameter contains multiple space separated values. " +
                          $"This is invalid. The values are: {businessEntityIdStrArgValues.ToLog()}";
                    Logger.Error(msg, inner);
                    DisplayUsage(msg);
                    throw new ArgumentException(msg, inner);
                }

                // Unlike the access token, this value is printed in clear text.
                msg = $"Found {CliArgKeys.ArgKeyBusinessEntityId} parameter (value={businessEntityIdStr}).";
                Logger.Info(msg);
                DisplayUtils.DisplayVerbose(msg);

                // Gives a more specific message than the integer check below for a null, empty or
                // whitespace-only value.
                if (string.IsNullOrWhiteSpace(businessEntityIdStr))
                {
                    msg = $"The {CliArgKeys.ArgKeyBusinessEntityId} parameter was either not found, or empty. This parameter is required.";
                    Logger.Error(msg);
                    DisplayUsage(msg);
                    throw new ArgumentException(msg);
                }

                // int.TryParse with default settings accepts "42", " 42 " and "-5". It rejects
                // "4.2", "abc" and "99999999999", which overflows Int32. A negative id therefore
                // passes this check.
                if (!int.TryParse(businessEntityIdStr, out businessEntityId))
                {
                    msg = $"The {CliArgKeys.ArgKeyBusinessEntityId} parameter must be an integer value.";
                    Logger.Error(msg);
                    DisplayUsage(msg);
                    throw new ArgumentException(msg);
                }

                msg = $"{CliArgKeys.ArgKeyBusinessEntityId} parameter is set to {businessEntityId}.";
                Logger.Info(msg);
                DisplayUtils.DisplayVerbose(msg);

                return businessEntityId;
            }
            catch (Exception ex)
            {
                ex.CaptureException();
                Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyBusinessEntityId} parameter.", ex);
                throw;
            }
            finally
            {
                // Logs the parsed id on success, or 0 when any step before the parse failed.
                Logger.Info("End: Result={0}", businessEntityId);
            }

        }

        /// <summary>
        /// Parses the machine permanent id command line args
        /// </summary>
        /// <param name="argContainer">The container of command line args</param>
        /// <returns>The machine permanent id</returns>
        private static Guid ParseMachinePermanentIdArg(ArgContainer argContainer)
        {
            // Stays Guid.Empty on any failure, and that is the value the finally block then logs.
            var machinePermanentId = Guid.Empty;

            try
            {
                string msg;

                // Unlike the credentials, this id has no alternative key, so its absence is always
                // an error.
                if (!argContainer.HasKey(CliArgKeys.ArgKeyMachinePermanentId))
                {
                    msg = $"The {CliArgKeys.ArgKeyMachinePermanentId} parameter is required when using command line parameters in upgrade agent mode.";
                    Logger.Error(msg);
                    DisplayUsage(msg);
                    throw new ArgumentException(msg);
                }

                msg = $"Found {CliArgKeys.ArgKeyMachinePermanentId} parameter.";
                Logger.Info(msg);
                DisplayUtils.DisplayVerbose(msg);

                string machinePermanentIdStr;
                var machinePermanentIdStrArgValues = argContainer.GetValue(CliArgKeys.ArgKeyMachinePermanentId);
                try
                {
                    // As in the other parsers, more than one value throws here and is reported by
                    // the catch below.
                    machinePermanentIdStr = machinePermanentIdStrArgValues?.SingleOrDefault();
                }
                catch (Exception inner)
                {
                    inner.CaptureException();
                    msg = $"The {CliArgKeys.ArgKeyMachinePermanentId} parameter contains multiple space separated values. " +
                          $"This is invalid. The values are: {machinePermanentIdStrArgValues.ToLog()}";
                    Logger.Error(msg, inner);
                    DisplayUsage(msg);
                    throw new ArgumentException(msg, inner);
                }

                // No whitespace check follows, so a null or blank value reaches Guid.TryParse,
                // fails there and gets the "must be a valid GUID" message.
                msg = $"Found {CliArgKeys.ArgKeyMachinePermanentId} parameter (value={machinePermanentIdStr}).";
                Logger.Info(msg);
                DisplayUtils.DisplayVerbose(msg);

                if (!Guid.TryParse(machinePermanentIdStr, out machinePermanentId))
                {
                    msg = $"The {CliArgKeys.ArgKeyMachinePermanentId} parameter must be a valid GUID.";
                    Logger.Error(msg);
                    DisplayUsage(msg);
                    throw new ArgumentException(msg);
                }

                msg = $"{CliArgKeys.ArgKeyMachinePermanentId} parameter is set to {machinePermanentId}.";
                Logger.Info(msg);
                DisplayUtils.DisplayVerbose(msg);

                return machinePermanentId;
            }
            catch (Exception ex)
            {
                ex.CaptureException();
                Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyMachinePermanentId} parameter.", ex);
                throw;
            }
            finally
            {
                // Runs whether the method returned or threw, so the end result is logged on every
                // path.
                Logger.Info("End: Result={0}", machinePermanentId);
            }

        }

        /// <summary>
        /// Parses the task id command line args
        /// </summary>
        /// <param name="argContainer">The container of command line args</param>
        /// <returns>the task id</returns>
        private static int ParseTaskIdArg(ArgContainer argContainer)
        {
            // Follows the same steps as the business entity id parser, and it also leaves 0 in
            // place on failure.
            var taskId = 0;

            try
            {
                string msg;

                if (!argContainer.HasKey(CliArgKeys.ArgKeyTaskId))
                {
                    msg = $"The {CliArgKeys.ArgKeyTaskId} parameter is required when using command line parameters in silent installation mode.";
                    Logger.Error(msg);
                    DisplayUsage(msg);
                    throw new ArgumentException(msg);
                }

                msg = $"Found {CliArgKeys.ArgKeyTaskId} parameter.";
                Logger.Info(msg);
                DisplayUtils.DisplayVerbose(msg);

                string taskIdStr;
                var taskIdArgValues = argContainer.GetValue(CliArgKeys.ArgKeyTaskId);
                try
                {
                    // A single value is required. Null from an empty list is handled by the
                    // whitespace check below.
                    taskIdStr = taskIdArgValues?.SingleOrDefault();
                }
                catch (Exception inner)
                {
                    inner.CaptureException();
                    msg = $"The {CliArgKeys.ArgKeyTaskId} parameter contains multiple space separated values. " +
                          $"This is invalid. The values are: {taskIdArgValues.ToLog()}";
                    Logger.Error(msg, inner);
                    DisplayUsage(msg);
                    throw new ArgumentException(msg, inner);
                }

                msg = $"Found {CliArgKeys.ArgKeyTaskId} parameter (value={taskIdStr}).";
                Logger.Info(msg);
                DisplayUtils.DisplayVerbose(msg);

                // Reports missing or blank values separately from non-numeric ones.
                if (string.IsNullOrWhiteSpace(taskIdStr))
                {
                    msg = $"The {CliArgKeys.ArgKeyTaskId} parameter was either not found, or empty. This parameter is required.";
                    Logger.Error(msg);
                    DisplayUsage(msg);
                    throw new ArgumentException(msg);
                }

                // Same Int32 rules as for the business entity id: "7" parses, while "7a" or a
                // value beyond Int32.MaxValue fails and throws.
                if (!int.TryParse(taskIdStr, out taskId))
                {
                    msg = $"The {CliArgKeys.ArgKeyTaskId} parameter must be an integer value.";
                    Logger.Error(msg);
                    DisplayUsage(msg);
                    throw new ArgumentException(msg);
                }

                msg = $"{CliArgKeys.ArgKeyTaskId} parameter is set to {taskId}.";
                Logger.Info(msg);
                DisplayUtils.DisplayVerbose(msg);

                return taskId;
            }
            catch (Exception ex)
            {
                ex.CaptureException();
                Logger.Info($"An error has occurred parsing the {CliArgKeys.ArgKeyTaskId} parameter.", ex);
                throw;
            }
            finally
            {
                // The finally block logs 0 if the task id was never parsed.
                Logger.Info("End: Result={0}", taskId);
            }

        }

        #endregion
    }
}
