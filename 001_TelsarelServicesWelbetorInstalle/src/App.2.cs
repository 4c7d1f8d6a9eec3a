/*
 * Upgrades an installed agent in place, and provides two static helpers that prepare an agent
 * installation directory and its components file. CreateAgentInstallationDirectory resolves and
 * ensures the install path; WriteAgentComponentsFile then needs that directory to already exist.
 * UpgradeAgent stops the agent service and waits for its process to exit, then authenticates the
 * installer runtime. It downloads and verifies a signed zip into a staging directory and extracts
 * it, backs up the current files, and copies the new files over them. It then sets two config
 * values through the agent's own command line, reports the task status and new version to the
 * server, and restarts the service. Local flags record how far the upgrade got, so the finally
 * block can put the backup back and restart the service when any step throws.
 */
using Sentry;
using Telsarel.ConsoleApps;
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Utilities;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;

namespace Telsarel.Services.Welbetor.Installer.UiHost {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application {

		/// <summary>
		/// The master public key: verifies the agent upgrade's signing keys and is handed to the
		/// runner on install.
		/// </summary>
		public const string MasterKeyPublicKey = @"AAEAAAD/////AQAAAAAAAAAEAQAAACpTeXN0ZW0uU2NznAFrnRueW1H9cFIqT1FjiLg2ZyEAPHDnucRfHSNeymKDCOLKPTD3oG1vFL46W34qIILaoLRNItHLZOVIBITUQfQWFH4KXVYIGzRYZCMIJMDLLpRGIFLAQMKSc4nfjTGI/rk6RsxPWIuO2db3+5bKe8ckcdyF4SJ1v4UFnBsIhj6qK5CYpDyGWxg1IKecEhgE4Xp5CejPcHXu/BE6ftiQ8uqV7YY44fDro6Q5JvDQLQBTwTkaNq976S+d1sbOBKCPpumutJiRmoYSU4sFFCLpXgcEHJOoNlOkRMoTTrJJhJMDvENXPwu2X2DRCOGWng1UX0bqc8i2osZfC4Lm7J+0oOofjlsqqrYt0TFmqu5SKKYeF4Dx0ppGX/TTyXNuUgHKN7QK6Dneywyk3BwsbeGy3Nd3nYd/1DoK1Mcc9UM4XGakEkM4JertmpsP0uNxAlSoaMVImKlidNoTQD7QayJrenTv9HgxQxu+NW5+6O2blcM/NUGPmC+N+/weUi7pnfckfOQbbo5M5re2/h8HvvFEUInzQwgH1PLOdU8KTh5ytzY0NFwGhGNJ6HwK83yYreubnv7RqyKvFe0vd30KR02gXQSt7K300DeVECmQqKslAH+o+2+QLQxKQg7h4NEpjcNnufBsIm+Yoz65g4XOt6VM7c33Pe0PRAH3vA5bSJjA62yqc7/WxE+QZ0SDN2rGCsKGlzD/QejNHRIcKdsfW1HXOaN4ndEB95smCNrQlio6ZjceRIT8s83xtvgiZuEAOuKoSq5k+M08mX/J8HdGf/Faj7uycmadzP4L9qMD";

		/// <summary>
		/// Returns the manifest's agent.installLocation and creates that directory if it is
		/// missing. An existing directory is returned as it is, without being checked or emptied. A
		/// blank location, or a failed creation, throws InvalidOperationException.
		/// </summary>
		public static string CreateAgentInstallationDirectory(
			Installation installation, InstallerRuntime installerRuntime) {

			string agentInstallationDirectory = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "agent.installLocation");
			var startMessage = $"Agent install location from manifest: {agentInstallationDirectory}";

			Logger.Info(startMessage);
			DisplayUtils.DisplayVerbose(startMessage);

			// Null, empty and whitespace-only values are all rejected here, before any file system
			// call is made.
			if (string.IsNullOrWhiteSpace(agentInstallationDirectory)) {
				throw new InvalidOperationException("The agent install location is null or whitespace. This is invalid.");
			}

			// This early return skips both the creation step and the second log message, so a
			// directory left by an earlier attempt is simply reused.
			if (Directory.Exists(agentInstallationDirectory)) {
				return agentInstallationDirectory;
			}

