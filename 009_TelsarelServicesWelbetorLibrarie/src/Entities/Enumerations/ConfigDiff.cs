using System.Runtime.Serialization;

namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    /// <summary>
    /// Flags serialized by name; a combined value such as OnLocalMachine | OnWelbetorServers | Matching
    /// equals 21.
    /// </summary>
    [DataContract]
    [System.Flags]
    public enum ConfigDiff
    {
        [EnumMember]
        Unknown                     = 0,

        [EnumMember]
        OnLocalMachine              = 1 << 0,
        [EnumMember]
        LocalRevisionIdNewer        = 1 << 1,

        [EnumMember]
        OnWelbetorServers               = 1 << 2,
        [EnumMember]
        RemoteRevisionIdNewer       = 1 << 3,

        [EnumMember]
        Matching                    = 1 << 4,
    }
}
