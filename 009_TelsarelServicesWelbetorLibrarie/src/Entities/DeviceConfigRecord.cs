/*
 * Data contract for one device's stored configuration, tied to a business entity, a component and
 * a config revision. It is also marked Serializable.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [Serializable]
    [DataContract]
    public class DeviceConfigRecord
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public int ComponentId { get; set; }

        [DataMember]
        public string ApiTerminalId { get; set; }

        [DataMember]
        public string EmberDeviceId { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string DeviceType { get; set; }

        /// <summary>
        /// Nullable, so "not set" stays distinct from false; BypassAmountOk below works the same
        /// way.
        /// </summary>
        [DataMember]
        public bool? ContactlessEnabled { get; set; }

        [DataMember]
        public bool? BypassAmountOk { get; set; }

        [DataMember]
        public int ConfigRevisionId { get; set; }

        [DataMember]
        public DateTime CreatedAt { get; set; }

        [DataMember]
        public DateTime LastUpdatedAt { get; set; }

        /// <summary>
        /// Configuration held as raw JSON text; nothing in this class parses or checks it.
        /// </summary>
        [DataMember]
        public string DeviceConfigJson { get; set; }
    }
}
