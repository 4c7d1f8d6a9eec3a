/*
 * Carries one component's reported status through serialization, including two free-form object
 * payloads, Metadata and DeviceStatus, that are not data members themselves. Before serializing,
 * OnSerializing writes each payload as JSON text into a companion string property that is a data
 * member. After deserializing, OnDeserialized reconciles each payload with its text. A string
 * payload is copied into the text. An object payload with no text is serialized into it. Text with
 * no payload is parsed back into an untyped object. The two payloads follow identical, independent
 * steps.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;

    using Newtonsoft.Json;

    using Telsarel.Libraries.Logging;
    using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

    /// <summary>
    /// A data contract serializer writes only the [DataMember] properties, so it carries the
    /// payloads only as their text companions. The opt-out JsonObject setting makes Json.NET write
    /// every public property, so there the payloads travel directly as well.
    /// </summary>
    [DataContract]
    [JsonObject(MemberSerialization.OptOut)]
    public class ComponentStatus
    {
        /// <summary>
        /// Used only for the debug traces in the two serialization callbacks.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Identifies the component for which the status refers to.
        /// </summary>
        [DataMember]
        public int ComponentId { get; set; }

        /// <summary>
        /// Identifies the type of the component.
        /// </summary>
        [DataMember]
        public ComponentType Type { get; set; }

        /// <summary>
        /// Components status as provided by the component itself.
        /// </summary>
        [DataMember]
        public Enumerations.ComponentStatus Status { get; set; }

        /// <summary>
        /// Configration revision of the local copy of the config at the device.
        /// </summary>
        [DataMember]
        public ConfigRevision LocalConfigRevision { get; set; }

        /// <summary>
        /// Possible component-specific metadata.
        /// </summary>
        [LogFormatter(WriteToLog = false)]
        public object Metadata { get; set; }

        /// <summary>
        /// Status of component-specific operating parameters.
        /// Ex.: Printer's paper, CD's depositors...
        /// </summary>
        [LogFormatter(WriteToLog = false)]
        public object DeviceStatus { get; set; }

        /// <summary>
        /// The (device) version of the component.
        /// </summary>
        [DataMember]
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Configuration difference.
        /// </summary>
        [DataMember]
        public ConfigDiff ConfigDifference { get; set; }

        /// <summary>
        /// Data contract deserialization does not run this constructor, so afterwards
        /// LocalConfigRevision holds only what the data carried.
        /// </summary>
        public ComponentStatus()
        {
            // Starts from an explicit uninitialized revision instead of null for instances built
            // in code.
            this.LocalConfigRevision = ConfigRevision.Unitialized();
        }

        /// <summary>
        /// JSON text of Metadata. Serializers see this property, and the callbacks keep it in step
        /// with the object.
        /// </summary>
        [DataMember]
        public string _internalMetadataRepresentation { get; set; }

        /// <summary>
        /// JSON text of DeviceStatus, kept in step with it the same way as the metadata text.
        /// </summary>
        [DataMember]
        public string _internalDeviceStatusRepresentation { get; set; }

        // Will be called *anytime* one serializes an ComponentStatus object.
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            Logger.Debug("Begin");

            // The finally block logs "End" even when JsonConvert throws, and the exception still
            // reaches the caller.
            try
            {
                // Clearing the text on a null payload stops stale text from an earlier
                // serialization being written out.
                if (this.Metadata == null)
                {
                    Logger.Debug("Metadata was null. Will set the inner _internalMetadataRepresentation to null.");
                    this._internalMetadataRepresentation = null;
                }
                else
                {
                    Logger.Debug("Metadata was not null.");
                    // For example, a payload of new { Tray = 2 } becomes the text {"Tray":2}.
                    this._internalMetadataRepresentation = JsonConvert.SerializeObject(this.Metadata);
                }

                if(this.DeviceStatus == null)
                {
                    Logger.Debug("DeviceStatus was null. Will set the inner _internalDeviceStatusRepresentation to null.");
                    this._internalDeviceStatusRepresentation = null;
                }
                else
                {
                    Logger.Debug("DeviceStatus was not null.");
                    this._internalDeviceStatusRepresentation = JsonConvert.SerializeObject(this.DeviceStatus);
                }
            }
            finally
            {
                Logger.Debug("End");
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Logger.Debug("Begin");
            
            try
            {
                // Only logs this case. Both values stay empty, and neither later branch changes
                // them.
                if (this.Metadata == null && string.IsNullOrWhiteSpace(this._internalMetadataRepresentation))
                {
                    Logger.Debug("Both _internalMetadataRepresentation and Metadata are null or whitespace.");
                }

                // A string payload is taken verbatim as the text and is never parsed, so Metadata
                // stays a string.
                if (this.Metadata is string)
                {
                    Logger.Debug("Metadata is string. Will set inner _internalMetadataRepresentation. Value: {0}", this.Metadata);
                    this._internalMetadataRepresentation = (string)this.Metadata;
                }
                else
                {
                    Logger.Debug("Metadata is not string, will (de)serialize it.");

                    // The object arrived but its text did not, so the text is rebuilt to match the
                    // object.
                    if (this.Metadata != null && string.IsNullOrWhiteSpace(this._internalMetadataRepresentation))
                    {
                        Logger.Debug("Metadata is not null and _internalMetadataRepresentation is empty. Will set inner _internalMetadataRepresentation.");
                        this._internalMetadataRepresentation = JsonConvert.SerializeObject(this.Metadata);
                        Logger.Debug("Metadata is not null and _internalMetadataRepresentation was empty. Serialized value: {0}", this._internalMetadataRepresentation);
                    }

                    // Only the text arrived. Without a target type, Json.NET returns an untyped
                    // result, so {"Tray":2} comes back as a JObject and not the original type.
                    // When both the object and the text are present, neither is touched, so they
                    // may disagree.
                    if (!string.IsNullOrWhiteSpace(this._internalMetadataRepresentation) && this.Metadata == null)
                    {
                        Logger.Debug("Deserializing from _internalMetadataRepresentation. Value: {0}", this._internalMetadataRepresentation);
                        this.Metadata = JsonConvert.DeserializeObject(this._internalMetadataRepresentation);
                    }
                }

                if (this.DeviceStatus == null && string.IsNullOrWhiteSpace(this._internalDeviceStatusRepresentation))
                {
                    Logger.Debug("Both _internalDeviceStatusRepresentation and DeviceStatus are null or whitespace.");
                }

                // Same steps as for Metadata, applied to DeviceStatus and its text.
                if (this.DeviceStatus is string)
                {
                    Logger.Debug("DeviceStatus is string. Will set inner _internalDeviceStatusRepresentation. Value: {0}", this.DeviceStatus);
                    this._internalDeviceStatusRepresentation = (string)this.DeviceStatus;
                }
                else
                {
                    Logger.Debug("DeviceStatus is not string, will (de)serialize it.");

                    if (this.DeviceStatus != null && string.IsNullOrWhiteSpace(this._internalDeviceStatusRepresentation))
                    {
                        Logger.Debug("DeviceStatus is not null and _internalDeviceStatusRepresentation is empty. Will set inner _internalDeviceStatusRepresentation.");
                        this._internalDeviceStatusRepresentation = JsonConvert.SerializeObject(this.DeviceStatus);
                        Logger.Debug("DeviceStatus is not null and _internalDeviceStatusRepresentation was empty. Serialized value: {0}", this._internalDeviceStatusRepresentation);
                    }

                    if (!string.IsNullOrWhiteSpace(this._internalDeviceStatusRepresentation) && this.DeviceStatus == null)
                    {
                        Logger.Debug("Deserializing from _internalDeviceStatusRepresentation. Value: {0}", this._internalDeviceStatusRepresentation);
                        // The result is untyped in the same way, for example a JObject instead of
                        // a printer-specific status type.
                        this.DeviceStatus = JsonConvert.DeserializeObject(this._internalDeviceStatusRepresentation);
                    }
                }
            }
            finally
            {
                Logger.Debug("End");
            }
        }
    }
}
