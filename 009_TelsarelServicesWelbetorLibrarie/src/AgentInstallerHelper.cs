/*
 * Holds the file, service and settings names used when installing and upgrading the agent and UTG,
 * builds timestamped working folders under the shared program-data folder, deletes the agent state
 * file, and resolves product download locations from a manifest.
 * GetLatestGeneralAvailabilityDownloadLocation checks the product name and its manifest URI
 * setting, then calls GetProductManifest. GetProductManifest reads the URI from settings and hands
 * it to ProductManifestParser. The returned products are scanned for a general-availability entry.
 * Settings are re-read on every property access, and each folder property builds a new timestamp
 * on every read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Settings;
using Telsarel.Libraries.Web;

namespace Telsarel.Services.Welbetor.Libraries
{
    public static class AgentInstallerHelper
    {
        #region Fields

        /// <summary>
        /// Named after the declaring type and shared by every method here, each of which logs Begin
        /// and End around its work.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// "Agent" and "UTG2" are the only names the manifest lookups accept; they are compared
        /// case-insensitively, so "agent" or "utg2" also match.
        /// </summary>
        public const string AgentManifestProductName = "Agent";
        public const string UtgManifestProductName = "UTG2";
        public const string AgentInstallerFilename = "agent.zip";
        public const string AgentExecutableFilename = "agent.exe";
        public const string AgentServiceName = "Shift4WelbetorAgent";
        public const string AgentServiceDisplayName = "Telsarel Welbetor Agent";
        public const string ComponentsJsonFilename = "components.json";
        public const string ConfigJsonFilename = "config.json";
        public const string AgentAwsApiKeySettingName = "Agent:AwsApiKey";
        public const string AgentSentryIoEnvironmentSettingName = "Agent:SentryIoEnvironment";
        public const string AgentFileSignatureApiUrlSettingName = "Agent:FileSignatureApiUrl";
        public const string AgentMasterKeySettingName = "Agent:MasterKey";
        public const string UtgExecutableFilename = "utg2.exe";
        public const string UtgServiceExecutableFilename = "utg2Svc.exe";
        public const string UtgStandaloneProcessName = "Utg2";
        public const string UtgServiceProcessName = "Telsarel UTG2";
        public const string UtgInstallerFilename = "utg2setup.exe";
        public const string UtgExecutableDirectoryName = "utg2";
        public const string UtgCertificatesSubdirectoryName = "certificates";
        public const string CommandCenterInstallerFilename = "commandcentersetup.exe";
        public const string CommandCenterInstallerWrapperFilename = "setup.ps1";
        public const string VerificationCodeJsonFilename = "verification_code.json";
        public const string MachineInfoJsonFilename = "machine_info.json";
        public const string PartialConfigJsonFilename = "partial_config.json";
        public const string FullConfigJsonFilename = "full_config.json";
        public const string MsiexecExecutableFilename = "msiexec";
        public const string AgentDirectoryName = "agent";
        public const string InstallerDirectoryName = "installer";
        public const string UtgDirectoryName = "utg";
        public const string MicrosBridgeDirectoryName = "micros-bridge";
        public const int AgentUpgradeTimeoutSeconds = 60;
        /// <summary>
        /// Looked up through SettingsHelper each time AgentManifestFileUri or UtgManifestFileUri is
        /// read; private so callers go through those properties.
        /// </summary>
        private const string AgentManifestFileUriSettingName = "Service:AgentManifestFileUri";
        private const string UtgManifestFileUriSettingName = "Service:UtgManifestFileUri";

        #endregion

        #region UTG

        /// <summary>
        /// Listed without a leading dot; this is a mutable static list, so a change made through it
        /// is seen by every caller.
        /// </summary>
        public static List<string> UtgFirmwareFileExtensions = new List<string> { "ogz", "pgz" };
        public const string UtgFormsFilename = "forms.tgz";

        #endregion

        #region Directories

        /// <summary>
        /// Evaluated anew on every read, in UTC with one-second precision: reads within the same
        /// second match, and reads across a second boundary differ.
        /// </summary>
        public static string Timestamp => DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");
        /// <summary>
        /// Each of these name properties calls Timestamp again, giving the prefix plus an
        /// eight-digit date, a hyphen and a six-digit time.
        /// </summary>
        public static string BackupDirectoryName => "backup-" + Timestamp;
        public static string InstallationDirectoryName => "installation-" + Timestamp;
        public static string UpgradeDirectoryName => "upgrade-" + Timestamp;
        public static string FormsFileDownloadDirectoryName => "forms-" + Timestamp;

        /// <summary>
        /// All these folders sit under ProgramDataDirectory, e.g.
        /// ...\telsarel.welbetor\agent\backup-&lt;stamp&gt;.
        /// </summary>
        public static string AgentBackupDirectory => Path.Combine(Constants.ProgramDataDirectory, AgentDirectoryName, BackupDirectoryName);
        /// <summary>
        /// Every read builds a fresh timestamp. A caller that needs the same folder twice, for
        /// example to create it and then copy into it, must read the property once and keep the
        /// string.
        /// </summary>
        public static string AgentInstallationDirectory => Path.Combine(Constants.ProgramDataDirectory, AgentDirectoryName, InstallationDirectoryName);
        /// <summary>
        /// Upgrade folders go under the installer folder, not the agent folder, unlike the backup
        /// and installation folders above.
        /// </summary>
        public static string AgentUpgradeDirectory => Path.Combine(Constants.ProgramDataDirectory, InstallerDirectoryName, UpgradeDirectoryName);
        public static string UtgFormsFileDownloadDirectory => Path.Combine(Constants.ProgramDataDirectory, UtgDirectoryName, FormsFileDownloadDirectoryName);
        public static string MicrosBridgeInstallationDirectory => Path.Combine(Constants.ProgramDataDirectory, MicrosBridgeDirectoryName, InstallationDirectoryName);

        #endregion

        #region AgentState

        /// <summary>
        /// Returns the path that Constants fixes once at type initialization.
        /// </summary>
        public static string AgentStateRepositoryFileLocation => Constants.AgentStateRepositoryFileLocation;

        /// <summary>
        /// Returns true when File.Delete completes, including when the file is already absent,
        /// because File.Delete does not throw for a missing file. Any exception, such as a missing
        /// directory, a locked file or denied access, is logged and gives false.
        /// </summary>
        public static bool DeleteAgentStateRepositoryFile()
        {
            Logger.Info("Begin");

            var result = false;

            try
            {
                File.Delete(Constants.AgentStateRepositoryFileLocation);

                // result is assigned before each return so the finally block logs the value
                // actually returned.
                result = true;

                return result;
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred deleting the agent state repository file.", ex);

                result = false;

                return result;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Read from configuration on every access with nothing cached; a null or whitespace value
        /// counts as missing in both lookup methods.
        /// </summary>
        public static string AgentManifestFileUri => SettingsHelper.GetStringSetting(AgentManifestFileUriSettingName);
        public static string UtgManifestFileUri => SettingsHelper.GetStringSetting(UtgManifestFileUriSettingName);


        /// <summary>
        /// Returns the download location of the first product flagged GeneralAvailability, in
        /// manifest order. If there is none and the flag is true, it returns the first product of
        /// any kind; otherwise it returns an empty string. An unknown name or a missing URI setting
        /// throws ArgumentException, which the catch logs and rethrows. A manifest that could not
        /// be fetched gives an empty string.
        /// </summary>
        public static string GetLatestGeneralAvailabilityDownloadLocation(string productName, bool useLatestIfGeneralAvailabilityNotFound = false)
        {
            Logger.Info("Begin: productName={0}, useLatestIfGeneralAvailabilityNotFound={1}", productName, useLatestIfGeneralAvailabilityNotFound);

            var result = string.Empty;

            try
            {
                ProductManifest productManifest;
                String message;

                // The setting is checked here, and not only in GetProductManifest, so a missing
                // URI reaches the caller as an exception; GetProductManifest on its own would
                // swallow it and return null.
                if (String.Equals(productName, AgentManifestProductName, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(AgentManifestFileUri))
                    {
                        message = "The Agent manifest file setting in the config file (Service:AgentManifestFileUri) is null or empty. This setting is needed to retrieve the latest Agent version download location.";

                        Logger.Warn(message);

                        throw new ArgumentException(message);
                    }

                    productManifest = GetProductManifest(AgentManifestProductName);
                }
                else if (String.Equals(productName, UtgManifestProductName, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(UtgManifestFileUri))
                    {
                        message = "The UTG manifest file setting in the config file (Service:UtgManifestFileUri) is null or empty. This setting is needed to retrieve the latest UTG version download location.";

                        Logger.Warn(message);

                        throw new ArgumentException(message);
                    }

                    productManifest = GetProductManifest(UtgManifestProductName);
                }
                else
                {
                    message = "The product name (" + productName + ") is invalid.";

                    Logger.Info(message);

                    throw new ArgumentException(message);
                }

                // GetProductManifest turns every failure into null, so a fetch or parse error ends
                // up here as an empty string.
                if (productManifest == null)
                {
                    Logger.Info("Could not download the product manifest file (productName=" + productName + "). Returning empty string.");
                    return result;
                }

                message = "Downloaded the product manifest. (productName=" + productName + ")";
                Logger.Info(message);

                // The first GA entry wins. For example, products [3.0 non-GA, 2.9 GA, 2.8 GA]
                // return the location of 2.9.
                foreach (var productInformation in productManifest.Product)
                {
                    // Look for the GA product and return its info.

                    if (productInformation.GeneralAvailability)
                    {
                        message = "Found the newest GA version. Version=" + productInformation.Version + ", DownloadLocation=" + productInformation.DownloadLocation;
                        Logger.Info(message);

                        result = productInformation.DownloadLocation;

                        return result;
                    }

                    // Runs once for each non-GA entry before a GA one is found, so this message
                    // can appear several times in one call.
                    message = string.Format("The manifest file contains {0} products, but no GA version was found.", productManifest.Product.Count);
                    Logger.Info(message);
                }

                // The fallback takes the first product in manifest order; versions are not
                // compared.
                if (useLatestIfGeneralAvailabilityNotFound)
                {
                    // No GA version was found. Return the first product.

                    message = "Did not find any GA versions in the manifest file. Attempting to get the latest (non-GA) version.";
                    Logger.Info(message);

                    // The Any() guard keeps First() from throwing InvalidOperationException on an
                    // empty product list.
                    if (productManifest.Product.Any())
                    {
                        result = productManifest.Product.First().DownloadLocation;

                        return result;
                    }

                    Logger.Info("The manifest file is empty (no products were found). This could indicate a problem with the contents of the manifest. Returning empty string.");

                    return result;
                }

                message = "Did not find any GA versions in the manifest file, and useLatestIfGeneralAvailabilityNotFound was set to false. This could indicate a problem with the contents of the manifest. Returning empty string.";
                Logger.Warn(message);

                return result;
            }
            catch (Exception ex)
            {
                // Logged and rethrown unchanged; the finally block still logs End with result,
                // which is still the empty string at that point.
                Logger.Info("An error has occurred while retrieving the latest GA product download location.", ex);

                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Returns null instead of throwing. The ArgumentException for an unknown name or a missing
        /// URI, and any exception from ProductManifestParser, are all caught below, logged and
        /// turned into a null result.
        /// </summary>
        public static ProductManifest GetProductManifest(string productName)
        {
            Logger.Info("Begin: productName={0}", productName);

            ProductManifest result = null;

            try
            {
                if (String.Equals(productName, AgentManifestProductName, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(AgentManifestFileUri))
                    {
                        var message = "The Agent manifest file setting in the config file (Service:AgentManifestFileUri) is null or empty. This setting is needed to retrieve the latest Agent version download location.";

                        Logger.Warn(message);

                        throw new ArgumentException(message);
                    }

                    result = ProductManifestParser.GetProductManifest(AgentManifestFileUri);

                    return result;
                }

                if (String.Equals(productName, UtgManifestProductName, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(UtgManifestFileUri))
                    {
                        var message = "The UTG manifest file setting in the config file (Service:UtgManifestFileUri) is null or empty. This setting is needed to retrieve the latest UTG version download location.";

                        Logger.Warn(message);

                        throw new ArgumentException(message);
                    }

                    result = ProductManifestParser.GetProductManifest(UtgManifestFileUri);

                    return result;
                }

                // Reached only when the name matches neither product name.
                var message2 = "The product name \"" + productName + "\" is invalid.";

                Logger.Info(message2);

                throw new ArgumentException(message2);
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred retrieving the product manifest file.", ex);

                // result is still null here, because every successful branch returns before any
                // exception can occur.
                return result;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        #endregion
    }
}