			// A false result from the helper becomes an exception whose message points the user at
			// a previous install in the same place.
			if (!FileHelper.CreateDirectory(agentInstallationDirectory, true)) {
				throw new InvalidOperationException(
					$@"Error creating the agent installation directory ({agentInstallationDirectory}). Please verify that a previously attempted installation does not exist in the same location.");
			}

			startMessage = $"Agent install directory created successfully at {agentInstallationDirectory}";

			Logger.Info(startMessage);
			DisplayUtils.DisplayVerbose(startMessage);

			return agentInstallationDirectory;
		}

		/// <summary>
		/// Runs two steps in a fixed order. CreateComponentsFile must succeed before
		/// UpdateComponentsFile applies the given attributes to that file. If the create step
		/// fails, this throws a plain Exception and the update never runs.
		/// </summary>
		public static void WriteAgentComponentsFile(
			Installation installation, InstallerRuntime installerRuntime,
			string agentInstallationDirectory, Dictionary<string, string> componentAttributes) {

			string status;

			status = $@"Creating agent components file in installation directory ({agentInstallationDirectory}).";
			Logger.Info(status);
			DisplayUtils.DisplayVerbose(status);

			if (!installerRuntime.CreateComponentsFile(installation, agentInstallationDirectory)) {
				throw new Exception($@"Error creating components.json file in the {agentInstallationDirectory} directory.");
			}

			status = $@"Updating agent components file in {agentInstallationDirectory}.";
			Logger.Info(status);
			DisplayUtils.DisplayVerbose(status);

			installerRuntime.UpdateComponentsFile(agentInstallationDirectory, componentAttributes);

			status = $@"Agent components file updated successfully in {agentInstallationDirectory}.";
			Logger.Info(status);
			DisplayUtils.DisplayVerbose(status);
		}

