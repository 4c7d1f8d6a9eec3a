using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	/// <summary>
	/// This class represents an Modifier assigned to a Modifier Set
	/// </summary>
	[DataContract]
	public class ModifierSetModifier
	{
		//Table columns
		[DataMember]
		public int Id { get; set; }
		/// <summary>
		/// Join row: MerchantId, ModifierSetNumber and ModifierNumber together place one modifier
		/// in one set.
		/// </summary>
		[DataMember]
		public int MerchantId { get; set; }
		[DataMember]
		public int ModifierSetNumber { get; set; }
		[DataMember]
		public int ModifierNumber { get; set; }
		[DataMember]
		public DateTime LastUpdateDateTime { get; set; }
		[DataMember]
		public int LastUpdateUserId { get; set; }
	}
}
