/*
 * Describes one modifier of a merchant, with its name, unit price and default selection. It also
 * carries its links to items (ItemModifier) and to modifier sets (ModifierSetModifier), and each
 * of those links repeats ModifierNumber.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	/// <summary>
	/// This class represents a Modifier
	/// </summary>
	[DataContract]
	public class Modifier
	{
		//Table columns
		[DataMember]
		public int MerchantId { get; set; }
		/// <summary>
		/// Matches ModifierNumber on the linked ItemModifier and ModifierSetModifier objects;
		/// nothing here enforces that match.
		/// </summary>
		[DataMember]
		public int ModifierNumber { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public decimal UnitPrice { get; set; }
		[DataMember]
		public bool SelectedByDefault { get; set; }
		[DataMember]
		public List<ItemModifier> ItemModifiers { get; set; }
		[DataMember]
		public List<ModifierSetModifier> ModifierSetModifiers { get; set; }
		[DataMember]
		public DateTime LastUpdateDateTime { get; set; }
		[DataMember]
		public int LastUpdateUserId { get; set; }
	}
}
