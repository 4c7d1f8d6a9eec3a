namespace Telsarel.Services
{
    internal static class ComponentInfo
    {
        // Component descriptive information
        public const string COMPANY = "Telsarel Payments";

        // Copyright date
        private const string COPYRIGHT_YEAR = "2020";
        public const string COPYRIGHT = "Copyright ©" + COMPANY + " " + COPYRIGHT_YEAR;

        //
		// Component Version Information
        // 
        public const string FULL_VERSION = "2.0.1060.609";
        /// <summary>
        /// The four parts below match FULL_VERSION. Change them together with it.
        /// </summary>
        private const string MAJOR_VERSION = "2"; // Major Version
        private const string MINOR_VERSION = "0"; // Minor Version
        private const string RELEASE_NUMBER = "1060"; // Release Number
        private const string REVISION_NUMBER = "609"; // Revision Number
        
        //
        // Environment Information
        //
        public const string ENVIRONMENT = "A1";
    }
}
