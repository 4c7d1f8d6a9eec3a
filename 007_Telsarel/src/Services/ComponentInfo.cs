namespace Telsarel.Services
{
    static class ComponentInfo
    {
        public const string COMPANY = "Telsarel Payments";
        private const string COPYRIGHT_YEAR = "2020";
        public const string COPYRIGHT = "Copyright ©" + ComponentInfo.COMPANY + " " + ComponentInfo.COPYRIGHT_YEAR;
        /// <summary>
        /// Const fields may refer to constants declared further down, so this evaluates to
        /// "2.0.1060.609".
        /// </summary>
        public const string FULL_VERSION = ComponentInfo.MAJOR_VERSION + "." + ComponentInfo.MINOR_VERSION + "." + ComponentInfo.RELEASE_NUMBER + "." + ComponentInfo.REVISION_NUMBER;
        private const string MAJOR_VERSION = "2";
        private const string MINOR_VERSION = "0";
        private const string RELEASE_NUMBER = "1060";
        private const string REVISION_NUMBER = "609";
        public const string ENVIRONMENT = "A1";
    }
}
