/*
 * Represents a success-or-error reply as JSON. ResponseData is null on success and holds an
 * exception serialized to JSON on error. FromJson rejects null or whitespace input.
 */
using System;
using Newtonsoft.Json;

namespace Telsarel.Services.Welbetor.Libraries.Entities.Launcher
{
    public class Response
    {
        public ResponseType ResponseType { get; set; }
        public string ResponseData { get; set; }

        public static Response GetSuccessResponse()
        {
            return new Response { ResponseType = ResponseType.Success, ResponseData = null };
        }

        public static Response GetErrorResponse(Exception ex)
        {
            // The exception becomes a JSON string stored inside ResponseData, so after
            // Response.FromJson a receiver must deserialize ResponseData again to read the error
            // details.
            return new Response { ResponseType = ResponseType.Error, ResponseData = JsonConvert.SerializeObject(ex) };
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Response FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new ArgumentException("Provided json is null or whitespace. There is no instruction to parse.", nameof(json));
            }
            return JsonConvert.DeserializeObject<Response>(json);
        }
    }
}
