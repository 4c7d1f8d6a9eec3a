namespace Telsarel.Services
{
    internal static class ComponentInfo
    {
        public const string COMPANY = "Telsarel Payments";
        private const string COPYRIGHT_YEAR = "2020";
        public const string COPYRIGHT = "Copyright ©" + COMPANY + " " + COPYRIGHT_YEAR;

        private const string MAJOR_VERSION = "2";
        private const string MINOR_VERSION = "0";
        private const string RELEASE_NUMBER = "1060";
        private const string REVISION_NUMBER = "609";
        /// <summary>
        /// These constants are combined at compile time into a four-part version string.
        /// </summary>
        public const string FULL_VERSION = MAJOR_VERSION + "." + MINOR_VERSION + "." + RELEASE_NUMBER + "." + REVISION_NUMBER;

        public const string ENVIRONMENT = "A1";
    }
}
