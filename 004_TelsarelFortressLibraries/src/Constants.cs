/*
 * Holds the shared literal values the Fortress libraries compare against and build with: token
 * markers, yes/no flags, a username pattern, payment gateway response and sale codes, application
 * and setting identifiers, session keys, logo file names and default URL parts. Every member is a
 * compile-time const, so its value is copied into each referencing assembly when that assembly is
 * built. Changing a value here therefore has no effect on an already-built referencing assembly
 * until it is rebuilt.
 */
namespace Telsarel.Fortress.Libraries
{
    /// <summary>
    /// Constants used by Fortress.
    /// </summary>
    public static class Constants
    {
        #region * TOKEN ENCRYPTION / DECRYPTION *

        public const string ENCRYPTION_START_MARKER = "[[Encrypt(";
        public const string ENCRYPTION_END_MARKER = ")]]";

        public const string DECRYPTION_START_MARKER = "[[Decrypt(";
        /// <summary>
        /// The encrypt and decrypt end markers are the same string, ")]]", so only the start marker
        /// tells the two kinds of token apart; a search for an end marker will find either kind.
        /// </summary>
        public const string DECRYPTION_END_MARKER = ")]]";

        #endregion

        #region * SINGLE CHARACTERS *

        /// <summary>
        /// These hold the same values as the UTG error-indicator and CVV2 constants below, so a
        /// comparison against either set gives the same result.
        /// </summary>
        public const string SINGLE_CHARACTER_YES = "Y";
        public const string SINGLE_CHARACTER_NO = "N";

        #endregion

        #region * LOWERCASE WORDS *

        public const string LOWERCASE_YES = "yes";
        public const string LOWERCASE_NO = "no";

        #endregion

        #region * REGEX *

        /// <summary>
        /// Anchored at both ends, this allows 1 to 50 characters drawn from letters, digits,
        /// backslash, underscore, dot, hyphen, @ and +. For example, "user.name+1@host" (16
        /// characters) matches. An empty string fails the {1,50} count, and a name containing a
        /// space or a 51st character fails too.
        /// </summary>
        public const string USERNAME_REGEX = @"^[A-Za-z0-9\\_.\-@+]{1,50}$";

        #endregion

        #region * UTG *

        /// <summary>
        /// Gateway result codes are single uppercase letters, and C# string equality is
        /// case-sensitive by default, so "a" does not equal UTGRESPONSE_APPROVED.
        /// </summary>
        public const string UTGRESPONSE_APPROVED = "A";
        public const string UTGRESPONSE_DECLINED = "D";
        public const string UTGRESPONSE_CEILING = "C";
        public const string UTGRESPONSE_REFERRAL = "R";
        public const string UTGRESPONSE_ERRORINDICATOR_NO = "N";
        public const string UTGRESPONSE_ERRORINDICATOR_YES = "Y";
        public const string UTGRESPONSE_CVV2VALID_NO = "N";
        public const string UTGRESPONSE_CVV2VALID_YES = "Y";

        public const string SALEFLAG_CREDIT = "C";
        public const string SALEFLAG_REFUND = "R";
        public const string SALEFLAG_SALE   = "S";

        /// <summary>
        /// These are two-character strings, so the leading zero is kept; parsed as integers they
        /// would become 1 and 2.
        /// </summary>
        public const string P2PEDEVICETYPE_01 = "01";
        public const string P2PEDEVICETYPE_02 = "02";

        public const string VT4_REQUESTOR_REFERENCE = "VT4 Tran";

        /// <summary>
        /// This is a string, not an integer, so numeric use needs parsing; for example, int.Parse
        /// gives 30.
        /// </summary>
        public const string RECEIPT_TEXT_COLUMNS = "30";

        /// <summary>
        /// Gift card function codes are integers 1 to 3, unlike the string codes above them.
        /// </summary>
        public const int GIFTCARD_FUNCTION_ACTIVATE = 1;
        public const int GIFTCARD_FUNCTION_RELOAD = 2;
        public const int GIFTCARD_FUNCTION_DEACTIVATE = 3;

        #endregion

        #region * DATABASE *

        public const int ERROR_CODE_PRIMARY_MERCHANT_DATABASE_OFFLINE = 9847;

        #endregion

        #region * SECURITY SETTINGS *

        public const int TOPLEVELORGANIZATION_PARENTID = 0;

        public const string SETTINGGROUP_BUSINESSENTITYTHEME = "BusinessEntityTheme";
        public const string SETTINGGROUP_SINGLESIGNONTHEME   = "SingleSignOnTheme";
        public const string SETTINGGROUP_SINGLESIGNONPAGES   = "SingleSignOnPages";
        public const string SETTINGGROUP_SECURITYSETTINGS    = "SecuritySettings";

        public const string SETTINGNAME_SETTINGS         = "Settings";
        public const string SETTINGNAME_LANDINGPAGE      = "LandingPage";
        public const string SETTINGNAME_LOGINPAGE        = "LoginPage";
        public const string SETTINGNAME_PASSWORDSETTINGS = "PasswordSettings";
        
        /// <summary>
        /// Group ids 1 to 4 run Fortress, VT4, WELBETOR, SSO. The application ids below put the two
        /// VT4 entries first, so Fortress is group 1 but application 3, and SSO is group 4 but
        /// application 5.
        /// </summary>
        public const int FORTRESS_APPLICATION_GROUP_ID = 1;
        public const int VT4_APPLICATION_GROUP_ID      = 2;
        public const int WELBETOR_APPLICATION_GROUP_ID     = 3;
        public const int SSO_APPLICATION_GROUP_ID      = 4;

