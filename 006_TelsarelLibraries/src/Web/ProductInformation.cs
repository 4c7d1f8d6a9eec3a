namespace Telsarel.Libraries.Web
{
    /// <summary>
    /// This class represents the information that is contained in the deployment manifest file.
    /// </summary>
    public class ProductInformation
    {
        /// <summary>
        /// The name of the product this information is for.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The version of the product this information is for.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The location at which the product can be downloaded.
        /// </summary>
        public string DownloadLocation { get; set; }

        /// <summary>
        /// Whether or not the product is generally available.
        /// </summary>
        public bool GeneralAvailability { get; set; }
    }
}
