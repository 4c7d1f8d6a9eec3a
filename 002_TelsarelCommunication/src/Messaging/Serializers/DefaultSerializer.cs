using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Telsarel.Communication.Messaging.Serializers
{
    /// <summary>
    /// JSON text serializer (Newtonsoft.Json) for message content, faults, server errors and
    /// session keys. Enums are written by member name, as their data contracts say.
    /// </summary>
    public class DefaultSerializer : ISerializer
    {
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() }
        };

        public T Deserialize<T>(string dataToDeserialize)
        {
            return JsonConvert.DeserializeObject<T>(dataToDeserialize, SerializerSettings);
        }

        public object Deserialize(Type type, string dataToDeserialize)
        {
            return JsonConvert.DeserializeObject(dataToDeserialize, type, SerializerSettings);
        }

        public string Serialize<T>(T objectToSerialize)
        {
            return JsonConvert.SerializeObject(objectToSerialize, SerializerSettings);
        }
    }
}
