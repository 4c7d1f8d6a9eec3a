using Telsarel.Libraries.Logging;
using System.Reflection;

namespace Telsarel.Libraries.Aws
{
    public static class AwsHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string DefaultProtocol = "https";
        public const string DefaultRegion = "us-west-2";
        public const string SubdomainPrefix = "s3";
        public const string AmazonAwsDomain = "amazonaws.com";
        public const string BucketDelimiter = "/";

        /// <summary>
        /// The result always ends with the delimiter, so object keys can be appended directly; the
        /// region is inserted as given, with no validation.
        /// </summary>
        public static string ToUri(this string bucketName, string region = DefaultRegion)
        {
            return $"{DefaultProtocol}://{bucketName}.{SubdomainPrefix}-{region}.{AmazonAwsDomain}{BucketDelimiter}";
        }
    }
}
