/*
 * Wraps the core platform's REST endpoints for the installer. Each public method validates its
 * arguments and appends fixed path segments to a configured base URL. It then calls the shared
 * RestClient, usually with CurrentAccessToken and the V2 envelope headers, and returns the
 * deserialized entity. Messages go to the console, the static Logger and the optional
 * InstallLogger. On failure, methods report to Sentry, log a warning and rethrow, so callers see
 * the original exception. The two update methods read an entity with GET, change fields on it, and
 * PUT the whole object back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telsarel.ConsoleApps;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Libraries.Arguments;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Rest;
using Telsarel.Libraries.Web;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Aws;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;
using ComponentProfile = Telsarel.Services.Welbetor.Libraries.Entities.ComponentProfile;
using Task = Telsarel.Services.Welbetor.Libraries.Entities.Task;

namespace Telsarel.Services.Welbetor.Installer
{
    /// <summary>
    /// The runtime API implementation (WelbetorRuntimeApi) encapsulates most of the communication with the core platform so that it
    /// can be used mostly as-is by the other agent projects.
    /// The functions implemented here exist to communicate with the core platform outside the context of the runtime agent (which
    /// has other performance, failover, and security considerations to manage).
    /// </summary>
    public class CoreRuntimeApi : RuntimeApi, ICoreRuntimeApi
    {
        /// <summary>
        /// Static logger shared by every instance and named after the declaring type found through
        /// reflection. It receives the Begin/End trace lines, which InstallLogger never gets.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Base URL for installations, component profiles, signing keys, AWS keys, machines and
        /// tasks. Each request path is appended to it with MergeRelativeUrlPaths.
        /// </summary>
        public readonly string WelbetorApiUrl;
        /// <summary>
        /// Read only by GetBusinessEntitySummary, so summaries come from a different host or path
        /// root than the rest of the calls.
        /// </summary>
        public readonly string SecurityApiUrl;
        /// <summary>
        /// Read only by GetFileSignature, whose request goes through its own lambda client instead
        /// of RestClient.
        /// </summary>
        private readonly string FileSignatureApiUrl;

        /// <summary>
        /// Client used by every request except GetFileSignature. The first constructor creates a
        /// default instance, and the second constructor replaces it with the caller's, so another
        /// implementation can be supplied.
        /// </summary>
        internal readonly IShift4RestApiBase RestClient;

        /// <summary>
        /// Optional second log sink. Every write to it goes through the null-conditional operator,
        /// so leaving it null only drops those entries and never throws.
        /// </summary>
        private ILog InstallLogger { get; }

        // API paths
        public const string BusinessEntitySubPath = "businessentities";

        /// <summary>
        /// Path segments joined after a base URL. BusinessEntitySubPath followed by an ID prefixes
        /// the entity-scoped routes, for example businessentities/12/machines/{id}/tasks.
        /// </summary>
        public const string BusinessEntitySummariesEndpoint = "businessentitysummaries";
        public const string InstallationsEndpoint = "installations";
        public const string ComponentProfilesEndpoint = "componentprofiles";
        /// <summary>
        /// A query-string key rather than a path segment; only GetInstallation(string) adds it.
        /// </summary>
        public const string VerificationIdParamName = "verificationid";
        public const string AwsApiKeysEndpoint = "awsapikeys";
        public const string MachinesEndpoint = "machines";
        public const string TasksEndpoint = "tasks";
        public const string TaskStatusFilter = "taskstatus";

        // V2 API return object names

        public const string BusinessEntitySummariesReturnObjectName = "businessEntitySummary";
        /// <summary>
        /// Passed as the return-object-name argument of the matching RestClient call.
        /// GetSigningKeys passes null there instead.
        /// </summary>
        public const string InstallationsReturnObjectName = "installation";
        public const string ComponentProfilesReturnObjectName = "componentProfile";
        /// <summary>
        /// The AWS key endpoint is read as a list of plain strings, so its name is "string" rather
        /// than an entity name.
        /// </summary>
        public const string AwsApiKeysReturnObjectName = "string";
        public const string TaskReturnObjectName = "task";
        public const string MachineReturnObjectName = "machine";

        /// <summary>
        /// Builds an API client with URL for API endpoints.
        /// NOTE: Should only be used by the actual API client object instantiated by DPAPI or a 3rd party component that added a new instance of this object to DPAPI. 
        /// </summary>
        /// <param name="ssoApiUrl">SSO API URL.</param>
        /// <param name="welbetorApiUrl">Welbetor API URL</param>
        /// <param name="securityApiUrl">Security type API URL </param>
        /// <param name="fileSignatureApiUrl">API URL for lambda function that returns the signature of a file's hash.</param>
        /// <param name="installLogger">(Optional) Welbetor logger.</param>
        public CoreRuntimeApi(string ssoApiUrl, string welbetorApiUrl, string securityApiUrl, string fileSignatureApiUrl, ILog installLogger = null) : base(ssoApiUrl)
        {
            // Default client. The second constructor chains here and then overwrites this, so
            // RestClient ends up as whichever client the caller supplied.
            RestClient = new Shift4RestApiBase();
            WelbetorApiUrl = welbetorApiUrl;
            SecurityApiUrl = securityApiUrl;
            InstallLogger = installLogger;
            FileSignatureApiUrl = fileSignatureApiUrl;
        }

        /// <summary>
        /// Builds an API client with URL for API endpoints and custom REST client.
        /// NOTE: Should only be used by the actual API client object instantiated by DPAPI or a 3rd party component that added a new instance of this object to DPAPI. 
        /// </summary>
        /// <param name="restClient">Rest client to be used in the Runtime API.</param>
        /// <param name="ssoApiUrl">SSO API URL.</param>
        /// <param name="welbetorApiUrl">Welbetor API URL</param>
        /// <param name="securityApiUrl">Security type API URL </param>
        /// <param name="fileSignatureApiUrl">API URL for lambda function that returns the signature of a file's hash.</param>
        /// <param name="installLogger">(Optional) Welbetor logger.</param>
        public CoreRuntimeApi(IShift4RestApiBase restClient, string ssoApiUrl, string welbetorApiUrl, string securityApiUrl, string fileSignatureApiUrl, ILog installLogger = null) : this(ssoApiUrl,welbetorApiUrl,securityApiUrl, fileSignatureApiUrl, installLogger)
        {
            // Runs after the chained constructor has finished. A null argument leaves RestClient
            // null, and the first request would then fail.
            RestClient = restClient;
        }

        /// <summary>
        /// Gets the installation by verification ID.
        /// </summary>
        public Installation GetInstallation(string verificationId)
        {
            // Each method wraps its work in Begin/End trace lines. The finally block logs End even
            // when an exception escapes, and in that case result is still null.
            Logger.Info("Begin: Parameters: verificationId={0}", verificationId);
            Installation result = null;

            try
            {
                // The guard rejects null, empty or whitespace. The length check after it requires
                // exactly 8 characters, so a 7-character value such as "AB12CD3" is rejected
                // before any request is sent.
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(verificationId, "verificationId");

                // Verification ID must be 8 characters in length.
                if (verificationId.Length != 8)
                {
                    throw new ArgumentException("Verification ID must be exactly 8 characters.", "verificationId");
                }

                // Prepare API URL.
                var selectUrl = UriHelpers.MergeRelativeUrlPaths(WelbetorApiUrl, InstallationsEndpoint);
                // For example, verificationId "AB12CD34" produces
                // {WelbetorApiUrl}/installations?verificationid=AB12CD34.
                selectUrl = UriHelpers.AddQueryStringParam(selectUrl, VerificationIdParamName, verificationId);

                // Retrieve the installation.
                var httpMessage = "Sending retrieve installation GET request to: " + selectUrl;
                // DisplayUtils.Log is used for the outgoing URL and DisplayInfo for the success
                // message. Console output therefore differs between the two, while both loggers
                // get the same text.
                DisplayUtils.Log(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                // This is the only RestClient call here that passes Guid.Empty in the token
                // position instead of CurrentAccessToken.
                result = RestClient.Get<Installation>(selectUrl, Guid.Empty, InstallationsReturnObjectName, GetV2RequestAndResponseEnvelopeHeaders());

                httpMessage =
                    "Received HTTP response for retrieving installation details successfully.";
                DisplayUtils.DisplayInfo(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                return result;
            }
            catch (Exception ex)
            {
                // Reports to Sentry, logs a warning that embeds the full exception text, then uses
                // a bare throw so the caller gets the original exception and stack trace. Argument
                // exceptions from the checks above take this path too.
                SentryLogger.CaptureException(ex, null, null);

                var message =
                    "An error occurred while retrieving the installation details in Installer.CoreRuntimeApi.GetInstallation(string): " +
                    ex;
                DisplayUtils.DisplayWarn(message);
                Logger.Warn(message, ex);
                InstallLogger?.Warn(message, ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Gets the installation by ID.
        /// </summary>
        public Installation GetInstallation(int businessEntityId, int installationId)
        {
            Logger.Info("Begin: Parameters: businessEntityId={0}, installationId={1}", businessEntityId,
                installationId);
            Installation result = null;

            try
            {
                // Only zero is rejected here. A negative ID passes and is placed into the URL,
                // whereas the other methods check with GuardAgainstLessThanOrEqualToDefault.
                if (businessEntityId == default(int))
                {
                    throw new ArgumentException("Business entity ID must be valid.", "businessEntityId");
                }

                if (installationId == default(int))
                {
                    throw new ArgumentException("Installation ID must be valid.", "installationId");
                }

                // Prepare API URL.
                var selectUrl = UriHelpers.MergeRelativeUrlPaths(WelbetorApiUrl, BusinessEntitySubPath,
                    businessEntityId.ToString(), InstallationsEndpoint,
                    installationId.ToString());

                // Retrieve the installation.
                var httpMessage = "Sending retrieve installation GET request to: " + selectUrl;
                DisplayUtils.Log(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                // For example, businessEntityId 12 and installationId 34 produce
                // {WelbetorApiUrl}/businessentities/12/installations/34.
                result = RestClient.Get<Installation>(selectUrl, CurrentAccessToken, InstallationsReturnObjectName, GetV2RequestAndResponseEnvelopeHeaders());

                httpMessage =
                    "Received HTTP response for retrieving installation details successfully.";
                DisplayUtils.DisplayInfo(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                return result;
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex, null, null);

                var message =
                    "An error occurred while retrieving the installation details in Installer.CoreRuntimeApi.GetInstallation(int, int): " +
                    ex;
                DisplayUtils.DisplayWarn(message);
                Logger.Warn(message, ex);
                InstallLogger?.Warn(message, ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Returns the last result of file hash evaluations for file with given hash.
        /// </summary>
        public string GetFileSignature(string fileHash)
        {
            Logger.Info("Begin: Parameters: fileHash={0}", fileHash);
            string result = null;

            try
            {
                // A blank hash throws before any request. Otherwise the hash becomes the last path
                // segment, so hash "abc" requests {FileSignatureApiUrl}/abc.
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(fileHash, "fileHash");

                // Prepare API URL.
                var getUrl = UriHelpers.MergeRelativeUrlPaths(FileSignatureApiUrl,  fileHash);

                // Retrieve the file signature.
                var httpMessage = "Sending retrieve installation GET request to: " + getUrl;
                DisplayUtils.Log(httpMessage);
                DisplayUtils.DisplayInfo(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                // A fresh lambda client is created per call and is given neither an access token
                // nor envelope headers. The body is read as a list of loosely typed entries.
                List<object> strings =
                    new Shift4LambdaRestApiBase().Get<List<object>>(getUrl);

                httpMessage = $"result: {strings}";
                DisplayUtils.Log(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                // An absent or empty list is not an error. The method returns result, which is
                // still null here, so the caller receives null.
                if (strings == null || strings.Count == 0)
                {
                    Logger.Info("No results found");
                    return result;
                }

                // Only the first entry is used. Its text is reparsed as a JSON object and read
                // dynamically, so the "signature" lookup is bound at runtime. An entry that is not
                // a JSON object makes Parse throw into the catch below.
                dynamic lastResult = JObject.Parse(strings[0].ToString());

                httpMessage = "Received HTTP response for retrieving file hash-signature pair successfully.";
                DisplayUtils.DisplayInfo(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                // This check only logs. Execution continues and the field is returned as it is, so
                // callers must handle a null or blank signature themselves.
                if (lastResult.signature == null || string.IsNullOrWhiteSpace((string)lastResult.signature))
                {
                    Logger.Info("Extracted signature is null. This can happen if the signature field is missing or if the field name is misspelled or has improper case.");
                }

                Logger.Info("Extracted signature: {0}", lastResult.signature);
                // The dynamic value is converted to the string return type at runtime when it
                // leaves the method.
                return lastResult.signature;
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex, null, null);

                var message =
                    "An error occurred while retrieving the installation details in Installer.CoreRuntimeApi.GetFileSignature(string): " +
                    ex;
                DisplayUtils.DisplayWarn(message);
                Logger.Warn(message, ex);
                InstallLogger?.Warn(message, ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }
        /// <summary>
        /// Gets the business entity summary by business entity ID.
        /// </summary>
        public BusinessEntitySummary GetBusinessEntitySummary(int businessEntityId)
        {
            Logger.Info("Begin: Parameters: businessEntityId={0}", businessEntityId);
            BusinessEntitySummary result = null;
            try
            {
                // IDs at or below zero are rejected. A valid ID such as 12 produces
                // {SecurityApiUrl}/businessentitysummaries/12.
                ArgumentHelpers.GuardAgainstLessThanOrEqualToDefault(businessEntityId, "businessEntityId");

                // Prepare API URL.
                var selectUrl = UriHelpers.MergeRelativeUrlPaths(SecurityApiUrl,
                    BusinessEntitySummariesEndpoint, businessEntityId.ToString());

                // Retrieve the business entity summary.
                var httpMessage = "Sending retrieve business entity summary GET request to: " + selectUrl;
                DisplayUtils.Log(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                // Summaries come from SecurityApiUrl, not WelbetorApiUrl, so both base URLs must be
                // configured for the installer to work.
                result = RestClient.Get<BusinessEntitySummary>(selectUrl, CurrentAccessToken, BusinessEntitySummariesReturnObjectName, GetV2RequestAndResponseEnvelopeHeaders());

                httpMessage =
                    "Received HTTP response for retrieving business entity summary successfully.";
                DisplayUtils.DisplayInfo(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                return result;
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex, null, null);

                // Unlike the installation lookups, this message leaves out the exception text. The
                // exception still reaches both loggers as the second argument.
                var message = "An error occurred while retrieving the business entity summary.";
                DisplayUtils.DisplayWarn(message);
                Logger.Warn(message, ex);
                InstallLogger?.Warn(message, ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Gets the component profile by business entity ID and profile ID.
        /// </summary>
        public ComponentProfile GetComponentProfile(int businessEntityId, int profileId)
        {
            Logger.Info("Begin: Parameters: businessEntityId={0}, profileId={1}", businessEntityId, profileId);
            ComponentProfile result = null;
            try
            {
                // Both IDs must be positive. Entity 12 and profile 5 produce
                // {WelbetorApiUrl}/businessentities/12/componentprofiles/5.
                ArgumentHelpers.GuardAgainstLessThanOrEqualToDefault(businessEntityId, "businessEntityId");
                ArgumentHelpers.GuardAgainstLessThanOrEqualToDefault(profileId, "profileId");

                // Prepare API URL.
                var selectUrl = UriHelpers.MergeRelativeUrlPaths(WelbetorApiUrl, BusinessEntitySubPath,
                    businessEntityId.ToString(), ComponentProfilesEndpoint, profileId.ToString());

                // Retrieve the component profile.
                var httpMessage = "Sending retrieve component profile GET request to: " + selectUrl;
                DisplayUtils.Log(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                result = RestClient.Get<ComponentProfile>(selectUrl, CurrentAccessToken, ComponentProfilesReturnObjectName, GetV2RequestAndResponseEnvelopeHeaders());

                httpMessage =
                    "Received HTTP response for retrieving component profile details successfully.";
                DisplayUtils.DisplayInfo(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                return result;
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex, null, null);

                var message = "An error occurred while retrieving the component profile details.";
                DisplayUtils.DisplayWarn(message);
                Logger.Warn(message, ex);
                InstallLogger?.Warn(message, ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Always throws InvalidOperationException and makes no request, so any caller of this
        /// method fails at once.
        /// </summary>
        public SigningKey GetMasterKey()
        {
            throw new InvalidOperationException("This operation is no longer valid. Loading the master key at runtime is unsafe. The master key should be embedded into the host assembly or in config.");
        }

        /// <summary>
        /// Gets the list of signing keys from the core platform.
        /// </summary>
        public new List<SigningKey> GetSigningKeys()
        {
            // The new modifier hides the inherited GetSigningKeys. A call made through a
            // RuntimeApi-typed reference runs the inherited version, not this one.
            Logger.Info("Begin");

            var signingKeys = new List<SigningKey>();

            try
            {
                var getSigningKeysUri = UriHelpers.MergeRelativeUrlPaths(WelbetorApiUrl, "signingkeys");

                Logger.Info("Getting list of signing keys, URI={0}", getSigningKeysUri);

                // Unlike the other GET calls, this passes null as the return object name and sends
                // no envelope headers.
                signingKeys = RestClient.Get<List<SigningKey>>(getSigningKeysUri, CurrentAccessToken, null);

                return signingKeys;
            }
            catch (WebException ex)
            {
                // WebException failures show their WebExceptionStatus on the console as a warning
                // before being rethrown.
                SentryLogger.CaptureException(ex, null, null);

                var message = $"HTTP error occurred on request. Status: {ex.Status}. See log file for more details.";
                Logger.Warn(message, ex);
                DisplayUtils.DisplayWarn(message);
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure still goes to Sentry but is logged only at Info, with no
                // console warning, before it is rethrown.
                SentryLogger.CaptureException(ex, null, null);

                Logger.Info("Exception", ex);
                throw;
            }
            finally
            {
                // signingKeys starts as an empty list, so after a failed request the Debug line
                // shows an empty list rather than null.
                Logger.Debug("Result={0}", signingKeys);
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Gets the AWS API keys from the core platform.
        /// </summary>
        public string GetAwsApiKey()
        {
            Logger.Info("Begin");

            var result = string.Empty;

            try
            {
                // Prepare API URL.
                var selectUrl = UriHelpers.MergeRelativeUrlPaths(WelbetorApiUrl, AwsApiKeysEndpoint);

                // Retrieve the list of AWS API keys.
                var httpMessage = "Sending retrieve AWS API keys GET request to: " + selectUrl;
                DisplayUtils.Log(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                List<string> apiKeys = RestClient.Get<List<string>>(selectUrl, CurrentAccessToken, AwsApiKeysReturnObjectName, GetV2RequestAndResponseEnvelopeHeaders());

                httpMessage =
                    "Received HTTP response for retrieving AWS API keys successfully.";
                DisplayUtils.DisplayInfo(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                // Exactly one key is required, so zero keys or two or more keys throw here. The
                // outer catch then catches that exception, so the failure is warned twice (once
                // with the count, once generically) and reaches Sentry before being rethrown.
                if (apiKeys.Count != 1)
                {
                    httpMessage = $"There must only be one AWS API key. Keys found={apiKeys.Count}.";
                    DisplayUtils.DisplayWarn(httpMessage);
                    Logger.Warn(httpMessage);
                    InstallLogger?.Warn(httpMessage);
                    throw new Exception(httpMessage);
                }

                // Count was just confirmed to be 1, so First returns the only key.
                result = apiKeys.First();

                return result;
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex, null, null);

                var message = "An error occurred while retrieving the AWS API keys.";
                DisplayUtils.DisplayWarn(message);
                Logger.Warn(message, ex);
                InstallLogger?.Warn(message, ex);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }
        
        /// <summary>
        /// Updates the status of a task in the core platform.
        /// </summary>
        public Task UpdateTaskStatus(int businessEntityId, Guid machinePermanentId, int taskId, Telsarel.Services.Welbetor.Libraries.Entities.Enumerations.TaskStatus taskStatus, string resultMessage, string resultDetails)
        {
            Logger.Info($"Begin: Parameters: businessEntityId={businessEntityId}, machinePermanentId={machinePermanentId}, taskId={taskId}, taskStatus={taskStatus}");

            Task result = null;

            try
            {
                // All checks run before any request. Both integer IDs must be positive and
                // machinePermanentId must not be the default Guid.
                ArgumentHelpers.GuardAgainstLessThanOrEqualToDefault(businessEntityId, "businessEntityId");
                ArgumentHelpers.GuardAgainstNullOrDefault(machinePermanentId, "machinePermanentId");
                ArgumentHelpers.GuardAgainstLessThanOrEqualToDefault(taskId, "taskId");

                // Fetches every task of the machine, for example
                // {WelbetorApiUrl}/businessentities/12/machines/{machinePermanentId}/tasks. The
                // list is then searched locally for taskId rather than requesting that task
                // directly.
                var selectUrl = UriHelpers.MergeRelativeUrlPaths(WelbetorApiUrl, BusinessEntitySubPath, businessEntityId.ToString(), MachinesEndpoint, machinePermanentId.ToString(), TasksEndpoint);

                var httpMessage = "Sending retrieve task list GET request to: " + selectUrl;
                DisplayUtils.Log(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                var tasks = RestClient.Get<List<Task>>(selectUrl, CurrentAccessToken, TaskReturnObjectName, GetV2RequestAndResponseEnvelopeHeaders());

                // An empty or null list and a list without the requested ID throw the same
                // message. The "Task IDs found" line logged in between is what tells the two cases
                // apart.
                if (tasks == null || tasks.Count == 0)
                {
                    httpMessage = $"No tasks with id={taskId}, {nameof(businessEntityId)}={businessEntityId}, and {nameof(machinePermanentId)}={machinePermanentId} was found.";
                    DisplayUtils.DisplayWarn(httpMessage);
                    Logger.Warn(httpMessage);
                    InstallLogger?.Warn(httpMessage);
                    throw new Exception(httpMessage);
                }

                httpMessage = "Task IDs found: " + tasks.Select(t => t.Id).ToLog();
                DisplayUtils.Log(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                // Returns null when no task matches. It throws InvalidOperationException if two
                // tasks share taskId, and that exception is handled by the outer catch like any
                // other failure.
                var taskToUpdate = tasks.SingleOrDefault(t => t.Id == taskId);

                if (taskToUpdate == null)
                {
                    httpMessage = $"No tasks with id={taskId}, {nameof(businessEntityId)}={businessEntityId}, and {nameof(machinePermanentId)}={machinePermanentId} was found.";
                    DisplayUtils.DisplayWarn(httpMessage);
                    Logger.Warn(httpMessage);
                    InstallLogger?.Warn(httpMessage);
                    throw new Exception(httpMessage);
                }

                httpMessage = "Retrieved task successfully.";
                DisplayUtils.DisplayInfo(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                // The nested try stops a serialization failure from ending the update. The error
                // goes to Sentry and the logs, and the status change still proceeds.
                try
                {
                    string json = JsonConvert.SerializeObject(taskToUpdate);
                    httpMessage = $"Task Details = {json}";
                    DisplayUtils.DisplayInfo(httpMessage);
                    Logger.Info(httpMessage);
                    InstallLogger?.Info(httpMessage);
                }
                catch (Exception jex)
                {
                    SentryLogger.CaptureException(jex, null, null);

                    httpMessage = "Error during serialization of taskToUpdate";
                    DisplayUtils.DisplayWarn(httpMessage);
                    Logger.Warn(httpMessage);
                    InstallLogger?.Warn(httpMessage);
                }

                httpMessage = $"Updating task status to {taskStatus}.";
                DisplayUtils.DisplayInfo(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                // The fetched task is changed in place and sent back whole. Any field not set here
                // keeps the value the server returned from the GET.
                taskToUpdate.Status = taskStatus;
                taskToUpdate.ResultMessage = resultMessage;
                taskToUpdate.ResultDetails = resultDetails;

                // The PUT target adds taskId to the list path, for example
                // .../machines/{machinePermanentId}/tasks/34.
                var updateUrl = UriHelpers.MergeRelativeUrlPaths(WelbetorApiUrl, BusinessEntitySubPath, businessEntityId.ToString(), MachinesEndpoint, machinePermanentId.ToString(), TasksEndpoint, taskId.ToString());

                httpMessage = "Sending update task PUT request to: " + updateUrl;
                DisplayUtils.Log(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                // The method returns the task as sent back by the server, not the locally modified
                // taskToUpdate.
                result = RestClient.Put<Task>(updateUrl, CurrentAccessToken, taskToUpdate, TaskReturnObjectName, GetV2RequestAndResponseEnvelopeHeaders());

                return result;
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex, null, null);

                var message = "An error occurred while updating the task details.";
                DisplayUtils.DisplayWarn(message);
                Logger.Warn(message, ex);
                InstallLogger?.Warn(message, ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Updates the agent version of a machine in the core platform.
        /// </summary>
        public Machine UpdateAgentVersion(int businessEntityId, Guid machinePermanentId, string agentVersion)
        {
            Logger.Info($"Begin: Parameters: businessEntityId={businessEntityId}, machinePermanentId={machinePermanentId}, agentVersion={agentVersion}");

            Machine result = null;

            try
            {
                ArgumentHelpers.GuardAgainstLessThanOrEqualToDefault(businessEntityId, "businessEntityId");
                ArgumentHelpers.GuardAgainstNullOrDefault(machinePermanentId, "machinePermanentId");
                // agentVersion must contain a non-whitespace character. No format is checked, so
                // any text such as "1.2" is sent.
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(agentVersion, "agentVersion");

                // The GET here and the PUT below build the same URL,
                // {WelbetorApiUrl}/businessentities/{id}/machines/{machinePermanentId}; only the
                // verb differs.
                var selectUrl = UriHelpers.MergeRelativeUrlPaths(WelbetorApiUrl, BusinessEntitySubPath, businessEntityId.ToString(), MachinesEndpoint, machinePermanentId.ToString());

                var httpMessage = "Sending retrieve machine GET request to: " + selectUrl;
                DisplayUtils.Log(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                var machine = RestClient.Get<Machine>(selectUrl, CurrentAccessToken, MachineReturnObjectName, GetV2RequestAndResponseEnvelopeHeaders());

                // A missing machine becomes an exception, so the PUT is never sent with a null
                // body.
                if (machine == null)
                {
                    httpMessage = $"Machine was not found.";
                    DisplayUtils.DisplayWarn(httpMessage);
                    Logger.Warn(httpMessage);
                    InstallLogger?.Warn(httpMessage);
                    throw new Exception(httpMessage);
                }

                httpMessage = $"Received HTTP response for retrieving machine details successfully. Updating agent version to {agentVersion}.";
                DisplayUtils.DisplayInfo(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                // Only AgentVersion is changed. The PUT sends every other field back exactly as
                // the GET returned it.
                machine.AgentVersion = agentVersion;

                var updateUrl = UriHelpers.MergeRelativeUrlPaths(WelbetorApiUrl, BusinessEntitySubPath, businessEntityId.ToString(), MachinesEndpoint, machinePermanentId.ToString());

                httpMessage = "Sending update machine PUT request to: " + updateUrl;
                DisplayUtils.Log(httpMessage);
                Logger.Info(httpMessage);
                InstallLogger?.Info(httpMessage);

                // As with tasks, the machine returned by the server is what the method returns.
                result = RestClient.Put<Machine>(updateUrl, CurrentAccessToken, machine, MachineReturnObjectName, GetV2RequestAndResponseEnvelopeHeaders());

                return result;
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex, null, null);

                var message = "An error occurred while updating the machine details.";
                DisplayUtils.DisplayWarn(message);
                Logger.Warn(message, ex);
                InstallLogger?.Warn(message, ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }
        
        /// <summary>
        /// A new list is built for each call. Both headers carry version "1" and are attached to
        /// most RestClient calls in this class, but not to GetSigningKeys or the lambda request.
        /// </summary>
        internal static List<Tuple<string, string>> GetV2RequestAndResponseEnvelopeHeaders()
        {
            return new List<Tuple<string, string>>
            {
                new Tuple<string, string>("telsarel-rest-request-envelope-version", 1.ToString()),
                new Tuple<string, string>("telsarel-rest-response-envelope-version", 1.ToString()),
            };
        }
    }
}
