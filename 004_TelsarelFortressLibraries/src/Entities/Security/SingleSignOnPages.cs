using System.Collections.Generic;
using Telsarel.Fortress.Libraries.Entities.Security.Enumerations;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Entity for pages that will have panel settings changed.
	/// </summary>
	[DataContract]
	public class SingleSignOnPages
	{
		/// <summary>
		/// Uniquely identifies a page type setting.
		/// </summary>
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Adding information for the required Business Entity of provisionedBusinessEntityId
		/// </summary>
		[DataMember]
		public int businessEntityId { get; set; }

		/// <summary>
		/// Added for Identifying where we are pulling data from in the MerchantsMids Table on multi-location mids
		/// </summary>
		[DataMember]
		public int provisionedBusinessEntityId { get; set; }

		/// <summary>
		/// Page TypeId
		/// </summary>
		[DataMember]
		public PageType pageTypeId { get; set; }

		/// <summary>
		/// Set of panel IDs that exist under this page setting
		/// </summary>
		[DataMember]
		public List<SingleSignOnPanels> ssoPanels { get; set; }
	}
}
