using System;

namespace Telsarel.Libraries.Mapping
{
  /// <summary>
  /// Instructs the semi-automatic mapping mechanism how to handle dynamic map destinations.
  /// </summary>
  /// <remarks>
  /// <para>
  /// By default, the semi-automatic mapping infrastructure treats all dynamic properties and all string properties as
  /// JSON serialized properties.
  /// </para>
  /// <para>
  /// This means that, when mapping from a dynamic property to a string property, or vice versa, we will first execute a
  /// JsonConvert.Serialize or JsonConvert.Deserialize statement to ensure that the right serialization mapping occurs.
  /// </para>
  /// <para>
  /// This may not always be what you need to do, so this attribute allows you to explicitly provide that instruction to
  /// the mapping infrastructure.
  /// </para>
  /// </remarks>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
  public sealed class DynamicMappingBehaviorAttribute : Attribute
  {
    /// <summary>
    /// The default behavior to apply to dynamic -> string destinations, when no <see cref="DynamicMappingBehaviorAttribute"/> is used.
    /// </summary>
    /// <remarks>
    /// This will be JSON serialized.
    /// </remarks>
    public const bool SERIALIZE_TO_JSON_DEFAULT = true;

    /// <summary>
    /// The default behavior to apply to string -> dynamic destinations, when no <see cref="DynamicMappingBehaviorAttribute"/> is used.
    /// </summary>
    /// <remarks>
    /// This will be JSON deserialized.
    /// </remarks>
    public const bool DESERIALIZE_FROM_JSON_DEFAULT = true;

    /// <summary>
    /// Specifies whether or not to attempt a JSON deserialization from string -> dynamic destinations.
    /// </summary>
    public bool DeserializeFromJson { get; set; }

    /// <summary>
    /// Specifies whether or not to attempt a JSON serialization from dynamic -> string destinations.
    /// </summary>
    public bool SerializeToJson { get; set; }

    /// <summary>
    /// Creates a new <see cref="DynamicMappingBehaviorAttribute"/> object.
    /// </summary>
    /// <remarks>
    /// Both deserializeFromJson and serializeToJson have parameter overrides defined in <see cref="DESERIALIZE_FROM_JSON_DEFAULT"/> and <see cref="SERIALIZE_TO_JSON_DEFAULT"/>.
    /// </remarks>
    /// <param name="deserializeFromJson">Whether or not to deserialize values from JSON when performing a string -> dynamic mapping.</param>
    /// <param name="serializeToJson">Whether or not to serialize values to JSON when performing a dynamic -> string mapping.</param>
    public DynamicMappingBehaviorAttribute(bool deserializeFromJson = DESERIALIZE_FROM_JSON_DEFAULT, bool serializeToJson = SERIALIZE_TO_JSON_DEFAULT)
    {
      // Assignment order does not matter, because the two properties are independent.
      this.SerializeToJson = serializeToJson;
      // The constructor's parameters run in the opposite order to these assignments, so a single
      // positional argument sets DeserializeFromJson. For example, new
      // DynamicMappingBehaviorAttribute(false) turns off only deserialization.
      this.DeserializeFromJson = deserializeFromJson;
    }
  }
}
