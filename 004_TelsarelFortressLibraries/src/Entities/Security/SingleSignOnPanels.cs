using System;
using Telsarel.Fortress.Libraries.Entities.Security.Enumerations;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Entity for Single Sign On General Settings Pages
	/// </summary>
	[DataContract]
	public class SingleSignOnPanels
	{
		/// <summary>
		/// Uniquely identifies a setting for a panel.
		/// </summary>
		[DataMember]
		public string panelId { get; set; }

		/// <summary>
		/// This is the panel that is being toggled by Portal for, note multi-use panels (Login page for example)
		/// </summary>
		[DataMember]
		public PanelType panelTypeId { get; set; }

		/// <summary>
		/// The application group in which this Panel settings should apply.
		/// </summary>
		[DataMember]
		public int applicationGroupId { get; set; }

		/// <summary>
		/// If panel ill be left, middle, or right. String will be validated in web service to ensure proper identifier has been sent.
		/// </summary>
		[DataMember]
		public string panelValue { get; set; }
	}
}
