/*
 * A string-to-string settings dictionary for a packet stack with one typed view: EndpointType is
 * stored under the "EndpointType" key as the enum member's name and parsed back ignoring case.
 * AddSetting overwrites an existing key instead of throwing, and RemoveSetting returns false when
 * the key is absent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telsarel.Communication.Endpoints;

namespace Telsarel.Communication.Connections.PacketStack
{
	[Serializable]
	[DataContract]
	public class PacketStackSettings : Dictionary<string, string>
	{
		#region Public Fields

		public const string EndpointTypeSettingName = "EndpointType";

		#endregion

		#region Public Properties

		public EndpointType EndpointType
		{
			get
			{
				// Throws KeyNotFoundException if the endpoint type was never set, and
				// ArgumentException if the stored text names no EndpointType member.
				return (EndpointType)Enum.Parse(typeof(EndpointType), this[EndpointTypeSettingName], true);
			}

			set
			{
				this[EndpointTypeSettingName] = Enum.GetName(typeof(EndpointType), value);
			}
		}
		#endregion

		#region Public Methods

		public void AddSetting(string settingName, string settingValue)
		{
			this[settingName] = settingValue;
		}
		
		public bool RemoveSetting(string settingName)
		{
			return Remove(settingName);
		}
		
		#endregion
	}
}
