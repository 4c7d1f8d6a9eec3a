/*
 * Converts values between dynamic members and static or string members by round-tripping them
 * through Json.NET text. A member's DynamicMappingBehaviorAttribute decides whether strings are
 * parsed or produced as JSON, and a member without the attribute gets JSON handling.
 * HandleDynamicSource picks the path when the source is dynamic, and HandleDynamicDestination
 * picks it when the destination is.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Telsarel.Libraries.Utilities;

namespace Telsarel.Libraries.Mapping
{
  internal static class DynamicHandlers
  {
    public static bool IsDynamic(this MemberInfo member) => member.GetCustomAttributesCached<System.Runtime.CompilerServices.DynamicAttribute>().Any();

    internal static bool DeserializeFromJson(this MemberInfo member)
    {
      var behavior = member.GetCustomAttributesCached<DynamicMappingBehaviorAttribute>().SingleOrDefault();

      // A missing attribute counts as opting in.
      return behavior == null || behavior.DeserializeFromJson;
    }

    internal static bool SerializeToJson(this MemberInfo member)
    {
      var behavior = member.GetCustomAttributesCached<DynamicMappingBehaviorAttribute>().SingleOrDefault();

      return behavior == null || behavior.SerializeToJson;
    }

    /// <summary>
    /// Parsing without a target type yields Json.NET's object model, e.g. an object with A = 1
    /// becomes a JObject whose A token is 1.
    /// </summary>
    internal static dynamic ToDynamic(this object sourceValue) => JsonConvert.DeserializeObject(JsonConvert.SerializeObject(sourceValue));

    /// <summary>
    /// Same round trip, but parsed into destinationType, so members line up by JSON property name.
    /// </summary>
    internal static object DynamicToStatic(dynamic sourceValue, System.Type destinationType) => JsonConvert.DeserializeObject(JsonConvert.SerializeObject(sourceValue), destinationType);

    internal static dynamic StringToDynamic(string sourceValue, bool deserializeFromJson)
    {
      if (deserializeFromJson)
      {
        try
        {
          // Null stays null instead of reaching the parser.
          if (sourceValue == null) return null;

          return JsonConvert.DeserializeObject(sourceValue);
        }
        catch (System.Exception)
        {
          throw;
        }
      }
      else
      {
        // With JSON off, the raw string itself becomes the dynamic value.
        return sourceValue;
      }
    }

    internal static string DynamicToString(dynamic sourceValue, bool serializeToJson)
    {
      if (serializeToJson)
      {
        try
        {
          // Note: In this scenario, we need to ensure that the value is serialized to a JSON string if serializeToJson = true.

          return JsonConvert.SerializeObject(sourceValue);
        }
        catch (System.Exception)
        {
          throw;
        }
      }
      else
      {
        // With JSON off, the value must already be a string or this cast fails at runtime.
        return (string)sourceValue;
      }
    }

    internal static dynamic HandleDynamicSource(bool serializeToJson, bool destinationIsDynamic, System.Type destinationFieldType, object sourceValue)
    {
      // A dynamic destination is checked before the string case.
      if (destinationIsDynamic)
      {
        return sourceValue.ToDynamic();
      }
      else if (destinationFieldType == typeof(string))
      {
        return DynamicToString(sourceValue, serializeToJson);
      }
      else
      {
        return DynamicToStatic(sourceValue, destinationFieldType);
      }
    }

    internal static dynamic HandleDynamicDestination(bool deserializeFromJson, bool sourceIsDynamic, System.Type sourceFieldType, object sourceValue)
    {
      // Strings may carry JSON text, and every other type goes through ToDynamic.
      if (sourceFieldType == typeof(string))
      {
        return StringToDynamic((string)sourceValue, deserializeFromJson);
      }
      else
      {
        return sourceValue.ToDynamic();
      }
    }
  }
}
