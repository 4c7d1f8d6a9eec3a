/*
 * Serializable data contract holding six independent string slots, Dukpt0 through Dukpt5, each set
 * and read on its own. DeviceStatus carries one instance in its DeviceKeys member.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [Serializable]
    [DataContract]
    public class DeviceKeys
    {
        [DataMember]
        public string Dukpt0 { get; set; }
        [DataMember]
        public string Dukpt1 { get; set; }
        [DataMember]
        public string Dukpt2 { get; set; }
        [DataMember]
        public string Dukpt3 { get; set; }
        [DataMember]
        public string Dukpt4 { get; set; }
        [DataMember]
        public string Dukpt5 { get; set; }

    }
}
