/*
 * Carries one link between an item number and a modifier set number for a merchant, plus
 * last-update audit fields, as a data contract serialized through its [DataMember] properties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	/// <summary>
	/// This class represents an Item Modifier Set
	/// </summary>
	[DataContract]
	public class ItemModifierSet
	{
		//Table columns
		[DataMember]
		public int Id { get; set; }
		[DataMember]
		public int MerchantId { get; set; }
		[DataMember]
		public int ItemNumber { get; set; }
		[DataMember]
		public int ModifierSetNumber { get; set; }
		/// <summary>
		/// Holds instances of this same type, so the objects can nest. The list stays null until it
		/// is set.
		/// </summary>
		[DataMember]
		public List<ItemModifierSet> ItemModifierSets { get; set; }
		[DataMember]
		public DateTime LastUpdateDateTime { get; set; }
		[DataMember]
		public int LastUpdateUserId { get; set; }
	}
}
