/*
 * Describes a merchant's named modifier set. ItemModifierSets ties the set to items, and
 * ModifierSetModifiers lists its modifiers by pairing ModifierSetNumber with ModifierNumber.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	/// <summary>
	/// This class represents a Modifier Set
	/// </summary>
	[DataContract]
	public class ModifierSet
	{
		//Table columns
		[DataMember]
		public int MerchantId { get; set; }
		/// <summary>
		/// Matches ModifierSetNumber on the linked ItemModifierSet and ModifierSetModifier objects;
		/// nothing here enforces that match.
		/// </summary>
		[DataMember]
		public int ModifierSetNumber { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public List<ItemModifierSet> ItemModifierSets { get; set; }
		[DataMember]
		public List<ModifierSetModifier> ModifierSetModifiers { get; set; }
		[DataMember]
		public DateTime LastUpdateDateTime { get; set; }
		[DataMember]
		public int LastUpdateUserId { get; set; }
	}
}
