/*
 * Stores a serializable pair of local and remote config revision ids, where -1 in both marks an
 * uninitialized revision.
 */
using System.Runtime.Serialization;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
	[DataContract]
	public struct ConfigRevision
	{
		public const int UNITIALIZED_CONFIG_REVISION_ID = -1;

		[DataMember]
		public readonly int LocalConfigRevisionId;

		[DataMember]
		public readonly int RemoteConfigRevisionId;

		/// <summary>
		/// Both ids default to -1 here, but default(ConfigRevision) leaves them 0, so Unitialized()
		/// is the reliable -1 marker.
		/// </summary>
		public ConfigRevision(int localConfigRevisionId = -1, int remoteConfigRevisionId = -1)
		{
			LocalConfigRevisionId = localConfigRevisionId;
			RemoteConfigRevisionId = remoteConfigRevisionId;
		}

		/// <summary>
		/// Both ids must match, so (3,5) and (3,6) are unequal.
		/// </summary>
		public static bool operator ==(ConfigRevision a, ConfigRevision b)
		{
			if (a.LocalConfigRevisionId == b.LocalConfigRevisionId && a.RemoteConfigRevisionId == b.RemoteConfigRevisionId)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public static bool operator !=(ConfigRevision a, ConfigRevision b)
		{
			return !(a == b);
		}

		public static ConfigRevision Unitialized()
		{
			return new ConfigRevision(UNITIALIZED_CONFIG_REVISION_ID, UNITIALIZED_CONFIG_REVISION_ID);
		}
	}
}
