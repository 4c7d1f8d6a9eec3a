/*
 * Flat per-component status row that pairs machine and component ids with agent and UTG versions,
 * status codes, timing, config revisions and raw JSON copies of device and machine status. Most
 * fields are nullable, so a row can lack any of them.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using Telsarel.Libraries.Logging;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class MachineStatusEntity
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [System.Runtime.Serialization.DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public Guid MachinePermanentId { get; set; }

        [DataMember]
        public int MachineId { get; set; }

        [DataMember]
        public Guid ComponentPermanentId { get; set; }

        [DataMember]
        public int ComponentId { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public string UtgVersion { get; set; }

        [DataMember]
        public string AgentVersion { get; set; }

        [DataMember]
        public DateTime? LastKnownCommunication { get; set; }

        [DataMember]
        public DateTime? NextPredictedCommunication { get; set; }

        /// <summary>
        /// UtgStatus, AgentStatus and MachineRunningState are plain int codes rather than enum
        /// types, so a value passes through without being checked against any enum.
        /// </summary>
        [DataMember]
        public int? UtgStatus { get; set; }

        [DataMember]
        public int? AgentStatus { get; set; }

        [DataMember]
        public int? MachineRunningState { get; set; }

        [DataMember]
        public int? LocalConfigRevisionId { get; set; }

        [DataMember]
        public int? RemoteConfigRevisionId { get; set; }

        [DataMember]
        public bool? HasTasks { get; set; }

        [DataMember]
        public string DotNetVersion { get; set; }

        /// <summary>
        /// A double here, where MachineStatus stores Uptime as a float.
        /// </summary>
        [DataMember]
        public double? Uptime { get; set; }

        [DataMember]
        public int? StatusUpdateInterval { get; set; }

        [DataMember]
        public int? ConfigDifference { get; set; }

        /// <summary>
        /// DeviceStatusJson and MachineStatusJson hold JSON text as strings; nothing in this class
        /// parses them.
        /// </summary>
        [DataMember]
        public string DeviceStatusJson { get; set; }

        [DataMember]
        public string MachineStatusJson { get; set; }
    }
}
