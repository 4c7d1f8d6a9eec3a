using Newtonsoft.Json;
using Telsarel.Libraries.Arguments;
using Telsarel.Libraries.Logging;
using System;
using System.Reflection;

namespace Telsarel.Libraries.Web
{
    /// <summary>
    /// This class contains helper methods used to use/parse the product manifest file.
    /// </summary>
    public static class ProductManifestParser
    {
        #region Constants

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Methods

        /// <summary>
        /// Gets and deserializes the contents of the product manifest file.
        /// </summary>
        /// <param name="manifestFileUri">The uri of the manifest file.</param>
        /// <returns>The Product Manifest.</returns>
        public static ProductManifest GetProductManifest(string manifestFileUri)
        {
            Logger.Info("Begin: Parameters: manifestFileUri={0}", manifestFileUri);
            ProductManifest result = null;

            try
            {
                // A null or blank URI throws here, but the catch below swallows it, so the method
                // returns null instead of throwing.
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(manifestFileUri, "manifestFileUri");

                Logger.Info("Downloading manifest file from " + manifestFileUri + ".");
                // A failed download returns an empty string rather than throwing. It then reaches
                // the deserializer, and Json.NET returns null for empty input.
                var contents = HttpClientHelper.GetContentsAsString(manifestFileUri);
                Logger.Debug("Raw manifest file contents: {0}", contents);

                // JSON properties map to ProductManifest by name. "Product" fills the list of
                // ProductInformation entries, and fields that are missing keep their defaults.
                result = JsonConvert.DeserializeObject<ProductManifest>(contents);
                Logger.Info("Downloaded and deserialized the manifest file successfully.");

                return result;
            }
            catch (Exception ex)
            {
                // Errors from a bad URI or from malformed JSON are logged and swallowed. Callers
                // must treat a null result as "no manifest".
                Logger.Info("An error has occurred retrieving the manifest file.", ex);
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