        public const string SETTINGGROUP_BUSINESSENTITYEMAILTEMPLATES = "BusinessEntityEmailTemplates";

        /// <summary>
        /// Application ids VT4 app 1, VT4 web 2, Fortress 3, WELBETOR 4 and SSO 5 are a different
        /// numbering from the group ids above.
        /// </summary>
        public const int VT4_APP_APPLICATION_ID = 1; //App wrapper
        public const int VT4_WEB_APPLICATION_ID = 2; //Virtual terminal
        public const int FORTRESS_APPLICATION_ID = 3;
        public const int WELBETOR_APPLICATION_ID     = 4;
        public const int SSO_APPLICATION_ID      = 5;

        #endregion

        #region * SESSION *

        public const string CALL_CONTEXT_USER_KEY_FORTRESS = "Fortress.Services.CurrentUser";

        /// <summary>
        /// Primary and accent default to the same blue value; secondary defaults to white.
        /// </summary>
        public const string SSO_THEME_DEFAULT_PRIMARY_COLOR   = "#136EF6";
        public const string SSO_THEME_DEFAULT_SECONDARY_COLOR = "#FFFFFF";
        public const string SSO_THEME_DEFAULT_ACCENT_COLOR    = "#136EF6";

        /// <summary>
        /// Each cached session value has a companion VersionKey entry, giving three pairs: panels,
        /// CSS and page title.
        /// </summary>
        public const string SESSION_KEY_SSOPANELS                    = "ssoPanels";
        public const string SESSION_KEY_SSOPANELS_VERSIONKEY         = "ssoPanelsVersionKey";
        public const string SESSION_KEY_DYNAMICCSS                   = "dynamicCss";
        public const string SESSION_KEY_DYNAMICCSS_VERSIONKEY        = "dynamicCssVersionKey";
        public const string SESSION_KEY_THEMEPAGETITLE               = "themePageTitle";
        public const string SESSION_KEY_THEMEPAGETITLE_VERSIONKEY    = "themePageTitleVersionKey";

        #endregion

        #region * FILES *

        /// <summary>
        /// VT4 and the default share logo.bin, so those two cannot be told apart by file name. The
        /// numeric suffixes here (1 for Fortress, 2 for WELBETOR) do not match those of the
        /// app-grid names (1 and 3), so one name cannot be derived from the other.
        /// </summary>
        public const string LOGO_IMAGE_FILENAME_FORTRESS = "logo1.bin";
        public const string LOGO_IMAGE_FILENAME_VT4      = "logo.bin";
        public const string LOGO_IMAGE_FILENAME_WELBETOR     = "logo2.bin";
        public const string LOGO_IMAGE_FILENAME_DEFAULT  = "logo.bin";

        public const string LOGO_APPGRID_IMAGE_FILENAME_FORTRESS = "appGridLogo1.bin";
        public const string LOGO_APPGRID_IMAGE_FILENAME_VT4      = "appGridLogo.bin";
        public const string LOGO_APPGRID_IMAGE_FILENAME_WELBETOR     = "appGridLogo3.bin";
        public const string LOGO_APPGRID_IMAGE_FILENAME_DEFAULT  = "appGridLogo.bin";

        /// <summary>
        /// The clientId number in these SSO file names matches the application ids above: Fortress
        /// 3, VT4 web 2, WELBETOR 4. The default uses 0, which is not any application id.
        /// </summary>
        public const string LOGO_IMAGE_FILENAME_SSO_FORTRESS = "logo-clientId3-header.bin";
        public const string LOGO_IMAGE_FILENAME_SSO_VT4      = "logo-clientId2-header.bin";
        public const string LOGO_IMAGE_FILENAME_SSO_WELBETOR     = "logo-clientId4-header.bin";
        public const string LOGO_IMAGE_FILENAME_SSO_DEFAULT  = "logo-clientId0-header.bin";
        #endregion

        #region * TABLES - APPLICATION RECORD SUBDOMAINS *

        /// <summary>
        /// Letter case differs between these defaults ("Vt4web" has a capital letter, the others
        /// are lowercase), and ordinary C# string comparison treats case as significant.
        /// </summary>
        public const string APP_RECORD_4TRESS_SUBDOMAIN_DEFAULT = "4tress";
        public const string APP_RECORD_VT4_SUBDOMAIN_DEFAULT = "Vt4web";
        public const string APP_RECORD_WELBETOR_SUBDOMAIN_DEFAULT = "welbetor";
        public const string APP_RECORD_SSO_SUBDOMAIN_DEFAULT = "sso";

        #endregion

        #region * TABLES - APPLICATION RECORD DOMAINS *

        public const string APP_RECORD_DOMAIN_DEFAULT = "posportal.example";

        #endregion

        #region * TABLES - APPLICATION RECORD HTTPPROTOCOLS *

        /// <summary>
        /// These are bare scheme names with no "://" suffix.
        /// </summary>
        public const string APP_RECORD_SECURE_HTTPPROTOCOL = "https";
        public const string APP_RECORD_INSECURE_HTTPPROTOCOL = "http";
        #endregion
    }
}
