/*
 * Serializable data contract with three strings: terminal name, unit model and application
 * version. DeviceStatus carries one in its DeviceHealthStats member.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{    
    [Serializable]
    [DataContract]
    public class DeviceHealthStats
    {
        [DataMember]
        public string TerminalName{ get; set; }
        [DataMember]
        public string UnitModel { get; set; }
        [DataMember]
        public string ApplicationVersion { get; set; }
    }
}
