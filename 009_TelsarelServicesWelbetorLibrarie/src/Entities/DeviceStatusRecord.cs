/*
 * Data contract for a device's reported status, flattened with its component, machine, UTG and
 * agent details plus six key slots. Status and mode values are kept as nullable integers and
 * version fields as plain strings. It is marked both Serializable and DataContract.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [Serializable]
    [DataContract]
    public class DeviceStatusRecord
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public string MerchantDescription { get; set; }

        [DataMember]
        public int ComponentId { get; set; }

        /// <summary>
        /// Component and machine statuses are raw nullable codes, not enums, so any integer is
        /// accepted.
        /// </summary>
        [DataMember]
        public int? ComponentType { get; set; }

        [DataMember]
        public int? ComponentStatus { get; set; }

        [DataMember]
        public int MachineId { get; set; }

        [DataMember]
        public string MachineName { get; set; }

        [DataMember]
        public int? MachineStatus { get; set; }

        [DataMember]
        public DateTime? MachineLastUpdatedAt { get; set; }

        /// <summary>
        /// Kept as its own nullable int next to MachineLastUpdatedAt; this class does not derive
        /// one from the other.
        /// </summary>
        [DataMember]
        public int? MachineLastUpdateInt { get; set; }

        [DataMember]
        public DateTime? MachineNextUpdatedAt { get; set; }

        [DataMember]
        public int? UtgMode { get; set; }

        [DataMember]
        public string UtgVersion { get; set; }

        [DataMember]
        public int? AgentStatus { get; set; }

        [DataMember]
        public string SoftwareVersion { get; set; }

        [DataMember]
        public string FirmwareVersion { get; set; }

        [DataMember]
        public string ApiTerminalId { get; set; }

        [DataMember]
        public string DeviceSerialNumber { get; set; }

        [DataMember]
        public string DevicePciVersion { get; set; }

        [DataMember]
        public string DeviceRkiSerial { get; set; }

        [DataMember]
        public string UnitSerialNumber { get; set; }

        [DataMember]
        public string SourceSerialNumber { get; set; }

        [DataMember]
        public string DeviceType { get; set; }

        /// <summary>
        /// Six numbered key slots, DeviceKey0 to DeviceKey5, each an independent string.
        /// </summary>
        [DataMember]
        public string DeviceKey0 { get; set; }
        [DataMember]
        public string DeviceKey1 { get; set; }
        [DataMember]
        public string DeviceKey2 { get; set; }
        [DataMember]
        public string DeviceKey3 { get; set; }
        [DataMember]
        public string DeviceKey4 { get; set; }
        [DataMember]
        public string DeviceKey5 { get; set; }

        /// <summary>
        /// The only property here without DataMember, so the data contract serializer leaves it
        /// out; the Serializable path still writes its backing field.
        /// </summary>
        public string DeviceStatusJson { get; set; }
    }
}
