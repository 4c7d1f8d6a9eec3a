/*
 * Wraps a RequestType and a string payload as JSON. Any structured payload therefore travels as an
 * escaped string inside the outer object, and the receiver must deserialize it a second time.
 */
using System;
using Newtonsoft.Json;

namespace Telsarel.Services.Welbetor.Libraries.Entities.Launcher
{
    public class Request
    {
        public RequestType RequestType { get; set; }
        public string RequestData { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Request FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new ArgumentException("Provided json is null or whitespace. There is no instruction to parse.", nameof(json));
            }
            return JsonConvert.DeserializeObject<Request>(json);
        }
    }
}
