//Service Version Info.
namespace Telsarel.Services
{
    /// <summary>
    /// Internal, so these values are only visible to this assembly.
    /// </summary>
    internal static class ComponentInfo
    {
        public const string COMPANY = "Telsarel Payments";

        private const string COPYRIGHT_YEAR = "2020";
        public const string COPYRIGHT = "Copyright ©" + ComponentInfo.COMPANY + " " + COPYRIGHT_YEAR;

        /// <summary>
        /// Joins four parts into "2.0.1060.609"; the private parts below may be declared after use
        /// because they are constants.
        /// </summary>
        public const string FULL_VERSION = MAJOR_VERSION + "." + MINOR_VERSION + "." + RELEASE_NUMBER + "." + REVISION_NUMBER;
        
        private const string MAJOR_VERSION = "2";
        private const string MINOR_VERSION = "0";

          private const string RELEASE_NUMBER = "1060";
          private const string REVISION_NUMBER = "609"; 

        /// <summary>
        /// Denotes which AWS environment the Libraries are intended for.
        /// Valid values include 'A1', 'B1', etc.
        /// </summary>
        public const string ENVIRONMENT = "A1";
    }
}
