/*
 * Carries one link between an item number and a modifier number for a merchant, plus last-update
 * audit fields, as a data contract. Only the [DataMember] properties are serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	/// <summary>
	/// This class represents an Item Modifier
	/// </summary>
	[DataContract]
	public class ItemModifier
	{
		//Table columns
		[DataMember]
		public int Id { get; set; }
		[DataMember]
		public int MerchantId { get; set; }
		[DataMember]
		public int ItemNumber { get; set; }
		[DataMember]
		public int ModifierNumber { get; set; }
		/// <summary>
		/// Holds instances of this same type, so the objects can nest. The list stays null unless a
		/// caller or the serializer fills it.
		/// </summary>
		[DataMember]
		public List<ItemModifier> ItemModifiers { get; set; }
		[DataMember]
		public DateTime LastUpdateDateTime { get; set; }
		[DataMember]
		public int LastUpdateUserId { get; set; }
	}
}
