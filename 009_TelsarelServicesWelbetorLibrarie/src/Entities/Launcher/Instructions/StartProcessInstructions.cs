/*
 * Carries a path, its signature and an argument string, all as strings. The type round-trips
 * through Newtonsoft JSON. FromJson rejects null or whitespace input with ArgumentException before
 * deserializing.
 */
using System;
using Newtonsoft.Json;

namespace Telsarel.Services.Welbetor.Libraries.Entities.Launcher.Instructions
{
    public class StartProcessInstructions
    {
        public string Path { get; set; }
        public string PathSignature { get; set; }
        public string Arguments { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static StartProcessInstructions FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new ArgumentException("Provided json is null or whitespace. There is no instruction to parse.", nameof(json));
            }
            // Malformed JSON makes Newtonsoft throw. The literal text "null" passes the guard and
            // yields a null result.
            return JsonConvert.DeserializeObject<StartProcessInstructions>(json);
        }
    }
}
