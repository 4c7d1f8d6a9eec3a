/*
 * Carries a component device record whose untyped dynamic SchemaValue travels through
 * serialization as JSON text in _internalSchemaValueRepresentation. OnSerializing writes that text
 * before the members are written. OnDeserialized runs after reading and fills whichever of the two
 * members arrived empty from the other.
 */
using System;
using Newtonsoft.Json;
using Telsarel.Libraries.Logging;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    /// <summary>
    /// OptOut makes Json.NET write every public property, SchemaValue included, while a
    /// DataContract serializer writes only the DataMember ones.
    /// </summary>
    [DataContract,JsonObject(MemberSerialization.OptOut)]
    public class ComponentDevice 
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [DataMember] public int Id { get; set; }
        [DataMember] public string Key { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public int Version { get; set; }

        /// <summary>
        /// Has no DataMember, so DataContract serialization carries it only through the JSON text
        /// below.
        /// </summary>
        public dynamic SchemaValue { get; set; }

        [DataMember]
        public string _internalSchemaValueRepresentation { get; set; }

        /// <summary>
        /// Rebuilds the text on every serialization so it mirrors the current SchemaValue; a null
        /// SchemaValue clears the text instead of leaving an old value.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            Logger.Info("Begin");
            try
            {
                if (SchemaValue == null)
                {
                    Logger.Info("SchemaValue was null. Will set the inner _internalSchemaValueRepresentation to null.");
                    _internalSchemaValueRepresentation = null;

                    return;
                }

                Logger.Debug("SchemaValue was not null.");

                // For example, an object with a = 1 becomes {"a":1}.
                _internalSchemaValueRepresentation = JsonConvert.SerializeObject(SchemaValue);

                Logger.Debug("Serialized value: {0}", _internalSchemaValueRepresentation);
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// The cases below are checked in order, and only the string case returns early.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Logger.Info("Begin");
            try
            {
                // Only logs; when both are empty, nothing below changes either member.
                if(SchemaValue == null && string.IsNullOrWhiteSpace(_internalSchemaValueRepresentation))
                {
                    Logger.Info("Both _internalSchemaValueRepresentation and SchemaValue are null or whitespace.");
                }

                // A string SchemaValue is taken as already-serialized text and copied as is,
                // without parsing.
                if (SchemaValue is string )
                {
                    Logger.Debug("SchemaValue is string. Will set inner _internalSchemaValueRepresentation. Value: {0}", SchemaValue);

                    _internalSchemaValueRepresentation = SchemaValue;

                    return;
                }

                Logger.Debug("SchemaValue is not string, will (de)serialize it.");


                // Rebuilds the text when only SchemaValue arrived, as when Json.NET reads
                // SchemaValue directly.
                if (SchemaValue != null && string.IsNullOrWhiteSpace(_internalSchemaValueRepresentation))
                {
                    Logger.Debug("SchemaValue is not null and _internalSchemaValueRepresentation is empty. Will set inner _internalSchemaValueRepresentation.");

                    _internalSchemaValueRepresentation = JsonConvert.SerializeObject(SchemaValue);

                    Logger.Debug("SchemaValue is not null and _internalSchemaValueRepresentation was empty. Serialized value: {0}", _internalSchemaValueRepresentation);
                }

                if (!string.IsNullOrWhiteSpace(_internalSchemaValueRepresentation) && SchemaValue == null)
                {
                    Logger.Debug("Deserializing from _internalSchemaValueRepresentation. Value: {0}", _internalSchemaValueRepresentation);

                    // Without a target type Json.NET returns a JToken, so {"a":1} comes back as a
                    // JObject rather than the type it was written from.
                    SchemaValue = JsonConvert.DeserializeObject(_internalSchemaValueRepresentation);
                }
            }
            finally
            {
                Logger.Info("End");
            }
        }
    }
}
