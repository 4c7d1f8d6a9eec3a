/*
 * Flat serializable record that sets one component's fields beside those of its machine, the
 * latest status reports and the component's profile, so a caller gets them in one object. Every
 * public property is a DataMember, so all of them cross the data contract. Each property is set
 * independently; the class computes nothing and does not check that related values agree.
 */
using System;
using System.Runtime.Serialization;

using Telsarel.Products.Libraries.Contracts;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    /// <summary>
    /// With DataContract present, DataContractSerializer writes only DataMember properties;
    /// Serializable separately lets field-based serializers such as BinaryFormatter handle the
    /// type.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ServiceView : IAuditedEntity
    {
        /// <summary>
        /// Component fields are non-nullable, so an unset one reads as 0, Guid.Empty, null or
        /// DateTime.MinValue rather than as missing.
        /// </summary>
        [DataMember]
        public int                          ComponentId                         { get; set; }
        [DataMember]
        public Guid                         ComponentPermanentId                { get; set; }
        [DataMember]
        public DateTime                     ComponentLastUpdatedAt              { get; set; }
        [DataMember]
        public int                          ComponentLastUpdatedBy              { get; set; }
        [DataMember]
        public int                          BusinessEntityId                    { get; set; }
        [DataMember]
        public string                       ComponentMetadata                   { get; set; }
        [DataMember]
        public string                       ComponentConnectionString           { get; set; }
        [DataMember]
        public int                          ComponentLocalConfigRevisionId      { get; set; }
        [DataMember]
        public int                          ComponentRemoteConfigRevisionId     { get; set; }
        /// <summary>
        /// Three states: null means no value was supplied, which is distinct from false.
        /// </summary>
        [DataMember]
        public bool?                        ComponentHasConfigChanges           { get; set; }
        [DataMember]
        public int                          ComponentWelbetorListenerPort           { get; set; }
        [DataMember]
        public string                       ComponentNickname                   { get; set; }
        [DataMember]
        public int                          ComponentSerialSlotAssignmentId     { get; set; }
        [DataMember]
        public string                       ComponentMerchant                   { get; set; }
        [DataMember]
        public string                       ComponentLocation                   { get; set; }
        [DataMember]
        public string                       ComponentLane                       { get; set; }
        [DataMember]
        public string                       ComponentFileId                     { get; set; }

        /// <summary>
        /// Machine fields are also non-nullable; MachineIsActive reads false when it was never set.
        /// </summary>
        [DataMember]
        public int                          MachineId                           { get; set; }
        [DataMember]
        public Guid                         MachinePermanentId                  { get; set; }
        [DataMember]
        public DateTime                     MachineLastUpdatedAt                { get; set; }
        [DataMember]
        public int                          MachineLastUpdatedBy                { get; set; }
        [DataMember]
        public string                       MachineServerName                   { get; set; }
        [DataMember]
        public string                       MachineOperatingSystem              { get; set; }
        [DataMember]
        public string                       MachineIpAddress                    { get; set; }
        [DataMember]
        public string                       MachineDnsName                      { get; set; }
        [DataMember]
        public string                       MachineNickname                     { get; set; }
        [DataMember]
        public string                       MachineAgentInstallationDirectory   { get; set; }
        [DataMember]
        public bool                         MachineIsActive                     { get; set; }

        /// <summary>
        /// Status fields are nullable or strings, so a service with no status data can still be
        /// represented. Several come as an id plus a text, such as UtgStatusId/UtgStatus,
        /// AgentStatusId/AgentStatus and MachineRunningStateId/MachineRunningState; nothing here
        /// keeps each pair consistent.
        /// </summary>
        [DataMember]
        public string                       UtgVersion                          { get; set; }
        [DataMember]
        public string                       AgentVersion                        { get; set; }
        [DataMember]
        public int?                         UtgStatusId                         { get; set; }
        [DataMember]
        public string                       UtgStatus                           { get; set; }
        [DataMember]
        public int?                         AgentStatusId                       { get; set; }
        [DataMember]
        public string                       AgentStatus                         { get; set; }
        /// <summary>
        /// These nullable revision ids sit apart from the non-nullable
        /// ComponentLocalConfigRevisionId and ComponentRemoteConfigRevisionId; the class neither
        /// compares nor copies between them.
        /// </summary>
        [DataMember]
        public int?                         LocalConfigRevisionId               { get; set; }
        [DataMember]
        public int?                         RemoteConfigRevisionId              { get; set; }
        [DataMember]
        public string                       MachineStatus                       { get; set; }
        [DataMember]
        public int?                         MachineRunningStateId               { get; set; }
        [DataMember]
        public string                       MachineRunningState                 { get; set; }
        [DataMember]
        public bool?                        MachineStatusEntityHasTasks         { get; set; }
        [DataMember]
        public string                       MachineStatusEntityDotNetVersion    { get; set; }
        [DataMember]
        public double?                      MachineStatusEntityUptime           { get; set; }
        [DataMember]
        public int?                         MachineStatusEntityStatusUpdateInterval { get; set; }
        /// <summary>
        /// The difference text and MachineStatusEntityConfigDifferenceId are stored independently,
        /// like the other id and text pairs.
        /// </summary>
        [DataMember]
        public string                       MachineStatusEntityConfigDifference { get; set; }
        [DataMember]
        public int?                         MachineStatusEntityConfigDifferenceId { get; set; }
        [DataMember]
        public string                       ConfigStatus                        { get; set; }
        [DataMember]
        public DateTime?                    MachineStatusEntityLastKnownCommunication { get; set; }
        [DataMember]
        public DateTime?                    MachineStatusEntityNextPredictedCommunication { get; set; }
        /// <summary>
        /// JSON payloads are kept as raw strings; nothing here parses or validates them, so callers
        /// must deserialize them themselves.
        /// </summary>
        [DataMember]
        public string                       MachineStatusEntityDeviceStatusJson { get; set; }
        [DataMember]
        public string                       MachineStatusEntityMachineStatusJson { get; set; }

        /// <summary>
        /// Profile fields are all nullable, so they can all be null when no profile data is filled
        /// in; ComponentProfileConfig is kept as an opaque string.
        /// </summary>
        [DataMember]
        public int?                         ComponentProfileId                  { get; set; }
        [DataMember]
        public int?                         ComponentProfileType                { get; set; }
        [DataMember]
        public string                       ComponentProfileName                { get; set; }
        [DataMember]
        public int?                         ComponentProfileVersion             { get; set; }
        [DataMember]
        public DateTime?                    ComponentProfileLastAppliedAt       { get; set; }
        [DataMember]
        public DateTime?                    ComponentProfileCreatedAt           { get; set; }
        [DataMember]
        public DateTime?                    ComponentProfileLastUpdatedAt       { get; set; }
        [DataMember]
        public int?                         ComponentProfileLastUpdatedBy       { get; set; }
        [DataMember]
        public bool?                        ComponentProfileIsDeviceOverrideEnabled { get; set; }
        [DataMember]
        public bool?                        ComponentProfileIsApiInterfaceOverrideEnabled { get; set; }
        [DataMember]
        public string                       ComponentProfileConfig              { get; set; }

        /// <summary>
        /// Record-level audit pair, separate from ComponentLastUpdatedAt/By and
        /// MachineLastUpdatedAt/By; setting one pair does not update the others.
        /// </summary>
        [DataMember]
        public DateTime                     LastUpdatedAt                       { get; set; }
        [DataMember]
        public int                          LastUpdatedBy                       { get; set; }

        /// <summary>
        /// DataContractSerializer does not run this constructor when deserializing, so any
        /// initialisation placed here would apply only to objects created with new.
        /// </summary>
        public ServiceView()
        { }
    }
}
