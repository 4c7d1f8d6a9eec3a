using System;
using Telsarel.Products.Libraries.Contracts;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Entity for Single Sign On General Settings Pages
	/// </summary>
	[DataContract]
	public class SingleSignOnGeneralSettings : IAuditedEntity
	{
		/// <summary>
		/// Uniquely identifies a General Settings.
		/// </summary>
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Uniquely identifies a business entity.
		/// </summary>
		[DataMember]
		public int BusinessEntityId { get; set; }

		/// <summary>
		/// The ProvisionedId is the mid found on the MerchantMIDs Table.
		/// The mid is the merchants mid, And the businessEntityId is the manager.
		/// This declares what merchant a manager may set settings for.
		/// </summary>
		[DataMember]
		public int ProvisionedBusinessEntityId { get; set; }

		/// <summary>
		/// The application group in which this Background settings should apply.
		/// </summary>
		[DataMember]
		public int ApplicationGroupId { get; set; }

		/// <summary>
		/// Title of the page
		/// </summary>
		[DataMember]
		public string PageTitle { get; set; }

		/// <summary>
		/// Primary Color, may be a Hex Value that browsers read as a color, or the name of the color as a string.
		/// </summary>
		[DataMember]
		public string PrimaryColor { get; set; }

		/// <summary>
		/// Secondary Color, may be a Hex Value that browsers read as a color, or the name of the color as a string.
		/// </summary>
		[DataMember]
		public string SecondaryColor { get; set; }

		/// <summary>
		/// Accent Color, may be a Hex Value that browsers read as a color, or the name of the color as a string.
		/// </summary>
		[DataMember]
		public string AccentColor { get; set; }

		/// <summary>
		/// This is when the last update occured on a particular record.
		/// </summary>
		[DataMember]
		public DateTime LastUpdatedAt { get; set; }

		/// <summary>
		/// Identifies the last person to update that record.
		/// </summary>
		[DataMember]
		public int LastUpdatedBy { get; set; }
		
		/// <summary>
		/// Declares a separate URL to access images from for portal.
		/// </summary>
		[DataMember]
		public string BaseImageUrl { get; set; }

		/// <summary>
		/// The is for a backend process if a file upload is added, to track the version,
		/// and ensure browsers download the newest version of the file.
		/// </summary>
		[DataMember]
		public string VersionKey { get; set; }
	}
}
