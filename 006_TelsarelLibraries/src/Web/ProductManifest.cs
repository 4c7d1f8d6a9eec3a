using System.Collections.Generic;

namespace Telsarel.Libraries.Web
{
    /// <summary>
    /// This class represents the information that is contained in the deployment manifest file.
    /// </summary>
    public class ProductManifest
    {
        /// <summary>
        /// A list of information about available products.
        /// </summary>
        public List<ProductInformation> Product { get; set; }
    }
}
