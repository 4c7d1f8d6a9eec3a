/*
 * Flat serializable record that describes one task together with component fields, that
 * component's machine, the latest status reports and the component's profile. After the task
 * fields it repeats ServiceView's members with identical names and types. The two classes share no
 * base type, so a member added to one must be added to the other by hand to keep them aligned.
 * Every public property is a DataMember, and each is set independently; the class derives and
 * checks nothing.
 */
using System;
using System.Runtime.Serialization;

using Telsarel.Products.Libraries.Contracts;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    /// <summary>
    /// DataContractSerializer writes only the DataMember properties; Serializable separately lets
    /// field-based serializers such as BinaryFormatter handle the type.
    /// </summary>
    [Serializable]
    [DataContract]
    public class TaskView : IAuditedEntity
    {
        /// <summary>
        /// TaskId is the only non-nullable task key. Group id, batch id and batch position are
        /// nullable, so they can be null for a task with no group or batch.
        /// </summary>
        [DataMember]
        public int                          TaskId                              { get; set; }
        [DataMember]
        public Guid?                        TaskGroupId                         { get; set; }
        [DataMember]
        public int?                         TaskBatchId                         { get; set; }
        [DataMember]
        public int?                         TaskBatchPosition                   { get; set; }
        /// <summary>
        /// TaskType and TaskStatus are plain ints beside their display names, unlike the TaskType
        /// enum on ComponentAction. No conversion or consistency check between a number and its
        /// name happens here.
        /// </summary>
        [DataMember]
        public int                          TaskType                            { get; set; }
        [DataMember]
        public string                       TaskTypeName                        { get; set; }
        [DataMember]
        public string                       TaskInstructions                    { get; set; }
        [DataMember]
        public int                          TaskStatus                          { get; set; }
        [DataMember]
        public string                       TaskStatusName                      { get; set; }
        /// <summary>
        /// Nullable, so a task can carry no run-after time at all.
        /// </summary>
        [DataMember]
        public DateTime?                    TaskRunAfter                        { get; set; }
        /// <summary>
        /// Signature and hash are stored as given; this class neither computes nor verifies them.
        /// </summary>
        [DataMember]
        public string                       TaskSignature                       { get; set; }
        [DataMember]
        public string                       TaskHash                            { get; set; }
        /// <summary>
        /// Task-level audit pair, distinct from the component, machine and record-level
        /// LastUpdatedAt/By fields further down.
        /// </summary>
        [DataMember]
        public DateTime                     TaskLastUpdatedAt                   { get; set; }
        [DataMember]
        public int                          TaskLastUpdatedBy                   { get; set; }
        /// <summary>
        /// Result message and details are free text with no format enforced here.
        /// </summary>
        [DataMember]
        public string                       TaskResultMessage                   { get; set; }
        [DataMember]
        public string                       TaskResultDetails                   { get; set; }
        [DataMember]
        public string                       TaskBulkLabel                       { get; set; }

        /// <summary>
        /// Component fields are non-nullable, so unset ones read as 0, Guid.Empty, null or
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
        /// Null, true and false are three distinct states.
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
        /// Machine block, the same as in ServiceView; MachineIsActive reads false when it was never
        /// set.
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
        /// The status block uses nullable types and strings, so a task can be represented without
        /// status data. Id and text pairs such as UtgStatusId/UtgStatus are set separately and not
        /// kept in step.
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
        /// Not linked to the non-nullable ComponentLocalConfigRevisionId and
        /// ComponentRemoteConfigRevisionId above.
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
        /// Raw JSON strings, left unparsed and unvalidated here.
        /// </summary>
        [DataMember]
        public string                       MachineStatusEntityDeviceStatusJson { get; set; }
        [DataMember]
        public string                       MachineStatusEntityMachineStatusJson { get; set; }

        /// <summary>
        /// All profile fields are nullable, so they can all be null when no profile data is filled
        /// in; the config is an opaque string.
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
        /// Record-level audit pair; changing it does not touch TaskLastUpdatedAt or the component
        /// and machine timestamps.
        /// </summary>
        [DataMember]
        public DateTime                     LastUpdatedAt                       { get; set; }
        [DataMember]
        public int                          LastUpdatedBy                       { get; set; }

        /// <summary>
        /// DataContractSerializer does not call this constructor when deserializing, so
        /// initialisation placed here would run only for objects created with new.
        /// </summary>
        public TaskView()
        { }
    }
}
