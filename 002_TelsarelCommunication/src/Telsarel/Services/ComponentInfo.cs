namespace Telsarel.Services
{
    internal static class ComponentInfo
    {
        public const string COMPANY = @"Telsarel Payments";
        public const string COPYRIGHT = @"Copyright ©Telsarel Payments 2020";
        /// <summary>
        /// Its four dot-separated parts match the separate version constants below.
        /// </summary>
        public const string FULL_VERSION = @"2.0.1060.609";

        private const string MAJOR_VERSION = "2";
        private const string MINOR_VERSION = "0";
        private const string RELEASE_NUMBER = "1060";
        private const string REVISION_NUMBER = "609";
        private const string COPYRIGHT_YEAR = "2020";

        public const string ENVIRONMENT = "A1";
    }
}