		/// <summary>
		/// Upgrades the agent in the specified installation options.
		/// </summary>
		public void UpgradeAgent(InstallationOptions installationOptions) {

			// Reports a status for this upgrade's business entity, machine and task ids. It
			// returns false instead of throwing, so the success path and the catch block can both
			// call it without a reporting error masking the upgrade's own outcome.
			bool tryUpdateTask(InstallerRuntime runtime, TaskStatus newStatus,
				string resultMessage, string resultDetails) {
				try {
					runtime.RuntimeApi.UpdateTaskStatus(installationOptions.BusinessEntityId,
						installationOptions.MachinePermanentId,
						installationOptions.TaskId,
						newStatus,
						resultMessage,
						resultDetails);

					Logger.Info($"Scheduled task marked complete. Running the agent executable to reinitialize the state repository.");
					DisplayUtils.DisplayInfo($"Scheduled task marked complete. Running the agent executable to reinitialize the state repository.");

					return true;
				}
				catch (Exception ex) {
					var errorMessage = string.Format(
						"Error updating the task (taskId = {0}) tied to this upgrade. Will swallow exception and continue so that we don't leave this agent in a bad state.",
						installationOptions.TaskId);

					Logger.Error(errorMessage, ex);
					DisplayUtils.DisplayError(errorMessage,
						ex);

					return false;
				}
			}

			// These are declared outside the try so that the catch and finally blocks can read how
			// far the upgrade got.
			string statusMessage = null;
			string backupDirectoryPath = null;
			InstallerRuntime installerRuntime = null;
			/** Indicator to determine if the upgrade finished successfully. **/
			var upgradeSuccess = false;
			// This is set before the stop attempt and cleared only after a successful restart. Any
			// failure from here on, including a failed stop, therefore leads to the restart
			// attempts in the finally block.
			var serviceStopped = false;
			// The backup is restored only when this flag and backupComplete are both true and
			// upgradeSuccess is still false.
			var agentReplaced = false;
			var backupComplete = false;

			Logger.Info("Begin: Parameters: installationOptions={0}", installationOptions);

			try {
				statusMessage = "Stopping agent Windows service...";
				Logger.Info(statusMessage);
				DisplayUtils.DisplayInfo(statusMessage);
				serviceStopped = true;

				// A false result aborts before anything on disk has changed. The catch then marks
				// the task failed, and the finally block still tries to start the service.
				if (!ExternalProcessHelper.StopWindowsService("Shift4WelbetorAgent", 60)) {
					statusMessage = "The agent Windows service (Shift4WelbetorAgent) could not be stopped.";
					Logger.Error(statusMessage);
					DisplayUtils.DisplayError(statusMessage);
					SentryLogger.CaptureMessage(statusMessage);
					throw new Exception(statusMessage);
				}

				// Give some time for the Windows service to stop. 
				// This is because we should not rely 
				// on assumed service state based
				// on Windows API, since the API sometimes says 
				// it is stopped but it not.
				Logger.Info("Waiting extra 20 seconds after stopping Agent to ensure it's really stopped.");
				// 20000 ms is 20 seconds, added on top of whatever time the stop call itself took.
				Thread.Sleep(20000);
				Logger.Info(@"Extra pause (20 seconds) after stopping Agent is completed.");

				// Only processes named "agent" whose main module path equals the install location
				// joined with agent.exe are handled; the rest are skipped. string.Equals compares
				// ordinally and is case-sensitive, so a path spelled with different casing counts
				// as no match. Each match gets 30000 ms (30 s) to exit and is then killed.
				foreach (var proc in Process.GetProcessesByName("agent")) {
					if (!Path.Combine(installationOptions.AgentInstallLocation, "agent.exe").Equals(proc.MainModule.FileName)) {
						continue;
					}

					if (!proc.WaitForExit(30000)) {
						Logger.Info("Agent timed out while attempting to stop. Killing agent.");
						proc.Kill();
					}
				}

				// Give some time for all UTG standalone's attached 
				// processes to stop. This is because we should not 
				//  rely on assumed UTG standalone's services state 
				//  based on Windows API, since the API sometimes says 
				// it is stopped but it it not.
				Logger.Info("Waiting extra 20 seconds after stopping UTG standalone to ensure it's really stopped.");
				// This second fixed wait means every upgrade spends at least 40 seconds sleeping
				// before any file work starts.
				Thread.Sleep(20000);
				Logger.Info("Extra pause (20 seconds) after stopping UTG standalone is completed.");

				// Get the installer runtime
				installerRuntime = GetInstallerRuntimeFromResources();

				// A null runtime throws here while installerRuntime is still null, so the outer
				// catch cannot report the task as failed.
				if (installerRuntime == null) {
					statusMessage = @"The InstallerRuntime could not be retrieved from application resources. This could indicate a deeper logic issue.";
					Logger.Fatal(statusMessage);
					SentryLogger.CaptureMessage(statusMessage);
					throw new Exception(statusMessage);
				}

				string agentFileLocation = null;

				// agentFileLocation is set inside this try and reused after the upgrade to read
				// the new version. A read failure is rethrown to the outer catch, before the
				// staging directory has been created.
				try {
					agentFileLocation = Path.Combine(installationOptions.AgentInstallLocation, "agent.exe");
					var agentVersion = FileHelper.GetFileVersion(agentFileLocation);
					statusMessage = $"Agent version before upgrade: {agentVersion}, file location: {agentFileLocation}";
					Logger.Info(statusMessage);
					DisplayUtils.DisplaySuccess(statusMessage);
				}
				catch (Exception ex) {
					statusMessage = $"An error ocurred while trying to read agent version from file at location: {agentFileLocation}";
					Logger.Error(statusMessage);
					DisplayUtils.DisplayError(statusMessage);
					SentryLogger.CaptureException(ex);
					throw;
				}

				// Set the access token in the runtime
				statusMessage = $"Will attempt to set access token if provided";

				Logger.Info(statusMessage);
				DisplayUtils.DisplaySuccess(statusMessage);

				// AccessToken is a nullable Guid, and Guid.Empty counts as absent. A token takes
				// precedence over a username and password. A failed login, and having neither a
				// token nor credentials, are both only logged, so later runtime calls run with
				// whatever authentication the runtime already has.
				if (installationOptions.AccessToken != null && installationOptions.AccessToken != Guid.Empty) {
					statusMessage = "Found access token. Will set in the installer runtime...";

					Logger.Info(statusMessage);
					DisplayUtils.DisplaySuccess(statusMessage);

					installerRuntime.SetAccessToken(installationOptions.AccessToken.Value);
				}
				else if (!string.IsNullOrWhiteSpace(installationOptions.Username) &&
					!string.IsNullOrWhiteSpace(installationOptions.Password)) {

					try {
						statusMessage = $"Found username and password.";

						Logger.Info(statusMessage);
						Logger.Info($"Logging in using provided username ({installationOptions.Username}) and password.");

						// The password is handed over as a char array built from the option
						// string.
						installerRuntime.RuntimeApi.LogIn(installationOptions.Username, installationOptions.Password.ToCharArray());

						Logger.Info($"Logged in using provided username ({installationOptions.Username}) and password.");
					}
					catch (Exception ex) {
						statusMessage = $"Failure on login with provided agent username and password...";
						Logger.Error(statusMessage, ex);
						DisplayUtils.DisplayError(statusMessage);
						SentryLogger.CaptureException(new InvalidOperationException(statusMessage, ex));
					}

				} else {
					statusMessage = $"Potential agent upgrade error. No access token found in installationOptions... Will attempt to continue upgrade.";
					Logger.Error(statusMessage);
					DisplayUtils.DisplayError(statusMessage);
					SentryLogger.CaptureException(new InvalidOperationException(statusMessage));
				}

				// Get the temporary (backup) directory
				var backupStagingDirectory = AgentInstallerHelper.AgentInstallationDirectory;

				// The staging directory comes from AgentInstallationDirectory, whatever the
				// variable name suggests. It receives the downloaded zip and its extracted files,
				// not the backup.
				statusMessage = $"Creating temporary directory ({backupStagingDirectory}) for the agent upgrade.";
				Logger.Info(statusMessage);
				DisplayUtils.DisplayInfo(statusMessage);

				if (!FileHelper.CreateDirectory(backupStagingDirectory, true)) {
					statusMessage = $"Temporary directory ({backupStagingDirectory}) could not be created.";
					Logger.Error(statusMessage);
					DisplayUtils.DisplayError(statusMessage);
					SentryLogger.CaptureMessage(statusMessage);
					throw new Exception(statusMessage);
				}

				statusMessage = $"Temporary directory ({backupStagingDirectory}) created successfully.";

				Logger.Info(statusMessage);
				DisplayUtils.DisplayInfo(statusMessage);

				statusMessage = $"Downloading the agent upgrade from {installationOptions.AgentDownloadUri} to {backupStagingDirectory}.";

				Logger.Info(statusMessage);
				DisplayUtils.DisplayInfo(statusMessage);

				// DownloadFile is given only a directory, so the local file name is worked out
				// separately from the URI below.
				if (!FileHelper.DownloadFile(installationOptions.AgentDownloadUri, backupStagingDirectory)) {
					statusMessage = $"Agent upgrade could not be downloaded from {installationOptions.AgentDownloadUri} to {backupStagingDirectory}.";
					Logger.Error(statusMessage);
					DisplayUtils.DisplayError(statusMessage);
					SentryLogger.CaptureMessage(statusMessage);
					throw new Exception(statusMessage);
				}

				statusMessage = $"Agent upgrade downloaded from {installationOptions.AgentDownloadUri} to {backupStagingDirectory}. Parsing the agent zip file name and location " +
					$"from the download URI ({installationOptions.AgentDownloadUri}).";

				Logger.Info(statusMessage);
				DisplayUtils.DisplayInfo(statusMessage);

				string agentZipFileLocation;
				try {
					// LocalPath drops the query string. For example, a URI whose path is
					// /releases/agent-2.zip, followed by a query, gives agent-2.zip inside the
					// staging directory. A malformed URI throws, and the error is wrapped with the
					// URI in its message.
					agentZipFileLocation = Path.Combine(backupStagingDirectory, Path.GetFileName(new Uri(installationOptions.AgentDownloadUri).LocalPath));
				} catch (Exception ex) {
					SentryLogger.CaptureException(ex);
					statusMessage = $"Error parsing the agent zip file name and location from the download URI ({installationOptions.AgentDownloadUri}).";
					Logger.Error(statusMessage, ex);
					DisplayUtils.DisplayError(statusMessage);

					throw new Exception(statusMessage, ex);
				}

				/* Get signing key used to verify agent command center setup
                 * download archive/zip file signature.
                 */
				var signingKeys = installerRuntime.GetSigningKeys(new SigningKey {
					Active = true,
					PublicKey = MasterKeyPublicKey,
				});

				// GetSigningKeys is given the embedded master public key as an active SigningKey,
				// and the keys it returns check the zip's hash and signature. Only Item1 of the
				// result tuple is read. This check runs before extraction, so nothing in the
				// install location has been touched yet.
				if (!installerRuntime.VerifyInstallationFile(agentZipFileLocation, "Agent Zip", signingKeys).Item1) {
					statusMessage = $"Downloaded agent zip file hash and signature verification failed. File was downloaded from {installationOptions.AgentDownloadUri}";
					Logger.Error(statusMessage);
					DisplayUtils.DisplayError(statusMessage);
					SentryLogger.CaptureMessage(statusMessage);
					throw new Exception(statusMessage);
				}

				statusMessage = $"Verification of hash and signature succeeded.";

				Logger.Info(statusMessage);
				DisplayUtils.DisplayInfo(statusMessage);

				statusMessage = $"Parsed agent zip file name and location from the download URI ({installationOptions.AgentDownloadUri}). " +
					$"Local agent zip file location: {agentZipFileLocation}. Extracting this file to {backupStagingDirectory}.";

				Logger.Info(statusMessage);
				DisplayUtils.DisplayInfo(statusMessage);

				try {
					// The two-argument overload throws when a target file already exists. Files
					// left in the staging directory by an earlier run therefore make this step
					// fail, and the error is wrapped below.
					ZipFile.ExtractToDirectory(agentZipFileLocation, backupStagingDirectory);

					statusMessage = $"Agent zip file successfully extracted from {agentZipFileLocation} to " +
						$"{backupStagingDirectory}. Stopping agent Windows service.";

					Logger.Info(statusMessage);
					DisplayUtils.DisplayInfo(statusMessage);
				}
				catch (Exception ex) {
					SentryLogger.CaptureException(ex);
					statusMessage = $"Error extracting the zip file ({agentZipFileLocation}) to {backupStagingDirectory}.";
					Logger.Error(statusMessage, ex);
					DisplayUtils.DisplayError(statusMessage);

					throw new Exception(statusMessage, ex);
				}

				/* Now that we know we have a copy of the new agent files, backup 
				 * all the current agent files. This will allow us to restore the current 
				 * agent should any problems arise while updating it. */
				backupDirectoryPath = AgentInstallerHelper.AgentBackupDirectory;

				statusMessage = $@"Agent Windows service stopped. Backing up all agent files from {installationOptions.AgentInstallLocation} to {backupDirectoryPath}.";

				Logger.Info(statusMessage);
				DisplayUtils.DisplayInfo(statusMessage);

				// The whole install location is copied to AgentBackupDirectory. backupComplete is
				// set only after this succeeds, so a failed backup never leads to a restore.
				if (!FileHelper.CopyDirectoryRecursively(
						installationOptions.AgentInstallLocation, backupDirectoryPath, false, true)) {

					statusMessage = $"Error backing up the agent files from {installationOptions.AgentInstallLocation} to {backupDirectoryPath}.";
					Logger.Error(statusMessage);
					DisplayUtils.DisplayError(statusMessage);
					SentryLogger.CaptureMessage(statusMessage);
					throw new Exception(statusMessage);
				}

				// From here on, a failure with agentReplaced set causes the finally block to copy
				// this backup back.
				backupComplete = true;

				statusMessage = $"Agent files backed up from from {installationOptions.AgentInstallLocation} to {backupDirectoryPath}. Copying the contents of the zip file from {backupStagingDirectory} into the install location ({installationOptions.AgentInstallLocation}). " +
					$"File types being copied: {_agentUpgradeFileTypes.ToLog()}, timeout (in seconds): {60}";

				Logger.Info(statusMessage);
				DisplayUtils.DisplayInfo(statusMessage);

				// This is set before the copy, so a copy that fails partway through still triggers
				// the restore.
				agentReplaced = true;
				// Only files matching _agentUpgradeFileTypes are copied from staging into the
				// install location. The 60 is the value the status message above logs as the
				// timeout in seconds.
				if (!FileHelper.CopyAllFilesInDirectory(
						backupStagingDirectory, installationOptions.AgentInstallLocation, _agentUpgradeFileTypes, 60, false)) {

					statusMessage = $"Error copying the agent files from {backupStagingDirectory} to {installationOptions.AgentInstallLocation}.";
					Logger.Error(statusMessage);
					DisplayUtils.DisplayError(statusMessage);
					SentryLogger.CaptureMessage(statusMessage);
					throw new Exception(statusMessage);
				}

				statusMessage = $"Agent files copied from {backupStagingDirectory} into the install location ({installationOptions.AgentInstallLocation}). " +
					$"Deleting the existing agent state repository file so it can re-sync after task state updates.";

				Logger.Info(statusMessage);
				DisplayUtils.DisplayInfo(statusMessage);

				// update agent:SentryIoEnvironment production.
				try {
					// Runs the newly copied agent.exe twice through its
					// --update-config-setting/--config-setting-value command-line pair. Each run
					// waits with a limit of 120. Any failure throws, is sent to Sentry and logged
					// as fatal, and is rethrown to the outer catch, which leads to the rollback.
					agentReplaced = true;
					statusMessage = $"Executing agent via cli to set Agent:FileSignatureApiUrl";
					Logger.Info(statusMessage);
					DisplayUtils.DisplayInfo(statusMessage);

					statusMessage = $"Retrieving executable file location";
					Logger.Info(statusMessage);
					DisplayUtils.DisplayInfo(statusMessage);

					var executableFilePath = Path.Combine(installationOptions.AgentInstallLocation, "agent.exe");
					statusMessage = $"Executable file location: {executableFilePath}";
					Logger.Info(statusMessage);
					DisplayUtils.DisplayInfo(statusMessage);


					string executableArguments = "--update-config-setting Agent:FileSignatureApiUrl --config-setting-value https://apigateway.signing.example/hashsignatureapi/";
					statusMessage = $"Will set Agent:FileSignatureApiUrl to https://apigateway.signing.example/hashsignatureapi/";
					Logger.Info(statusMessage);
					DisplayUtils.DisplayInfo(statusMessage);

					statusMessage = $"Starting agent executable...";
					Logger.Info(statusMessage);
					DisplayUtils.DisplayInfo(statusMessage);
					// A false result means the first setting was not applied, and the second
					// setting is then never attempted.
					if (!ExternalProcessHelper.RunAndWaitForExit(executableFilePath, executableArguments, 120, true)) {
						statusMessage = $"There was a failure when trying to update the config setting Agent:FileSignatureApiUrl";
						Logger.Error(statusMessage);
						Logger.Error(statusMessage);
						DisplayUtils.DisplayError(statusMessage);
						throw new Exception(statusMessage);
					}

					statusMessage = $"Successfully executed agent to set Agent:FileSignatureApiUrl in App.config";
					Logger.Info(statusMessage);
					DisplayUtils.DisplayInfo(statusMessage);

					executableArguments = "--update-config-setting Agent:SentryIoEnvironment --config-setting-value production";
					statusMessage = $"Will set Agent:SentryIoEnvironment to production";
					Logger.Info(statusMessage);
					DisplayUtils.DisplayInfo(statusMessage);

					statusMessage = $"Starting agent executable...";
					Logger.Info(statusMessage);
					DisplayUtils.DisplayInfo(statusMessage);
					// This second run happens only after the first one succeeded, so the two
					// settings are always applied in this order.
					if (!ExternalProcessHelper.RunAndWaitForExit(executableFilePath, executableArguments, 120,true)) {
						statusMessage = $"There was a failure when trying to update the config setting Agent:SentryIoEnvironment";
						Logger.Error(statusMessage);
						Logger.Error(statusMessage);
						DisplayUtils.DisplayError(statusMessage);
						throw new Exception(statusMessage);
					}

					statusMessage = $"Successfully executed agent to set Agent:SentryIoEnvironment in App.config";
					Logger.Info(statusMessage);
					DisplayUtils.DisplayInfo(statusMessage);
				}
				catch (Exception exception) {
					SentryLogger.CaptureException(exception);
					Logger.Fatal($"An error occurred while setting required agent settings.", exception);
					throw;
				}

				statusMessage = "Marking the upgrade task as complete.";
				Logger.Info(statusMessage);
				DisplayUtils.DisplayInfo(statusMessage);

				// Completion is reported before the version read and the service restart. A false
				// return only produces a warning. If the service start fails later, the same task
				// is reported again as Failed.
				if (tryUpdateTask(installerRuntime, TaskStatus.Completed,
						$@"Agent upgrade/downgrade to version at {installationOptions.AgentDownloadUri} finished successfully",
						null)) {
					statusMessage = "Marked the upgrade task as complete.";
					Logger.Info(statusMessage);
					DisplayUtils.DisplayInfo(statusMessage);
				} else {
					statusMessage = "Failure marking the upgrade task complete. But will not roll back as the file deployment itself was successful.";
					Logger.Warn(statusMessage);
					DisplayUtils.DisplayWarn(statusMessage);
				}

				// This read is not wrapped, so a failure here reaches the outer catch and rolls
				// back the files, even though the task was already reported as complete.
				var agentVersionAfterUpgrade = FileHelper.GetFileVersion(agentFileLocation);
				statusMessage = $"Agent version after upgrade: {agentVersionAfterUpgrade}, file location: {agentFileLocation}";
				Logger.Info(statusMessage);
				DisplayUtils.DisplaySuccess(statusMessage);

				try {
					// Errors reporting the version are logged and swallowed, so the upgrade still
					// counts as successful.
					var updatedMachine = installerRuntime.RuntimeApi.UpdateAgentVersion(installationOptions.BusinessEntityId,
						installationOptions.MachinePermanentId,
						agentVersionAfterUpgrade);

					Logger.Info("Updated machine: {0}", updatedMachine);
				}
				catch (Exception ex) {
					// Note: Some installations will not have a connection string at all, thus this operation will fail
					// Note: The exception will be swallowed and we will continue without outside notification, as this is ok
					// if notification of the new version isn't made to the portal.
					statusMessage = string.Format("Unable to report the new agent version to the server. businessEntityId={0}, machinePermanentId={1}, agent version after upgrade: {2}, file location: {3}. However, upgrade was successful. Will log and continue.", installationOptions.BusinessEntityId, installationOptions.MachinePermanentId, agentVersionAfterUpgrade, agentFileLocation);
					Logger.Error(statusMessage);
					SentryLogger.CaptureException(new Exception(statusMessage, ex));
					DisplayUtils.DisplayError(statusMessage);
				}

				// On failure the task is reported as Failed and an exception is thrown.
				// serviceStopped, agentReplaced and backupComplete are all still true at this
				// point, so the finally block restores the backup and retries the start.
				if (!ExternalProcessHelper.StartWindowsService("Shift4WelbetorAgent", 60)) {
					statusMessage = "The agent Windows service (Shift4WelbetorAgent) could not be started. " +
						$"This means that the agent is unreachable and will not respond to any scheduled tasks, and it requires manual " +
						$"intervention to restart it. Marking the scheduled task as failed.";
					Logger.Error(statusMessage);
					DisplayUtils.DisplayError(statusMessage);
					SentryLogger.CaptureMessage(statusMessage);

					tryUpdateTask(installerRuntime, TaskStatus.Failed, statusMessage, null);

					throw new Exception(statusMessage);
				}
				// Told the agent to stop, Agent restarted, tell the world
				serviceStopped = false;
				// This is set as the last step. Every throw above leaves it false, and that is
				// what makes the finally block restore the backup.
				upgradeSuccess = true;
				statusMessage = "Agent Windows service successfully started; scheduled task marked completed; server notified of new agent version. The agent upgrade completed successfully.";
				Logger.Info(statusMessage);
				DisplayUtils.DisplaySuccess(statusMessage);
			}
			catch (Exception ex) {
				// The exception is not rethrown, so UpgradeAgent returns normally even on failure.
				// The outcome shows only in the logs, in Sentry, with LogFilePath attached, and in
				// the task status, which is reported only if the runtime was obtained.
				statusMessage = "An error has occurred while upgrading the agent. The upgrade was not completed. Marking the scheduled task as failed.";
				SentryLogger.CaptureException(new Exception(statusMessage, ex), LogFilePath);

				Logger.Error(statusMessage, ex);
				if (installerRuntime != null) {
					tryUpdateTask(installerRuntime, TaskStatus.Failed,
						statusMessage,
						ex.ToString());
				}
			}
			finally {
				//if upgrade was unsuccessful then attempt to restore the backup
				if (!upgradeSuccess && agentReplaced && backupComplete) {
					// The backup directory is copied back over the install location. A false
					// result or an exception is only logged, and the finally block carries on to
					// the restart.
					Logger.Info("Attempting to restore backup of agent.");
					try {
						if (!FileHelper.CopyDirectoryRecursively(backupDirectoryPath, installationOptions.AgentInstallLocation,
								true, true)) {
							statusMessage = $"Error restoring backup of agent files from {backupDirectoryPath} to {installationOptions.AgentInstallLocation}.";
							Logger.Error(statusMessage);
							DisplayUtils.DisplayError(statusMessage);
						}
					}
					catch (Exception _) {
						try {
							statusMessage = $"Error restoring backup of agent files from {backupDirectoryPath} to {installationOptions.AgentInstallLocation}.";
							Logger.Error(statusMessage);
							DisplayUtils.DisplayError(statusMessage);
						}
						catch { /* Don't know why this failed - go ahead and swallow this exception so we retain the original exception context. */ }
					}
				}

				/* If we fall down here and the upgrade failed, then we still 
				 * have an existing agent in the install directory. Try to start
				 * this agent again, as we may have started this operation when it was 
				 * already stopped - thus the agent can't get notifications or otherwise operate.
				 * 
				 * If we don't do this in a failure scenario, the client would have to manually 
				 * file through users, directories and files to find out what the current situation 
				 * was in terms of the agent files and state repository. 
				 */

				if (serviceStopped) {

					// This runs on any failure once the stop has been attempted, whether or not
					// the backup was restored, so that the agent is left running.
					try {
						statusMessage = "The upgrade was not completed. Thus, the agent is in an unknown state. Attempting to start the agent Windows service (Shift4WelbetorAgent).";
						Logger.Error(statusMessage);
						DisplayUtils.DisplayError(statusMessage);
						SentryLogger.CaptureMessage(statusMessage);

						int startAgentAttemptCount = 0;
						var agentFailedToStart = true;

						// Because of the post-increment, the loop makes attempts 1 to 5. When the
						// count is 4, the check passes, the count becomes 5, and the fifth attempt
						// runs; then 5 < 5 ends the loop. A failed attempt, including the fifth,
						// sleeps 60 seconds, so the worst case is five start timeouts plus five
						// minutes.
						while (startAgentAttemptCount++ < 5) {
							Logger.Info($"Attempting to start the agent. This is attempt number {startAgentAttemptCount}.");

							if (!ExternalProcessHelper.StartWindowsService("Shift4WelbetorAgent", 60)) {
								Logger.Info($"Start of agent failed. Will sleep {60} seconds and then try to start the agent again.");
								Thread.Sleep(new TimeSpan(0, 0, 60));
							} else {
								agentFailedToStart = false;
								break;
							}
						}

						// The flag stays true unless some attempt succeeded and broke out of the
						// loop.
						if (agentFailedToStart) {
							statusMessage = "The agent Windows service (Shift4WelbetorAgent) could not be started. This means that the agent is unreachable " +
								$"and will not respond to any scheduled tasks, and it requires manual intervention to restart it.";
							Logger.Fatal(statusMessage);
							DisplayUtils.DisplayError(statusMessage);
							SentryLogger.CaptureException(new Exception(statusMessage));
						}
						else {
							Logger.Info("Agent started successfully.");
						}
					}
					catch (Exception ex) {
						// Any exception from the restart loop is logged as fatal and sent to
						// Sentry without being rethrown, so nothing escapes the finally block from
						// here.
						statusMessage = "The agent Windows service (Shift4WelbetorAgent) could not be started. This means that the agent is unreachable " +
							$"and will not respond to any scheduled tasks, and it requires manual intervention to restart it.";
						Logger.Fatal(statusMessage);
						DisplayUtils.DisplayError(statusMessage);
						SentryLogger.CaptureException(new Exception(statusMessage, ex));
					}
				}

				// This is logged on every path, whether the upgrade succeeded or failed.
				Logger.Info("End");
			}
		}
	}
}
