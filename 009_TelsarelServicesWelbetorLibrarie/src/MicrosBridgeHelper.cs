/*
 * Builds the download locations for the Micros bridge from the configured AWS region and bucket.
 * The bucket URI comes from settings through AwsHelper.ToUri. The manifest and include-file URIs
 * append a file name to it through UriHelpers. The installer URI is looked up by product name in
 * the downloaded manifest. Missing settings are logged and give an empty bucket URI instead of an
 * exception; other errors are logged and rethrown.
 */
using System;
using System.IO;
using System.Reflection;
using Telsarel.Libraries.Aws;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Settings;
using Telsarel.Libraries.Web;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries
{
    public static class MicrosBridgeHelper
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string AwsRegionSettingName = "Service:AwsRegion";
        private const string AwsMicrosBridgeBucketNameSettingName = "Service:AwsMicrosBridgeBucketName";
        private const string ManifestFilename = "manifest.json";
        /// <summary>
        /// Published in the bucket root next to the manifest, as
        /// GetMicrosBridgeIncludeFileDownloadUri shows.
        /// </summary>
        public const string IncludeFileFilename = "shift4include.isl";

        /// <summary>
        /// Built with Path.Combine, so on Windows it reads res\pos\etc; it is a relative fragment
        /// to be combined with another root.
        /// </summary>
        public static string MicrosInstallLocationPathFragment = Path.Combine("res", "pos", "etc");

        #endregion

        #region AWS

        /// <summary>
        /// Returns "" when either setting is null or whitespace. The region is checked first, so
        /// when both are missing only the region warning is logged. Settings are re-read on every
        /// call.
        /// </summary>
        public static string GetAwsMicrosBridgeBucketUri()
        {
            Logger.Info("Begin");

            var result = "";

            try
            {
                var awsRegion = SettingsHelper.GetStringSetting(AwsRegionSettingName);
                string message;

                if (string.IsNullOrWhiteSpace(awsRegion))
                {
                    message = "The " + AwsRegionSettingName + " setting is null or empty. This means that the setting is likely missing from the application's config file.";
                    Logger.Warn(message);

                    return result;
                }

                var micrsoBridgeAwsBucketName = SettingsHelper.GetStringSetting(AwsMicrosBridgeBucketNameSettingName);

                if (string.IsNullOrWhiteSpace(micrsoBridgeAwsBucketName))
                {
                    message = "The " + AwsMicrosBridgeBucketNameSettingName + " setting is null or empty. This means that the setting is likely missing from the application's config file.";
                    Logger.Warn(message);

                    return result;
                }

                message = "AWS Settings: region=" + awsRegion + ", bucketName=" + micrsoBridgeAwsBucketName;
                Logger.Info(message);

                result = AwsHelper.ToUri(micrsoBridgeAwsBucketName, awsRegion);

                return result;
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred while getting the AWS Micros Bridge files URI.", ex);

                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        public static string GetMicrosBridgeManifestFileUri()
        {
            Logger.Info("Begin");

            var result = "";

            try
            {
                // The bucket URI may be empty when settings are missing; the merge still runs, and
                // what it returns then depends on UriHelpers.
                result = UriHelpers.MergeRelativeUrlPaths(GetAwsMicrosBridgeBucketUri(), ManifestFilename);

                return result;
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred while getting the Micros Bridge manifest file URI.", ex);

                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Unknown returns "" without any download. Any other value downloads the manifest again on
        /// every call.
        /// </summary>
        public static string GetMicrosBridgeInstallerDownloadUri(MicrosProduct product)
        {
            Logger.Info("Begin: Parameters: product={0}", product);

            var result = "";

            try
            {
                if (product == MicrosProduct.Unknown)
                {
                    Logger.Info(string.Format("The Micros product is set to {0}. Returning.", MicrosProduct.Unknown));

                    return result;
                }

                var productManifest = ProductManifestParser.GetProductManifest(GetMicrosBridgeManifestFileUri());

                foreach (var productInformation in productManifest.Product)
                {
                    // string.Equals here is an ordinal, case-sensitive comparison against the enum
                    // member name. The first matching entry wins, and no match leaves result as
                    // "".
                    if (productInformation.Name.Equals(product.ToString()))
                    {
                        result = productInformation.DownloadLocation;

                        return result;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // Exceptions from the manifest download or the scan, including a null manifest,
                // are logged and rethrown.
                Logger.Info("An error has occurred while retrieving the Micros Bridge installer download URI.", ex);

                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        public static string GetMicrosBridgeIncludeFileDownloadUri()
        {
            Logger.Info("Begin");

            var result = "";

            try
            {
                result = UriHelpers.MergeRelativeUrlPaths(GetAwsMicrosBridgeBucketUri(), IncludeFileFilename);

                return result;
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred while retrieving the Micros Bridge installer download URI.", ex);

                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        #endregion
    }
}
