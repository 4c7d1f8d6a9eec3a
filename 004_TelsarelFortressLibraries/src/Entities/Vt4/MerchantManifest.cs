/*
 * Bundles one merchant's data into a single data contract: identity and currency fields, sale and
 * refund flags, general and theme settings, the full MerchantSettings, and lists of shelf items,
 * accessories, modifiers, modifier sets and shelf categories. It holds data only, and each list is
 * null until it is filled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	/// <summary>
	/// This class represents a Custom Manifest
	/// </summary>
	[DataContract]
	public class MerchantManifest
	{
		//Table columns
		[DataMember]
		public int Id { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public string BaseImagePath { get; set; }
		/// <summary>
		/// These three currency fields repeat the ones on MerchantSettingsGeneral; nothing here
		/// keeps the two copies in step.
		/// </summary>
		[DataMember]
		public string CurrencyAbbreviation { get; set; }
		[DataMember]
		public string CurrencySymbol { get; set; }
		[DataMember]
		public string CurrencyCode { get; set; }
		[DataMember]
		public bool HasSales { get; set; }
		[DataMember]
		public bool HasRefunds { get; set; }
		[DataMember]
		public DateTime LastUpdateDateTime { get; set; }
		[DataMember]
		public int LastUpdateUserId { get; set; }
		/// <summary>
		/// Typed as GeneralSettings, not MerchantSettingsGeneral as on Settings.General, so the two
		/// general sections are not interchangeable.
		/// </summary>
		[DataMember]
		public GeneralSettings General { get; set; }
		/// <summary>
		/// Typed as ThemeSettings, which is a separate type from MerchantSettingsTheme.
		/// </summary>
		[DataMember]
		public ThemeSettings Theme { get; set; }
		[DataMember]
		public List<Item> ShelfItems { get; set; }
		[DataMember]
		public List<Accessory> Accessories { get; set; }
		[DataMember]
		public MerchantSettings Settings { get; set; }
		[DataMember]
		public List<Modifier> Modifiers { get; set; }
		[DataMember]
		public List<ModifierSet> ModifierSets { get; set; }
		[DataMember]
		public List<ShelfCategory> ShelfCategories { get; set; }
	}
}
