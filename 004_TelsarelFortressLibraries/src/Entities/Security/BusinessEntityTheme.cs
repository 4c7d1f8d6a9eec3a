/*
 * Branding for a business entity and application group: colors, image locations, company and
 * support contacts, app name, domain and page title. The DEFAULT_ constants are never used inside
 * this class, so any fallback to them happens in the code that reads a theme.
 */
using System;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class BusinessEntityTheme
    {
        #region Constants
        public const string DEFAULT_APPNAME = "4tress";
        public const string DEFAULT_COMPANYNAME = "Example Vendor Inc.";
        public const string DEFAULT_EMAILFROM = "support@vendor.example";
        public const string DEFAULT_SUPPORTPHONE = "555.555.0100, option 2";
        public const string DEFAULT_DOMAIN = "pos.vendor.example";
        /// <summary>
        /// Defined as DEFAULT_EMAILFROM, so the two always match. Because these are const, their
        /// values are compiled into calling assemblies, and a change takes effect only after those
        /// assemblies are rebuilt.
        /// </summary>
        public const string DEFAULT_SUPPORTEMAIL = DEFAULT_EMAILFROM;

        #endregion

        #region Properties

        [DataMember]
        public int Id { get; set; } 
        [DataMember]
        public int BusinessEntityId { get; set; }
        [DataMember]
        public int ProvisionedBusinessEntityId { get; set; }
        [DataMember]
        public int ApplicationGroupId { get; set; }
        [DataMember]
        public string PrimaryColor { get; set; }
        [DataMember]
        public string SecondaryColor { get; set; }
        [DataMember]
        public string AccentColor { get; set; }
        /// <summary>
        /// Nullable, unlike the non-null LastUpdateUserId beside it.
        /// </summary>
        [DataMember]
        public DateTime? LastUpdateDateTime { get; set; }
        [DataMember]
        public int LastUpdateUserId { get; set; }
        [DataMember]
        public string BaseImageUrl { get; set; }
        /// <summary>
        /// GUID and VersionKey are strings here and compare as text, unlike the Guid-typed
        /// VersionKey in BusinessEntitySettings.
        /// </summary>
        [DataMember]
        public string GUID { get; set; }
        [DataMember]
        public string BaseImagePath { get; set; }
        [DataMember]
        public string CompanyName { get; set; }
        [DataMember]
        public string EmailFrom { get; set; }
        [DataMember]
        public string SupportPhone { get; set; }
        [DataMember]
        public string SupportEmail { get; set; }
        [DataMember]
        public string AppName { get; set; }
        [DataMember]
        public string Domain { get; set; }
        [DataMember]
        public string PageTitle { get; set; }
        [DataMember]
        public string VersionKey { get; set; }
        #endregion
    }
}
