/*
 * A data contract carrying a list of gift card activate or reload replies; the list stays null
 * until assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
	[DataContract]
	public class GiftCardBatchReply
	{
		#region Properties ...

		[DataMember]
		public List<GiftCardActivateReloadReply> GiftCardReplies { get; set; }

		#endregion
	}
}
