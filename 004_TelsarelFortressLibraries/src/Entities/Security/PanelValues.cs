namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Entity holding the left, center and right panel values for an application group.
	/// </summary>
	[DataContract]
	public class PanelValues
	{
		/// <summary>
		/// The application group in which these panel values apply.
		/// </summary>
		[DataMember]
		public int applicationGroupId { get; set; }

		/// <summary>
		/// The value of the left panel.
		/// </summary>
		[DataMember]
		public string LeftPanel { get; set; }

		/// <summary>
		/// The value of the right panel.
		/// </summary>
		[DataMember]
		public string RightPanel { get; set; }

		/// <summary>
		/// The value of the center panel.
		/// </summary>
		[DataMember]
		public string CenterPanel { get; set; }
	}
}
