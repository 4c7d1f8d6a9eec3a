/*
 * Parses a task instruction JSON string into the requested type T. It guards only against null or
 * whitespace input.
 */
using System;
using Newtonsoft.Json;

namespace Telsarel.Services.Welbetor.Libraries.Entities.TaskInstructions
{
    public static class TaskInstructionsExtensions
    {
        public static T ToTaskInstructions<T>(this string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new ArgumentException("Provided JSON is null or whitespace. Cannot parse empty instructions.", nameof(json));
            }
            // Deserializes straight into T without checking which instruction type was sent, so
            // fields whose names do not match are silently left at their defaults.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
