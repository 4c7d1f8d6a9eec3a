/*
 * Merges a profile-supplied config object into a component's config object while keeping fields
 * that profiles do not govern. Both objects are round-tripped through JSON into ExpandoObject
 * dictionaries. Excluded top-level keys are then stripped from both, and the normalized JSON
 * strings are compared. If they match, the original component object is returned untouched.
 * Otherwise fresh copies are made and the excluded values are copied from the component onto the
 * profile copy, which becomes the result.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Utilities;
using Telsarel.Products.Libraries.Contracts;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries.Entities {
	public partial class ComponentConfig : DynamicConfigBase, IAuditedEntity {
		#region Business Methods
		/// <summary>
		/// A key is excluded when its type is All, or when it is Existing and the installation type
		/// is Existing. For example, an Existing key is removed for an Existing installation, but
		/// for any other installation it stays and takes part in the comparison.
		/// </summary>
		internal Object MergeSingleObjectConfigFromProfile(
			Object profileObject,
			Object componentObject,
			InstallationType installationType,
			Dictionary<String, ProfileFieldExclusionType> profileExcludedFields
		)
		{
			Logger.Info(
				"Begin: Parameters: profileObject={0}, componentObject={1}, installationType={2}, profileExcludedFields={3}",
				profileObject,
				componentObject,
				installationType,
				profileExcludedFields
			);
			// This empty JObject is what comes back when the component is null in the equal
			// branch, or when the profile copy deserializes to null.
			dynamic result = JObject.FromObject(new { });
			try {
				// Serializing and deserializing produces separate dictionaries, so the removals
				// below never touch the caller's objects.
				dynamic serializedProfileObject = JsonConvert.SerializeObject(profileObject);
				dynamic deserializedProfileObject = JsonConvert.DeserializeObject<ExpandoObject>(serializedProfileObject, new ExpandoObjectConverter());
				dynamic serializedComponentObject = JsonConvert.SerializeObject(componentObject);
				dynamic deserializedComponentObject = JsonConvert.DeserializeObject<ExpandoObject>(serializedComponentObject, new ExpandoObjectConverter());
				// Only top-level keys are removed; nested fields with the same name are left in
				// place.
				foreach (var jProp in profileExcludedFields.Keys) {
					var exclusionType = profileExcludedFields[jProp];
					if (exclusionType == ProfileFieldExclusionType.All || (exclusionType == ProfileFieldExclusionType.Existing && installationType == InstallationType.Existing)) {
						((IDictionary<String, Object>)deserializedProfileObject)?.Remove(jProp);
						((IDictionary<String, Object>)deserializedComponentObject)?.Remove(jProp);
					}
				}
				var filteredProfileObjectJson = JsonExtensions.NormalizeJson(JsonConvert.SerializeObject(deserializedProfileObject));
				var filteredComponentObjectJson = JsonExtensions.NormalizeJson(JsonConvert.SerializeObject(deserializedComponentObject));
				// Ordinal comparison treats any character difference left after normalization as a
				// real change.
				if (filteredProfileObjectJson.Equals(filteredComponentObjectJson, StringComparison.Ordinal)) {
					Logger.Info("Both objects are equal after removing the fields not governed by profiles. Returning the original component object as is.");
					result = componentObject ?? result;
				}
				else {
					Logger.Info("Found differences between the objects. Applying changes from profile, except the non-governed fields from the original component object.");
					// The copies are rebuilt because the earlier ones lost their excluded keys.
					// When the component lacks such a key, the profile's own value for it
					// survives.
					deserializedProfileObject = JsonConvert.DeserializeObject<ExpandoObject>(serializedProfileObject, new ExpandoObjectConverter());
					deserializedComponentObject = JsonConvert.DeserializeObject<ExpandoObject>(serializedComponentObject, new ExpandoObjectConverter());
					// With a null component there is nothing to preserve, so the profile copy is
					// returned unchanged.
					if (deserializedComponentObject != null) {
						foreach (var jProp in profileExcludedFields.Keys) {
							var exclusionType = profileExcludedFields[jProp];
							if (exclusionType == ProfileFieldExclusionType.All || (exclusionType == ProfileFieldExclusionType.Existing && installationType == InstallationType.Existing)) {
								Object value;
								if (((IDictionary<String, Object>)deserializedComponentObject).TryGetValue(jProp, out value)) {
									Logger.Info($"Copying \"{jProp}\" field from the original component object.");
									((IDictionary<String, Object>)deserializedProfileObject)[jProp] = value;
								}
								else {
									Logger.Info($"Field \"{jProp}\" was not found in the original component object.");
								}
							}
						}
					}
					result = deserializedProfileObject ?? result;
				}
				return result;
			}
			catch (Exception e) {
				// The exception is rethrown after logging, and the finally block still logs the
				// current result.
				Logger.Info("An error has occurred while merging a single object config from a profile.", e);
				throw;
			}
			finally {
				if (result == null) {
					Logger.Info("End: Result={0}", (Object)null);
				}
				else {
					Logger.Info("End: Result={0}", result);
				}
			}
		}
		#endregion
	}
}
