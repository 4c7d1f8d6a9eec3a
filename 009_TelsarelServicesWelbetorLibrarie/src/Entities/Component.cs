using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Validation;
using Telsarel.Products.Libraries.Contracts;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    /// <summary>
    /// Entity representing data for components installed on a Machine
    /// </summary>
    [Serializable()]
    [DataContract]
    public class Component : IAuditedEntity
    {
        /// <summary>
        ///     Default (and presently ceiling) value for how long a component can spend in Handlers.Initialize
        ///     without reporting back. This is used to determine whether to ignore unsuccessful pings.
        ///     <para />This implies that no ComponentHandler.Initialize method may exceed this value in seconds.
        /// </summary>
        public const int DEFAULT_COMPONENT_INITIALIZATION_WAIT_TIME_SECONDS = 10;

        public const int DEFAULT_WELBETOR_LISTENER_PORT = 18028;

        public const string DefaultComponentTypeUtgNickname = "UTG";

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public Guid PermanentId { get; set; }

        [DataMember]
        public int MachineId { get; set; }

        [DataMember]
        [MappingAlias(AllowedDirections = MappingDirection.FromPersistenceOrExplicitlyToEntity)]
        [MappingAlias(AllowedDirections = MappingDirection.OnlyViaExplicitMapping, CounterpartType = typeof(Component))]
        public Machine Machine { get; set; }

        [DataMember]
        public Enumerations.ComponentType Type { get; set; }

        [DataMember]
        public DateTime LastUpdatedAt { get; set; }

        [DataMember]
        public int LastUpdatedBy { get; set; }

        [DataMember]
        public string CurrentTaskHash { get; set; }

        [DataMember]
        public string LastTaskHash { get; set; }

        [DataMember]
        [MappingAlias(AllowedDirections = MappingDirection.FromEntityToPersistenceOrCounterpart)]
        public List<Task> Tasks { get; set; }

        [DataMember]
        public bool? HasConfigChanges { get; set; }

        /// <summary>
        ///     Example: "9.0.29"
        ///     http://support.microsoft.com/kb/810431
        /// </summary>
        [DataMember]
        public string SoftwareVersion { get; set; }

        [DataMember]
        public List<string> Updates { get; set; }

        [DataMember]
        public string Nickname { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        // query the metadata of the component from package manager. Expected to be a JSON object
        [DataMember]
        public object Metadata { get; set; }

        [DataMember]
        public int WelbetorListenerPort { get; set; }

        [DataMember]
        public string ConnectionString { get; set; }

        /// <summary>
        ///     ID for the WelbetorConfigRevision entity on the local (business entity) side
        /// </summary>
        [DataMember]
        public int LocalConfigRevisionId { get; set; }

        /// <summary>
        ///     ID for the WelbetorConfigRevision entity on the remote (partner) side
        /// </summary>
        [DataMember]
        public int RemoteConfigRevisionId { get; set; }

        [DataMember]
        public bool SyncConfigsIfDifferent { get; set; }

        /// <summary>
        ///     An indexer for serial-port-based components.
        ///     In a virtual machine there are typically 4 COM (serial ports), but no actual serial hardware was likely attached
        ///     to the PMG it resides on.
        ///     The BMHs prep the PMG with simulated serial devices and will then connect to this component via that port.
        ///     The first port (index 0) will always be the Thrift communications port, as UTG by default requires an open
        ///     connection to them.
        ///     The rest of the ports can be used to simulate multiple devices on a machine. Those should typically be registered
        ///     to the UTG component, and indicate to the plug-in that is listening on those ports to create a simulated device.
        /// </summary>
        [DataMember]
        public int ComponentSerialSlotAssignmentId { get; set; }

        /// <summary>
        /// Holds a reference to the live profile.
        /// </summary>
        [DataMember]
        public int? ProfileId { get; set; }

        /// <summary>
        /// Holds a reference to the live profile's version.
        /// </summary>
        [DataMember]
        public int ProfileVersion { get; set; }

        /// <summary>
        /// Holds a reference to the live profile's business entity id.
        /// </summary>
        [DataMember]
        public int? ProfileBusinessEntityId { get; set; }

        /// <summary>
        /// Holds a reference to the live Profile's Merchant Number.
        /// </summary>
        [DataMember]
        public string Merchant { get; set; }

        /// <summary>
        /// Holds a reference to the live Profile's Merchant Location Number.
        /// </summary>
        [DataMember]
        public string Location { get; set; }

        /// <summary>
        /// Holds a reference to the Live Profile's Lane.
        /// </summary>
        [DataMember]
        public string Lane { get; set; }

        /// <summary>
        /// Holds a reference to the Profile File UUID.
        /// </summary>
        [DataMember]
        public string FileId { get; set; }
    }
}
