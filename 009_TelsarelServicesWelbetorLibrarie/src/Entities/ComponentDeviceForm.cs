/*
 * Holds a device form record whose file location is a dynamic value mirrored into the JSON string
 * _internalFileLocationRepresentation so it can cross serialization. Before serializing, a hook
 * writes FileLocation as JSON into that string. After deserializing, a second hook reconciles the
 * two: it copies a string location across, fills an empty string from an object, or rebuilds the
 * object from the string. Static helpers build per-form archive names and keys from the business
 * entity and form ids.
 */
using Newtonsoft.Json;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Libraries.Logging;
using Telsarel.Products.Libraries.Contracts;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;
using System;
using System.Reflection;
using System.Runtime.Serialization;


namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [Serializable]
    [DataContract(Name = "ComponentDeviceForm")]
    [JsonObject(MemberSerialization.OptOut)]
    public class ComponentDeviceForm : IAuditedEntity
    {
        public const string DefaultFormsFilename = "forms.tgz";

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public ComponentDeviceType DeviceType { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Carries no DataMember, so DataContract serialization moves it only through
        /// _internalFileLocationRepresentation, which the two hooks below keep in step with it.
        /// </summary>
        public dynamic FileLocation { get; set; }

        [DataMember]
        public string _internalFileLocationRepresentation { get; set; }

        [DataMember]
        public DateTime LastUpdatedAt { get; set; }

        [DataMember]
        public int LastUpdatedBy { get; set; }

        [DataMember]
        public BusinessEntitySummary BusinessEntitySummary { get; set; }

        [DataMember]
        public string UploadFileStatus { get; set; }

        /// <summary>
        /// Sets the location to a pair of (&lt;bucketname&gt;,&lt;key&gt;).
        /// </summary>
        /// <param name="bucketName">bucket name</param>
        /// <param name="key">object key</param>
        /// <returns>Returns the new FileLocation</returns>
        public dynamic SetAwsFileLocation(string bucketName, string key)
        {
            // Json.NET writes this tuple as an object with Item1 (bucket) and Item2 (key)
            // properties.
            FileLocation = new Tuple<string, string>(bucketName, key);
            return FileLocation;
        }

        /// <summary>
        /// For business entity 7 and form 3 this gives "forms-7-3.tgz".
        /// </summary>
        public static string FormsFilename(int businessEntityId, int formId) => $"forms-{businessEntityId}-{formId}.tgz";

        /// <summary>
        /// Same example gives "7/forms-7-3.tgz", grouping every form archive under its business
        /// entity id.
        /// </summary>
        public static string FormsFileAwsKey(int businessEntityId, int formId) => $"{businessEntityId}/{FormsFilename(businessEntityId, formId)}";

        [System.Runtime.Serialization.OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            Logger.Info("Begin");
            try
            {
                // Clearing the string here stops a value left from an earlier location from being
                // written out.
                if (FileLocation == null)
                {
                    Logger.Info("FileLocation was null. Will set the inner _internalFileLocationRepresentation to null.");
                    _internalFileLocationRepresentation = null;
                    return;
                }

                Logger.Debug("FileLocation was not null.");
                _internalFileLocationRepresentation = JsonConvert.SerializeObject(FileLocation);
                Logger.Debug("Serialized value: {0}", _internalFileLocationRepresentation);
            }
            finally
            {
                Logger.Info("End");
            }
        }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            Logger.Info("Begin");
            try
            {
                // This check only logs; the branches below then leave both values unset.
                if (FileLocation == null && string.IsNullOrWhiteSpace(_internalFileLocationRepresentation))
                {
                    Logger.Info("Both _internalFileLocationRepresentation and FileLocation are null or whitespace.");
                }

                // A string location is taken verbatim as the stored representation, and the method
                // returns without parsing it.
                if (FileLocation is string)
                {
                    Logger.Debug("FileLocation is string. Will set inner _internalFileLocationRepresentation. Value: {0}", FileLocation);
                    _internalFileLocationRepresentation = FileLocation;
                    return;
                }

                Logger.Debug("FileLocation is not string, will (de)serialize it.");
                // Only an object location is present, so its JSON text becomes the stored
                // representation.
                if (FileLocation != null && string.IsNullOrWhiteSpace(_internalFileLocationRepresentation))
                {
                    Logger.Debug("FileLocation is not null and _internalFileLocationRepresentation is empty. Will set inner _internalFileLocationRepresentation.");
                    _internalFileLocationRepresentation = JsonConvert.SerializeObject(FileLocation);
                    Logger.Debug("FileLocation is not null and _internalFileLocationRepresentation was empty. Serialized value: {0}", _internalFileLocationRepresentation);
                }

                // Without a target type, JsonConvert.DeserializeObject returns a JObject for
                // object text, so a location set by SetAwsFileLocation comes back as an object
                // with Item1 and Item2, not a Tuple. When both values are already set and the
                // location is not a string, nothing changes.
                if (!string.IsNullOrWhiteSpace(_internalFileLocationRepresentation) && FileLocation == null)
                {
                    Logger.Debug("Deserializing from _internalFileLocationRepresentation. Value: {0}", _internalFileLocationRepresentation);
                    FileLocation = JsonConvert.DeserializeObject(_internalFileLocationRepresentation);
                }
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// One logger is shared by all instances and is used by both serialization hooks.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
