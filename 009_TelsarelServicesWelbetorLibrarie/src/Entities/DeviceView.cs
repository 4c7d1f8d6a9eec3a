/*
 * Flattened, read-only style view joining a component with its machine, component and machine
 * statuses, device configuration, device status and component profile. Each group is marked by a
 * name prefix. Members from the joined groups are mostly nullable, so a missing part reads as
 * null, while the core component and machine ids are plain values. The class only carries data and
 * checks nothing.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [Serializable]
    [DataContract]
    public class DeviceView
    {
        // Component
        [DataMember]
        public int ComponentId { get; set; }

        /// <summary>
        /// Non-nullable Guid, so an unset value reads as Guid.Empty rather than null.
        /// </summary>
        [DataMember]
        public Guid ComponentPermanentId { get; set; }

        [DataMember]
        public DateTime ComponentLastUpdatedAt { get; set; }

        [DataMember]
        public int ComponentLastUpdatedBy { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public string ComponentMetadata { get; set; }

        /// <summary>
        /// A plain string member, so it is written out wherever this view is serialized.
        /// </summary>
        [DataMember]
        public string ComponentConnectionString { get; set; }

        /// <summary>
        /// Component revision ids are plain ints, unlike the nullable LocalConfigRevisionId and
        /// RemoteConfigRevisionId further down.
        /// </summary>
        [DataMember]
        public int ComponentLocalConfigRevisionId { get; set; }

        [DataMember]
        public int ComponentRemoteConfigRevisionId { get; set; }

        /// <summary>
        /// Nullable, so it can be true, false or unknown.
        /// </summary>
        [DataMember]
        public bool? ComponentHasConfigChanges { get; set; }

        /// <summary>
        /// Plain int; an unset port reads as 0.
        /// </summary>
        [DataMember]
        public int ComponentWelbetorListenerPort { get; set; }

        [DataMember]
        public string ComponentNickname { get; set; }

        [DataMember]
        public int ComponentSerialSlotAssignmentId { get; set; }

        [DataMember]
        public string ComponentMerchant { get; set; }

        [DataMember]
        public string ComponentLocation { get; set; }

        [DataMember]
        public string ComponentLane { get; set; }

        [DataMember]
        public string ComponentFileId { get; set; }

        // Machine
        [DataMember]
        public int MachineId { get; set; }

        /// <summary>
        /// Like ComponentPermanentId, unset reads as Guid.Empty.
        /// </summary>
        [DataMember]
        public Guid MachinePermanentId { get; set; }

        [DataMember]
        public DateTime MachineLastUpdatedAt { get; set; }

        [DataMember]
        public int MachineLastUpdatedBy { get; set; }

        [DataMember]
        public string MachineServerName { get; set; }

        [DataMember]
        public string MachineOperatingSystem { get; set; }

        [DataMember]
        public string MachineIpAddress { get; set; }

        [DataMember]
        public string MachineDnsName { get; set; }

        [DataMember]
        public string MachineNickname { get; set; }

        [DataMember]
        public string MachineAgentInstallationDirectory { get; set; }

        /// <summary>
        /// Non-nullable bool, so an unset value reads as false rather than unknown.
        /// </summary>
        [DataMember]
        public bool MachineIsActive { get; set; }

        [DataMember]
        public string UtgVersion { get; set; }

        [DataMember]
        public string AgentVersion { get; set; }

        // Component Component Status
        [DataMember]
        public int? UtgStatusId { get; set; }

        /// <summary>
        /// Text paired with UtgStatusId; nothing here checks that the two agree.
        /// </summary>
        [DataMember]
        public string UtgStatus { get; set; }

        // Component Machine Status
        [DataMember]
        public int? AgentStatusId { get; set; }

        /// <summary>
        /// Text paired with AgentStatusId, with the same lack of cross-check.
        /// </summary>
        [DataMember]
        public string AgentStatus { get; set; }

        /// <summary>
        /// Nullable copies of the revision ids, separate from the non-nullable
        /// ComponentLocalConfigRevisionId and ComponentRemoteConfigRevisionId.
        /// </summary>
        [DataMember]
        public int? LocalConfigRevisionId { get; set; }

        [DataMember]
        public int? RemoteConfigRevisionId { get; set; }

        [DataMember]
        public string MachineStatus { get; set; }

        // Machine Status
        [DataMember]
        public int? MachineRunningStateId { get; set; }

        /// <summary>
        /// Text paired with MachineRunningStateId.
        /// </summary>
        [DataMember]
        public string MachineRunningState { get; set; }

        [DataMember]
        public bool? MachineStatusEntityHasTasks { get; set; }

        [DataMember]
        public string MachineStatusEntityDotNetVersion { get; set; }

        /// <summary>
        /// The only floating-point member of the view; null when absent.
        /// </summary>
        [DataMember]
        public double? MachineStatusEntityUptime { get; set; }

        [DataMember]
        public int? MachineStatusEntityStatusUpdateInterval { get; set; }

        /// <summary>
        /// A text difference stored next to its numeric id below, with both nullable or empty
        /// independently.
        /// </summary>
        [DataMember]
        public string MachineStatusEntityConfigDifference { get; set; }

        [DataMember]
        public int? MachineStatusEntityConfigDifferenceId { get; set; }

        /// <summary>
        /// Plain string, with no relation to the difference fields enforced here.
        /// </summary>
        [DataMember]
        public string ConfigStatus { get; set; }

        /// <summary>
        /// Both communication times are nullable, so no known time stays distinct from a default
        /// date.
        /// </summary>
        [DataMember]
        public DateTime? MachineStatusEntityLastKnownCommunication { get; set; }

        [DataMember]
        public DateTime? MachineStatusEntityNextPredictedCommunication { get; set; }

        /// <summary>
        /// Raw JSON strings passed through as is, with no parsing in this class.
        /// </summary>
        [DataMember]
        public string MachineStatusEntityDeviceStatusJson { get; set; }

        [DataMember]
        public string MachineStatusEntityMachineStatusJson { get; set; }

        // Device Config
        [DataMember]
        public int DeviceConfigId { get; set; }
        /// <summary>
        /// The DeviceConfig group follows DeviceConfigRecord's fields, but DeviceConfigId is a
        /// plain int that reads 0 when unset, while DeviceStatusId below is nullable.
        /// </summary>
        [DataMember]
        public string DeviceConfigApiTerminalId { get; set; }
        [DataMember]
        public string DeviceConfigEmberDeviceId { get; set; }
        [DataMember]
        public string DeviceConfigDeviceName { get; set; }
        [DataMember]
        public string DeviceConfigDeviceType { get; set; }
        [DataMember]
        public bool? DeviceConfigContactlessEnabled { get; set; }
        [DataMember]
        public bool? DeviceConfigBypassAmountOk { get; set; }

        // Device Status
        [DataMember]
        public int? DeviceStatusId { get; set; }
        /// <summary>
        /// The DeviceStatus group follows DeviceStatusRecord fields, prefixed, with nullable ints
        /// where that class has them.
        /// </summary>
        [DataMember]
        public string DeviceStatusMerchantDescription { get; set; }
        [DataMember]
        public int? DeviceStatusComponentType { get; set; }
        [DataMember]
        public int? DeviceStatusComponentStatus { get; set; }
        [DataMember]
        public string DeviceStatusMachineName { get; set; }
        [DataMember]
        public int? DeviceStatusMachineStatus { get; set; }
        [DataMember]
        public DateTime? DeviceStatusMachineLastUpdatedAt { get; set; }
        [DataMember]
        public DateTime? DeviceStatusMachineNextUpdatedAt { get; set; }
        [DataMember]
        public int? DeviceStatusUtgMode { get; set; }
        [DataMember]
        public string DeviceStatusUtgVersion { get; set; }
        [DataMember]
        public int? DeviceStatusAgentStatus { get; set; }
        [DataMember]
        public string DeviceStatusFirmwareVersion { get; set; }
        /// <summary>
        /// DeviceStatusRecord has no member of this name.
        /// </summary>
        [DataMember]
        public string DeviceStatusRBAVersion { get; set; }
        [DataMember]
        public string DeviceStatusDeviceSerialNumber { get; set; }
        [DataMember]
        public string DeviceStatusDevicePciVersion { get; set; }
        [DataMember]
        public string DeviceStatusUnitSerialNumber { get; set; }
        [DataMember]
        public string DeviceStatusDeviceType { get; set; }
        /// <summary>
        /// Six key slots, matching DeviceKey0 to DeviceKey5 on DeviceStatusRecord.
        /// </summary>
        [DataMember]
        public string DeviceStatusDeviceKey0 { get; set; }
        [DataMember]
        public string DeviceStatusDeviceKey1 { get; set; }
        [DataMember]
        public string DeviceStatusDeviceKey2 { get; set; }
        [DataMember]
        public string DeviceStatusDeviceKey3 { get; set; }
        [DataMember]
        public string DeviceStatusDeviceKey4 { get; set; }
        [DataMember]
        public string DeviceStatusDeviceKey5 { get; set; }

        // Component Profile
        [DataMember]
        public int? ComponentProfileId { get; set; }
        /// <summary>
        /// Profile type is a raw nullable code, not an enum.
        /// </summary>
        [DataMember]
        public int? ComponentProfileType { get; set; }
        [DataMember]
        public string ComponentProfileName { get; set; }
        /// <summary>
        /// Nullable version number; nothing here orders or compares versions.
        /// </summary>
        [DataMember]
        public int? ComponentProfileVersion { get; set; }
        [DataMember]
        public DateTime? ComponentProfileLastAppliedAt { get; set; }
        [DataMember]
        public DateTime? ComponentProfileCreatedAt { get; set; }
        [DataMember]
        public DateTime? ComponentProfileLastUpdatedAt { get; set; }
        [DataMember]
        public int? ComponentProfileLastUpdatedBy { get; set; }
        /// <summary>
        /// Override flags are nullable, so a missing profile leaves them null rather than false.
        /// </summary>
        [DataMember]
        public bool? ComponentProfileIsDeviceOverrideEnabled { get; set; }
        [DataMember]
        public bool? ComponentProfileIsApiInterfaceOverrideEnabled { get; set; }
        /// <summary>
        /// Profile configuration as raw text, passed through unparsed.
        /// </summary>
        [DataMember]
        public string ComponentProfileConfig { get; set; }
    }
}
