/*
 * Copies data between objects of different types by reflection, matching public instance fields
 * and properties by name or by MappingAliasAttribute aliases. The object overloads of Map all end
 * in MapImpl. MapImpl first checks a process-wide registry of custom functions keyed by the exact
 * runtime source and destination types. Otherwise it builds a name-to-member table from the
 * source, prunes it with the direction rules on both sides' aliases, and assigns each matched
 * destination member. Collection members go to MapEnumerable, nested class members recurse through
 * Map, and scalar mismatches go through TryEnumCast and then TryCast, with failures rethrown
 * wrapped in MappingException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;
using Telsarel.Libraries.Utilities;

namespace Telsarel.Libraries.Mapping
{
	/// <summary>
	/// The Map overloads are extension methods, so any object, list or array can call
	/// source.Map&lt;T&gt;() directly; the object overloads reach the registry below through
	/// MapImpl.
	/// </summary>
	public static class AutoMapper
	{
		#region Constructors

		#endregion

		#region Overloads

		/// <summary>
		/// Registry of custom conversions, keyed by the (source type, destination type) pair; Tuple
		/// compares its items by value, so a freshly built pair finds an existing entry. The field
		/// is static and private and nothing in this class removes entries, so a registration lasts
		/// for the life of the process.
		/// </summary>
		private static Dictionary<Tuple<Type, Type>, Delegate> mappingFunctions = new Dictionary<Tuple<Type, Type>, Delegate>();

		public static void RegisterMappingFunc<TSource, TDestination>(Func<TSource, TDestination> mappingFunction)
		{
			// Same-type pairs are refused. So when MapImpl copies a registered function's result
			// into a destination of that same type, the lookup for that pair never finds a
			// function and falls through to the member-by-member copy instead of calling the
			// function again.
			if (typeof(TSource) == typeof(TDestination))
			{
				throw new InvalidOperationException("The type of TSource and TDestination cannot be the same. This creates a circular reference which the AutoMapper does not support.");
			}

			Tuple<Type, Type> typePair = new Tuple<Type, Type>(typeof(TSource), typeof(TDestination));
			// A second registration for the same pair throws rather than replacing the first.
			if (!mappingFunctions.ContainsKey(typePair))
			{
				mappingFunctions.Add(typePair, mappingFunction);
			}
			else
			{
				throw new InvalidOperationException("The automapper already contains a mapping function for this type TSource-TDestination pair.");
			}
		}

		public static Func<TSource, TDestination> GetMappingFunc<TSource, TDestination>()
		{
			Tuple<Type, Type> typePair = new Tuple<Type, Type>(typeof(TSource), typeof(TDestination));
			// The dictionary indexer throws KeyNotFoundException when no function was registered
			// for the pair, so call HasMappingFunc first if absence is possible.
			var func = (Func<TSource, TDestination>)mappingFunctions[typePair];

			return func;
		}

		public static bool HasMappingFunc<TSource, TDestination>()
		{
			Tuple<Type, Type> typePair = new Tuple<Type, Type>(typeof(TSource), typeof(TDestination));
			return mappingFunctions.ContainsKey(typePair);
		}

		public static TDestination Map<TSourceBaseType, TDestination>(this TSourceBaseType source)
		{
			if (source == null)
			{
				return default(TDestination);
			}

			// Maps through the static type TSourceBaseType: the source is first copied into a new
			// TSourceBaseType instance, so the second step's registry lookup and member discovery
			// see exactly that type, not the runtime subtype. For example, a Customer mapped as
			// Map<Person, Dto> has its Person members copied into a new Person, which is then
			// mapped to Dto. TSourceBaseType must therefore be a concrete type with a public
			// parameterless constructor.
			return Map<TDestination>(source.Map<TSourceBaseType>());
		}

		public static TDestination Map<TDestination>(this object source)
		{
			if (source == null)
			{
				return default(TDestination);
			}

			var sourceType = source.GetType();

			// TDestination needs a public parameterless constructor; this call sits outside the
			// try, so a failure here surfaces as Activator's own exception rather than as
			// MappingException.
			TDestination destination = (TDestination)Activator.CreateInstance(typeof(TDestination));

			try
			{
				// The registry is searched by the runtime type of source, so a function registered
				// for a base type is not used for a subtype.
				MapImpl(source, destination);
			}
			catch (Exception exception)
			{
				throw new MappingException("There was an exception while mapping. See the inner exception for details.", exception);
			}

			return destination;
		}

		/// <summary>
		/// Fills an existing destination in place; destination members with no matching source
		/// member keep their current values.
		/// </summary>
		public static void Map(this object source, object destination)
		{
			// With a null source nothing is copied and the caller's destination object is left
			// exactly as it was.
			if (source == null)
			{
				destination = null;
				return;
			}

			try
			{
				MapImpl(source, destination);
			}
			catch (Exception exception)
			{
				throw new MappingException("There was an exception while mapping. See the inner exception for details.", exception);
			}
		}

		public static List<TDestination> Map<TSource, TDestination>(this List<TSource> sourceList)
		{
			if (sourceList == null)
			{
				return null;
			}

			List<TDestination> TDestinationList = new List<TDestination>();

			foreach (TSource tsource in sourceList)
			{
				try
				{
					// Each element goes through the single-object Map, so a null element becomes
					// default(TDestination). An error there is wrapped a second time here, giving
					// a MappingException whose inner exception is another MappingException.
					TDestinationList.Add(tsource.Map<TDestination>());
				}
				catch (Exception exception)
				{
					throw new MappingException("There was an exception while mapping. See the inner exception for details.", exception);
				}
			}

			return TDestinationList;
		}

		public static TDestination[] Map<TSource, TDestination>(this TSource[] sourceArray)
		{
			try
			{
				// A null array makes ToList throw ArgumentNullException, which reaches the caller
				// wrapped in MappingException rather than producing a null result.
				return sourceArray.ToList().Map<TSource, TDestination>().ToArray();
			}
			catch (Exception exception)
			{
				throw new MappingException("There was an exception while mapping. See the inner exception for details.", exception);
			}
		}

		public static TDestination[] Map<TSource, TDestination>(this TSource[] sourceArray, Func<TSource, TDestination> mappingFunction)
		{
			try
			{
				// A null mappingFunction is rejected by the list overload with
				// ArgumentNullException, which this catch then wraps in MappingException.
				return sourceArray.ToList().Map<TSource, TDestination>(mappingFunction).ToArray();
			}
			catch (Exception exception)
			{
				throw new MappingException("There was an exception while mapping. See the inner exception for details.", exception);
			}
		}

		public static TDestination Map<TSource, TDestination>(this TSource source, Func<TSource, TDestination> mappingFunction)
		{
			try
			{
				// The null check is inside the try, so a missing function is reported as
				// MappingException with an inner ArgumentNullException; the function itself
				// receives source even when source is null.
				if (mappingFunction == null)
				{
					throw new ArgumentNullException("mappingFunction");
				}

				return mappingFunction(source);
			}
			catch (Exception exception)
			{
				throw new MappingException("There was an exception while mapping. See the inner exception for details.", exception);
			}
		}

		public static List<TDestination> Map<TSource, TDestination>(this List<TSource> sourceList, Func<TSource, TDestination> mappingFunction)
		{
			// Unlike the single-object overload, this check runs outside any try, so the
			// ArgumentNullException reaches the caller unwrapped, and it is raised even when
			// sourceList is null.
			if (mappingFunction == null)
			{
				throw new ArgumentNullException("mappingFunction");
			}

			List<TDestination> destinationObjectList = new List<TDestination>();

			if (sourceList == null)
			{
				return null;
			}

			// An empty list yields a new empty list; only a null list yields null.
			if (sourceList.Count <= 0)
			{
				return destinationObjectList;
			}

			foreach (TSource tsource in sourceList)
			{
				try
				{
					destinationObjectList.Add(mappingFunction(tsource));
				}
				catch (Exception exception)
				{
					throw new MappingException("There was an exception while mapping. See the inner exception for details.", exception);
				}
			}

			return destinationObjectList;
		}

		#endregion

		#region Helper Methods

		#region MapImpl

		/// <summary>
		/// Copies members from sourceObject into the already-created destinationObject; both must
		/// be non-null, which the public overloads ensure by checking source and creating or
		/// receiving the destination.
		/// </summary>
		private static void MapImpl(object sourceObject, object destinationObject)
		{
			Type sourceType = sourceObject.GetType();
			Type destinationType = destinationObject.GetType();

			Tuple<Type, Type> typePair = new Tuple<Type, Type>(sourceType, destinationType);
			if (mappingFunctions.ContainsKey(typePair))
			{
				// The registered function returns a new destination-typed object, and Map copies
				// its members into destinationObject so that the caller's instance is the one
				// filled. DynamicInvoke wraps exceptions thrown by the function in
				// TargetInvocationException, and a null result leaves the destination unchanged.
				mappingFunctions[typePair].DynamicInvoke(sourceObject).Map(destinationObject);
				return;
			}

			// load the source object with the available stuff.
			Dictionary<string, MemberInfo> sourceMapping = new Dictionary<string, MemberInfo>();

			// load all the available mapping aliases for the Source object.
			foreach (MemberInfo fieldInfo in sourceType.FindMembers(MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance, null, null))
			{
				// Every public instance field and property, inherited ones included, is first
				// reachable under its own name; the alias rules below then add alias keys or
				// withdraw names.
				sourceMapping.Add(fieldInfo.Name, fieldInfo);

				// Rules are ordered by alias text and, for equal text, rules without
				// CounterpartType come before rules that name one, so a type-specific rule runs
				// last and can override a general one. Example: a member with a blank alias set to
				// None and another blank alias with CounterpartType Dto set to Source is removed,
				// then re-added when mapping to Dto, but stays removed for every other
				// destination.
				foreach (MappingAliasAttribute mka in fieldInfo.GetCustomAttributesCached<MappingAliasAttribute>()
					.OrderBy(maa => maa.Alias)
					.ThenBy(maa => maa.CounterpartType == null ? 0 : 1)
					.ToList())
				{
					// A blank alias carries a direction rule for the member's own name; a
					// non-blank alias adds or removes an extra key that points at the same member.
					if (string.IsNullOrWhiteSpace(mka.Alias))
					{
						if (mka.CounterpartType == null || mka.CounterpartType == destinationType)
						{
							switch (mka.AllowedDirections)
							{
								case MappingDirection.None:
								case MappingDirection.Destination:
									// None and Destination mean the member may not be read for
									// this destination type, so its name is withdrawn; Remove on
									// an absent key does nothing.
									sourceMapping.Remove(fieldInfo.Name);
									break;
								case MappingDirection.Source:
								case MappingDirection.Both:
									// Source and Both restore the name if an earlier, more general
									// rule removed it; the ContainsKey check keeps Add from
									// throwing on a duplicate key.
									if (!sourceMapping.ContainsKey(fieldInfo.Name))
									{
										sourceMapping.Add(fieldInfo.Name, fieldInfo);
									}

									break;
							}
						}
					}
					else
					{
						if (mka.CounterpartType == null || mka.CounterpartType == destinationType)
						{
							switch (mka.AllowedDirections)
							{
								case MappingDirection.None:
								case MappingDirection.Destination:
									sourceMapping.Remove(mka.Alias);
									break;
								case MappingDirection.Source:
								case MappingDirection.Both:
									{
										if (!sourceMapping.ContainsKey(mka.Alias))
										{
											// Only the first member to claim an alias text keeps
											// it; a later member claiming the same text is
											// ignored.
											sourceMapping.Add(mka.Alias, fieldInfo);
										}
									}

									break;
							}
						}
					}
				}
			}

			// apply the mapping aliases of the Destination object -- names that the destination does not accept are removed from the source mapping.
			foreach (MemberInfo TDestinationFieldInfo in destinationType.FindMembers(MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance, null, null))
			{
				// The destination's own aliases can veto keys: a rule marked Source or None that
				// applies to this source type removes the destination member's name, or that
				// alias, from the source table, so nothing is copied under that key.
				List<MappingAliasAttribute> destinationAliases = TDestinationFieldInfo.GetCustomAttributesCached<MappingAliasAttribute>()
					.OrderBy(maa => maa.Alias)
					.ThenBy(maa => maa.CounterpartType == null ? 0 : 1)
					.ToList();

				foreach (MappingAliasAttribute mka in destinationAliases)
				{
					if (string.IsNullOrWhiteSpace(mka.Alias))
					{
						if (mka.CounterpartType == null || mka.CounterpartType == sourceType)
						{
							switch (mka.AllowedDirections)
							{
								case MappingDirection.Source:
								case MappingDirection.None:
									// The veto is lifted when the same destination member also has
									// an alias naming this exact source type as counterpart with
									// Destination or Both. SingleOrDefault throws if more than one
									// alias matches, and that surfaces as MappingException.
									MappingAliasAttribute bothCounterpart = destinationAliases.SingleOrDefault(a =>
											a.CounterpartType != null &&
											a.CounterpartType == sourceType &&
											(a.AllowedDirections == MappingDirection.Destination || a.AllowedDirections == MappingDirection.Both));

									if (bothCounterpart == null)
									{
										sourceMapping.Remove(TDestinationFieldInfo.Name);
									}

									break;
							}
						}
					}
					else
					{
						if (mka.CounterpartType == null || mka.CounterpartType == sourceType)
						{
							switch (mka.AllowedDirections)
							{
								case MappingDirection.Source:
								case MappingDirection.None:
									{
										MappingAliasAttribute bothCounterpart = destinationAliases
												.SingleOrDefault(a =>
													a.CounterpartType != null &&
													a.CounterpartType == sourceType &&
													(a.AllowedDirections == MappingDirection.Destination || a.AllowedDirections == MappingDirection.Both));

										if (bothCounterpart == null)
										{
											sourceMapping.Remove(mka.Alias);
										}
									}

									break;
							}
						}
					}
				}
			}

			// now load up all of the destination fields
			foreach (MemberInfo destinationMemberInfo in destinationType.FindMembers(MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance, null, null))
			{
				// we need to access these one at a time.
				List<string> destinationMappingAliases = new List<string>() { destinationMemberInfo.Name };
				// The member's own name is tried first, then its alias texts; matchFound returns
				// the first key present in the source table.
				destinationMappingAliases.AddRange(destinationMemberInfo.GetCustomAttributesCached<MappingAliasAttribute>().Select(mka => mka.Alias));

				MemberInfo sourceFieldInfo;

				if (matchFound(destinationMappingAliases, sourceMapping, out sourceFieldInfo))
				{
					if (destinationMemberInfo is PropertyInfo)
					{
						bool isEnumerable = false;
						Type destinationMemberType = ((PropertyInfo)destinationMemberInfo).PropertyType;
						// string implements IEnumerable but is treated as a scalar; any other
						// array or IEnumerable type goes to MapEnumerable.
						if (destinationMemberType != typeof(string) && ((destinationMemberType.IsArray) || destinationMemberType.GetInterfaces().Contains(typeof(IEnumerable))))
						{
							isEnumerable = true;
						}

						// the destination member is a property and the source member is a property
						if (sourceFieldInfo is PropertyInfo)
						{
							// The value is read before the branches; when both member types are
							// equal it is assigned as is, so a class-typed value ends up shared by
							// reference between source and destination rather than copied.
							object sourceValue = ((PropertyInfo)sourceFieldInfo).GetValue(sourceObject);
							Type sourceValueType = ((PropertyInfo)sourceFieldInfo).PropertyType;
							Type destinationValueType = ((PropertyInfo)destinationMemberInfo).PropertyType;

							// Proccess enumerable

							if (isEnumerable)
							{
								// A null source collection leaves the destination member
								// unchanged, because MapEnumerable returns without setting it; a
								// non-null one replaces the member with a newly built collection.
								MapEnumerable(((PropertyInfo)sourceFieldInfo).GetValue(sourceObject), destinationObject, destinationMemberInfo);
								continue;
							}

							// Proccess Dynamic

							if (DynamicHandlers.IsDynamic(destinationMemberInfo) || DynamicHandlers.IsDynamic(sourceFieldInfo))
							{
								if (DynamicHandlers.IsDynamic(sourceFieldInfo))
								{
									((PropertyInfo)destinationMemberInfo).SetValue(destinationObject, DynamicHandlers.HandleDynamicSource(DynamicHandlers.SerializeToJson(sourceFieldInfo), DynamicHandlers.IsDynamic(destinationMemberInfo), destinationValueType, sourceValue));
								}

								// When both members are dynamic, both handlers run, and the value
								// written here by the destination-side handler is the one that
								// remains.
								if (DynamicHandlers.IsDynamic(destinationMemberInfo))
								{
									((PropertyInfo)destinationMemberInfo).SetValue(destinationObject, DynamicHandlers.HandleDynamicDestination(DynamicHandlers.DeserializeFromJson(destinationMemberInfo), DynamicHandlers.IsDynamic(sourceFieldInfo), sourceValueType, sourceValue));
								}

								continue;
							}

							// the types differ: map nested classes or cast the value
							if (((PropertyInfo)sourceFieldInfo).PropertyType != ((PropertyInfo)destinationMemberInfo).PropertyType)
							{
								// A differing class type other than string is filled by a
								// recursive Map into a fresh instance. The instance is created
								// even when the source value is null, so that type still needs a
								// public parameterless constructor, and the member is then set to
								// null.
								if (destinationValueType.IsClass && destinationValueType != typeof(string))
								{
									object classObject = Activator.CreateInstance(destinationValueType);

									if (sourceValue != null)
									{
										sourceValue.Map(classObject);
									}
									else
									{
										classObject = null;
									}

									((PropertyInfo)destinationMemberInfo).SetValue(destinationObject, classObject);
								}
								else
								{
									// TryEnumCast runs first because string-to-enum and
									// enum-to-string have no conversion TryCast could build; a
									// null source value succeeds here with a null result.
									if (TryEnumCast(destinationValueType, sourceValue, out object result))
									{
										((PropertyInfo)destinationMemberInfo).SetValue(destinationObject, result);
									}
									else if (TryCast(destinationValueType, sourceValue, out result))
									{
										((PropertyInfo)destinationMemberInfo).SetValue(destinationObject, result);
									}
									else
									{
										// Reached when neither method can convert, for example an
										// int member mapped to a string member.
										throw new InvalidOperationException($"Unable to Map between fields of type {sourceValueType.Name} and {destinationValueType.Name}. On Fields: {sourceFieldInfo.Name} and {destinationMemberInfo.Name}");
									}
								}
							}
							else
							{
								((PropertyInfo)destinationMemberInfo).SetValue(destinationObject, ((PropertyInfo)sourceFieldInfo).GetValue(sourceObject));
							}
						}

						// the destination member is a property, but the source member is a field
						if (sourceFieldInfo is FieldInfo)
						{
							// Same sequence as the property-to-property case, with the value read
							// from a source field.
							object sourceValue = ((FieldInfo)sourceFieldInfo).GetValue(sourceObject);
							Type sourceValueType = ((FieldInfo)sourceFieldInfo).FieldType;
							Type destinationValueType = ((PropertyInfo)destinationMemberInfo).PropertyType;

							// Proccess enumerable

							if (isEnumerable)
							{
								MapEnumerable(((FieldInfo)sourceFieldInfo).GetValue(sourceObject), destinationObject, destinationMemberInfo);
								continue;
							}

							// Proccess Dynamic

							if (DynamicHandlers.IsDynamic(destinationMemberInfo) || DynamicHandlers.IsDynamic(sourceFieldInfo))
							{
								if (DynamicHandlers.IsDynamic(sourceFieldInfo))
								{
									((PropertyInfo)destinationMemberInfo).SetValue(destinationObject, DynamicHandlers.HandleDynamicSource(DynamicHandlers.SerializeToJson(sourceFieldInfo), DynamicHandlers.IsDynamic(destinationMemberInfo), destinationValueType, sourceValue));
								}

								if (DynamicHandlers.IsDynamic(destinationMemberInfo))
								{
									((PropertyInfo)destinationMemberInfo).SetValue(destinationObject, DynamicHandlers.HandleDynamicDestination(DynamicHandlers.DeserializeFromJson(destinationMemberInfo), DynamicHandlers.IsDynamic(sourceFieldInfo), sourceValueType, sourceValue));
								}

								continue;
							}

							// the types differ: map nested classes or cast the value
							if (((FieldInfo)sourceFieldInfo).FieldType != ((PropertyInfo)destinationMemberInfo).PropertyType)
							{
								if (destinationValueType.IsClass && destinationValueType != typeof(string))
								{
									object classObject = Activator.CreateInstance(destinationValueType);

									if (sourceValue != null)
									{
										sourceValue.Map(classObject);
									}
									else
									{
										classObject = null;
									}

									((PropertyInfo)destinationMemberInfo).SetValue(destinationObject, classObject);
								}
								else
								{
									if (TryEnumCast(destinationValueType, sourceValue, out var result))
									{
										((PropertyInfo)destinationMemberInfo).SetValue(destinationObject, result);
									}
									else if (TryCast(destinationValueType, sourceValue, out result))
									{
										((PropertyInfo)destinationMemberInfo).SetValue(destinationObject, result);
									}
									else
									{
										throw new InvalidOperationException($"Unable to Map between fields of type {sourceValueType.Name} and {destinationValueType.Name}. On Fields: {sourceFieldInfo.Name} and {destinationMemberInfo.Name}");
									}
								}
							}
							else
							{
								((PropertyInfo)destinationMemberInfo).SetValue(destinationObject, ((FieldInfo)sourceFieldInfo).GetValue(sourceObject));
							}
						}
					}

					// Field destinations repeat the property steps with FieldInfo.SetValue; a
					// member is either a property or a field, so only one of the two outer
					// branches runs.
					if (destinationMemberInfo is FieldInfo destinationFieldInfo2)
					{
						bool isEnumerable = false;
						Type destinationMemberType = destinationFieldInfo2.FieldType;
						if (destinationMemberType != typeof(string) && ((destinationMemberType.IsArray) || destinationMemberType.GetInterfaces().Contains(typeof(IEnumerable))))
						{
							isEnumerable = true;
						}

						// the destination member is a field, but the source member is a property
						if (sourceFieldInfo is PropertyInfo)
						{
							object sourceValue = ((PropertyInfo)sourceFieldInfo).GetValue(sourceObject);
							Type sourceValueType = ((PropertyInfo)sourceFieldInfo).PropertyType;
							Type destinationValueType = ((FieldInfo)destinationMemberInfo).FieldType;

							// Proccess enumerable

							if (isEnumerable)
							{
								MapEnumerable(sourceValue, destinationObject, destinationMemberInfo);
								continue;
							}

							// Proccess Dynamic

							if (DynamicHandlers.IsDynamic(destinationMemberInfo) || DynamicHandlers.IsDynamic(sourceFieldInfo))
							{
								if (DynamicHandlers.IsDynamic(sourceFieldInfo))
								{
									((FieldInfo)destinationMemberInfo).SetValue(destinationObject, DynamicHandlers.HandleDynamicSource(DynamicHandlers.SerializeToJson(sourceFieldInfo), DynamicHandlers.IsDynamic(destinationMemberInfo), destinationValueType, sourceValue));
								}

								if (DynamicHandlers.IsDynamic(destinationMemberInfo))
								{
									((FieldInfo)destinationMemberInfo).SetValue(destinationObject, DynamicHandlers.HandleDynamicDestination(DynamicHandlers.DeserializeFromJson(destinationMemberInfo), DynamicHandlers.IsDynamic(sourceFieldInfo), sourceValueType, sourceValue));
								}

								continue;
							}

							// the types differ: map nested classes or cast the value
							if (((PropertyInfo)sourceFieldInfo).PropertyType != ((FieldInfo)destinationMemberInfo).FieldType)
							{
								if (destinationValueType.IsClass && destinationValueType != typeof(string))
								{
									object classObject = Activator.CreateInstance(destinationValueType);

									if (sourceValue != null)
									{
										sourceValue.Map(classObject);
									}
									else
									{
										classObject = null;
									}

									((FieldInfo)destinationMemberInfo).SetValue(destinationObject, classObject);
								}
								else
								{
									if (TryEnumCast(destinationValueType, sourceValue, out var result))
									{
										((FieldInfo)destinationMemberInfo).SetValue(destinationObject, result);
									}
									else if (TryCast(destinationValueType, sourceValue, out result))
									{
										((FieldInfo)destinationMemberInfo).SetValue(destinationObject, result);
									}
									else
									{
										throw new InvalidOperationException($"Unable to Map between fields of type {sourceValueType.Name} and {destinationValueType.Name}. On Fields: {sourceFieldInfo.Name} and {destinationMemberInfo.Name}");
									}
								}
							}
							else
							{
								((FieldInfo)destinationMemberInfo).SetValue(destinationObject, sourceValue);
							}
						}

						// the destination member is a field and the source member is a field
						if (sourceFieldInfo is FieldInfo)
						{
							object sourceValue = ((FieldInfo)sourceFieldInfo).GetValue(sourceObject);
							Type sourceValueType = ((FieldInfo)sourceFieldInfo).FieldType;
							Type destinationValueType = ((FieldInfo)destinationMemberInfo).FieldType;

							// Proccess enumerable

							if (isEnumerable)
							{
								MapEnumerable(((FieldInfo)sourceFieldInfo).GetValue(sourceObject), destinationObject, destinationMemberInfo);
								continue;
							}

							// Proccess Dynamic

							if (DynamicHandlers.IsDynamic(destinationMemberInfo) || DynamicHandlers.IsDynamic(sourceFieldInfo))
							{
								if (DynamicHandlers.IsDynamic(sourceFieldInfo))
								{
									((FieldInfo)destinationMemberInfo).SetValue(destinationObject, DynamicHandlers.HandleDynamicSource(DynamicHandlers.SerializeToJson(sourceFieldInfo), DynamicHandlers.IsDynamic(destinationMemberInfo), destinationValueType, sourceValue));
								}

								if (DynamicHandlers.IsDynamic(destinationMemberInfo))
								{
									((FieldInfo)destinationMemberInfo).SetValue(destinationObject, DynamicHandlers.HandleDynamicDestination(DynamicHandlers.DeserializeFromJson(destinationMemberInfo), DynamicHandlers.IsDynamic(sourceFieldInfo), sourceValueType, sourceValue));
								}

								continue;
							}

							// the types differ: map nested classes or cast the value
							if (((FieldInfo)sourceFieldInfo).FieldType != ((FieldInfo)destinationMemberInfo).FieldType)
							{
								if (destinationValueType.IsClass && destinationValueType != typeof(string))
								{
									object classObject = Activator.CreateInstance(destinationValueType);

									if (sourceValue != null)
									{
										sourceValue.Map(classObject);
									}
									else
									{
										classObject = null;
									}

									((FieldInfo)destinationMemberInfo).SetValue(destinationObject, classObject);
								}
								else
								{
									if (TryEnumCast(destinationValueType, sourceValue, out var result))
									{
										((FieldInfo)destinationMemberInfo).SetValue(destinationObject, result);
									}
									else if (TryCast(destinationValueType, sourceValue, out result))
									{
										((FieldInfo)destinationMemberInfo).SetValue(destinationObject, result);
									}
									else
									{
										throw new InvalidOperationException($"Unable to Map between fields of type {sourceValueType.Name} and {destinationValueType.Name}. On Fields: {sourceFieldInfo.Name} and {destinationMemberInfo.Name}");
									}
								}
							}
							else
							{
								((FieldInfo)destinationMemberInfo).SetValue(destinationObject, ((FieldInfo)sourceFieldInfo).GetValue(sourceObject));
							}
						}
					}
				}
			}
		}

		#endregion

		#region MapEnumerable

		/// <summary>
		/// Builds a new collection of the destination member's type from the source collection and
		/// assigns it to the member. The element types, taken from the first generic argument, the
		/// array element type or else object, decide whether elements are copied, cast or mapped
		/// member by member.
		/// </summary>
		private static void MapEnumerable(object sourceFieldValue, object destinationObject, MemberInfo destinationFieldInfo)
		{
			if (destinationFieldInfo == null)
			{
				throw new ArgumentNullException("destinationFieldInfo", "destinationFieldInfo is null. There is an error in the AutoMapper.");
			}

			// this will be checked before calling in, so just double check it again here
			if (sourceFieldValue == null)
			{
				// A null source collection leaves the destination member as it was.
				return;
			}

			Type sourceFieldType = sourceFieldValue.GetType();

			bool sourceTypeIsArray = sourceFieldType.IsArray;
			bool sourceTypeIsEnumerable = sourceFieldType.GetInterfaces().Contains(typeof(IEnumerable));
			bool destinationTypeIsArray = false;
			bool destinationTypeIsEnumerable = false;
			bool destinationTypeIsProperty = destinationFieldInfo as PropertyInfo != null;
			bool destinationTypeIsField = destinationFieldInfo as FieldInfo != null;

			// Make sure to check to see if the destination type is an array because we need to keep track of that, too.

			Type destinationFieldType;

			Type destinationType;
			if (destinationTypeIsProperty)
			{
				destinationFieldType = ((PropertyInfo)destinationFieldInfo).PropertyType;

				if (destinationFieldType.IsGenericType)
				{
					// Only the first generic argument is taken as the element type, so List<Order>
					// gives Order.
					destinationType = ((PropertyInfo)destinationFieldInfo).PropertyType.GetGenericArguments()[0];
				}
				else if (destinationFieldType.IsArray)
				{
					destinationTypeIsArray = true;
					destinationType = ((PropertyInfo)destinationFieldInfo).PropertyType.GetElementType();
				}
				else
				{
					destinationType = typeof(object);
				}
			}
			else
			{
				destinationFieldType = ((FieldInfo)destinationFieldInfo).FieldType;

				if (destinationFieldType.IsGenericType)
				{
					destinationType = ((FieldInfo)destinationFieldInfo).FieldType.GetGenericArguments()[0];
				}
				else if (destinationFieldType.IsArray)
				{
					destinationTypeIsArray = true;
					destinationType = ((FieldInfo)destinationFieldInfo).FieldType.GetElementType();
				}
				else
				{
					destinationType = typeof(object);
				}
			}

			if (!destinationTypeIsArray)
			{
				destinationTypeIsEnumerable = destinationFieldType.GetInterfaces().Contains(typeof(IEnumerable));
			}

			// A non-generic, non-array destination falls back to element type object, but it must
			// still implement IEnumerable to get past this check.
			if (!destinationTypeIsArray && !destinationTypeIsEnumerable)
			{
				throw new InvalidOperationException("An attempt is being made to map a non-enumerable type to an enumerable type. This is invalid.");
			}

			// if the field is enumerable, assign each element to the appropriate destination - spin through anything that doesn't map to the destination
			int count = 0;

			bool implementsCollection = sourceFieldType.GetInterfaces().Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(ICollection<>)) || sourceFieldType.GetGenericTypeDefinition() == typeof(ICollection<>);

			// count is used only to size a destination array: arrays use Length, IList uses Count,
			// and ICollection<T> types are read through their public Count property by reflection.
			if (sourceTypeIsArray)
			{
				count = ((Array)sourceFieldValue).Length;
			}
			else
			{
				if (sourceTypeIsEnumerable && sourceFieldType.GetInterfaces().Contains(typeof(IList)))
				{
					count = ((IList)sourceFieldValue).Count;
				}
				else if (sourceTypeIsEnumerable && implementsCollection)
				{
					PropertyInfo countPropertyInfo = sourceFieldType.GetProperty("Count", BindingFlags.Public | BindingFlags.Instance);
					if (countPropertyInfo == null)
					{
						throw new InvalidOperationException(string.Format("Unable to map from the source to the destination for destination field: {0}. The source member implements ICollection<T> but no Count property could be found.", destinationFieldInfo.Name));
					}

					count = (int)countPropertyInfo.GetValue(sourceFieldValue);
				}
				else
				{
					// Any other source enumerable is rejected here.
					throw new InvalidOperationException("The AutoMapper supports only arrays and types that support IList or ICollection<T> as nested collections. The source member is not an array nor does it implement IList or ICollection<T>.");
				}
			}

			// determine the types of the elements in the collection so that in the instance where the two are
			// not value-type or cross-cast compatible we can allow the mapper to spin through them and to set the appropriate types.
			Type sourceType;
			if (sourceFieldType.IsGenericType)
			{
				sourceType = sourceFieldType.GetGenericArguments()[0];
			}
			else if (sourceFieldType.IsArray)
			{
				sourceType = sourceFieldType.GetElementType();
			}
			else
			{
				sourceType = typeof(object);
			}

			bool sourceDestinationSameType = false;

			// two cases where this block is used, so that the AutoMapper knows up front whether a different conversion is necessary.

			if (sourceType == destinationType)
			{
				sourceDestinationSameType = true;
			}
			else if (destinationType.IsInterface || destinationType.IsAbstract || destinationType.IsValueType || destinationType == typeof(string))
			{
				// When element types differ and the destination element cannot be instantiated
				// (interface, abstract type, value type or string), the source elements are
				// test-cast first, so an impossible mapping fails before any collection is built.
				foreach (object newObject in (IEnumerable)sourceFieldValue)
				{
					// A success sets sourceDestinationSameType, which from here on means the
					// elements can be cast directly, not strictly that the types are equal; null
					// items pass because both Try methods accept null.
					if (!(sourceDestinationSameType = destinationType.TryEnumCast(newObject, out object value) || destinationType.TryCast(newObject, out value)))
					{
						throw new InvalidOperationException("An attempt is being made to map to a destination element type that is not a concrete class and that cannot be directly cast. This is not supported. The destination element type must be a concrete class or it must be possible to directly cast from the source to the destination.");
					}

					// With a typed source collection the first non-null item stands for all; with
					// object elements every item is checked, since each may have a different
					// runtime type. Example: List<int> to List<long> stops after the first item,
					// which TryCast widens.
					if (newObject != null && sourceType != typeof(object))
					{
						break;
					}
				}
			}

			// The destination must be an array, an IList or an ICollection<T>, so that elements
			// have somewhere to go.
			bool destinationImplementsCollection = destinationFieldType.GetInterfaces().Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(ICollection<>)) || destinationFieldType.GetGenericTypeDefinition() == typeof(ICollection<>);
			if (!destinationTypeIsArray && !destinationFieldType.GetInterfaces().Contains(typeof(IList)) && !destinationImplementsCollection)
			{
				throw new InvalidOperationException("The AutoMapper supports only arrays and types that support implement IList or ICollection<T> as nested collection destinations. The destination member is not an array nor does it implement IList or ICollection<T>.");
			}

			// at this point, we have all of the metadata.  But, if possible, we still want to do a straight-shot mapping.

			bool useShortcut = false;
			object destinationObjectList;

			// the first two cases are for optimal reflection performance when
			// setting a collection of value-type values ...

			if (sourceType.IsValueType && sourceFieldType.IsArray && destinationTypeIsArray && sourceType == destinationType)
			{
				useShortcut = true;
				// Same-type value-type arrays are copied with Array.Clone, a shallow copy that for
				// value elements duplicates every value; the per-element loop below is then
				// skipped.
				destinationObjectList = ((Array)sourceFieldValue).Clone();
			}
			else if (sourceType.IsValueType && !sourceType.IsArray && !destinationTypeIsArray && destinationFieldType.GetGenericTypeDefinition() == typeof(List<>) && sourceFieldType.GetGenericTypeDefinition() == typeof(List<>) && sourceType == destinationType)
			{
				useShortcut = true;
				// A same-type List<T> of value types is copied through the List<T>(IEnumerable<T>)
				// constructor, also skipping the loop.
				destinationObjectList = Activator.CreateInstance(typeof(List<>).MakeGenericType(destinationType), sourceFieldValue);
			}

			// handle the cases for non-straight copy enumerables or non-primitive enumerables.

			else if (destinationTypeIsArray)
			{
				// we already know what we need the size to be for this instantiation
				destinationObjectList = Activator.CreateInstance(destinationFieldType, count);
			}
			else if (destinationFieldType.GetGenericTypeDefinition() == typeof(ICollection<>) || destinationFieldType.GetGenericTypeDefinition() == typeof(IList<>))
			{
				// A member typed as the interface ICollection<T> or IList<T> cannot be
				// instantiated, so a List<T> of the element type is created in its place.
				destinationObjectList = Activator.CreateInstance(typeof(List<>).MakeGenericType(destinationType));
			}
			else
			{
				// Any other concrete collection type needs a public parameterless constructor.
				destinationObjectList = Activator.CreateInstance(destinationFieldType);
			}

			// spin thru each item in the source collection and assign it or cast it to the destination type, or map it to the destination type

			int index = 0;

			// containsClass makes every destination element a new instance filled by Map, even
			// when the source and destination element types are equal, so class elements are
			// copied member by member rather than shared.
			bool containsClass = !destinationType.IsValueType && !destinationType.IsAbstract && !destinationType.IsInterface && destinationType != typeof(string);

			if (!useShortcut)
			{
				foreach (object sourceItem in (IEnumerable)sourceFieldValue)
				{
					object destinationItem = null;

					if (containsClass)
					{
						destinationItem = Activator.CreateInstance(destinationType);
					}

					// Cast path for non-class elements, reached when element types are equal or
					// the earlier test-cast succeeded.
					if (sourceDestinationSameType && !containsClass)
					{
						// if they're in the same type
						if (sourceType.IsValueType && destinationType.IsValueType && sourceType == destinationType)
						{
							destinationItem = sourceItem;
						}
						else if (destinationType.TryEnumCast(sourceItem, out var resultValue) || destinationType.TryCast(sourceItem, out resultValue))
						{
							destinationItem = resultValue;
						}
						else
						{
							throw new InvalidCastException($"Unable to cast one of the values in the source list ({sourceItem}) to the destination collection.");
						}
					}
					else
					{
						if (destinationType.IsValueType)
						{
							// We can only get here if the destination element type is a value type that cannot be
							// cast from the source element type, which the mapper does not support.

							throw new ArgumentOutOfRangeException(nameof(destinationFieldInfo), "An enumerable contains an element type that is a value type, and is not castable from the source value type. The mapper does not yet support AutoMapping of structs that are not cast compatible from source to destination.");
						}

						// A null source element leaves the freshly created destination element
						// empty, so it appears in the result as a default-constructed object
						// rather than null.
						sourceItem.Map(destinationItem);
					}

					// Elements are placed by index into the presized array, added through
					// reflection's Add for ICollection<T> destinations, or added through IList
					// otherwise.
					if (destinationTypeIsArray)
					{
						((Array)destinationObjectList).SetValue(destinationItem, index);
						index++;
					}
					else if (destinationImplementsCollection)
					{
						destinationFieldType.InvokeMember("Add", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, destinationObjectList, new[] { destinationItem });
					}
					else if (destinationObjectList is IList l)
					{
						l.Add(destinationItem);
					}
				}
			}

			// finally set up the value from the destinationObjectList to the destinaion object.

			if (destinationTypeIsProperty)
			{
				((PropertyInfo)destinationFieldInfo).SetValue(destinationObject, destinationObjectList);
			}
			else if (destinationTypeIsField)
			{
				((FieldInfo)destinationFieldInfo).SetValue(destinationObject, destinationObjectList);
			}
		}

		#endregion

		#region TryCast commands

		/// <summary>
		/// Converts by compiling an expression that first casts or unboxes the object to its own
		/// runtime type and then converts that value to destinationType.
		/// </summary>
		public static bool TryCast(this Type destinationType, object instance, out object result)
		{
			// we will allow things to know that this is a safe cast but turning up empty.
			if (instance == null)
			{
				// null counts as a successful conversion to null, so null values pass through the
				// callers' cast paths.
				result = null;
				return true;
			}

			Delegate subFunc = null;
			try
			{
				var srcParm = Expression.Parameter(typeof(object), "instance");

				// Example: a boxed int 5 with destinationType long becomes
				// Convert(Convert(instance, int), long) and yields 5L. Expression.Convert throws
				// while the tree is built when the two types have no conversion, such as int to
				// string, and the catch just below swallows it.
				var expressionBody = Expression.Block(
						Expression.Convert(
							Expression.Convert(
									srcParm,
									instance.GetType()),
							destinationType)
					);

				// The lambda is built and compiled on every call; nothing is cached between calls.
				var caster = Expression.Lambda(expressionBody, srcParm);
				subFunc = caster.Compile();
			}
			catch (Exception)
			{
				// no conversion exists between the two types
			}

			// subFunc is still null only when building or compiling the conversion threw.
			if (subFunc == null)
			{
				result = null;
				return false;
			}

			try
			{
				// DynamicInvoke wraps exceptions thrown by the conversion, such as an
				// InvalidCastException from a reference cast that fails at run time; any such
				// failure returns false.
				result = subFunc.DynamicInvoke(instance);
				return true;
			}
			catch (Exception)
			{
				result = null;
				return false;
			}
		}

		/// <summary>
		/// Handles only string to enum and enum to string, which TryCast cannot build; everything
		/// else returns false so the caller can fall back to TryCast.
		/// </summary>
		public static bool TryEnumCast(this Type destinationType, object instance, out object result)
		{
			// we will allow things to know that this is a safe cast but turning up empty.
			if (instance == null)
			{
				result = null;
				return true;
			}

			try
			{
				if (destinationType.IsEnum && instance is string)
				{
					// Parsing ignores case, so "red" matches a member named Red; Enum.Parse also
					// accepts numeric text, and an unknown name throws, which is caught and
					// returns false.
					result = Enum.Parse(destinationType, instance.ToString(), true);
					return true;
				}

				if (destinationType == typeof(string) && instance.GetType().IsEnum)
				{
					// Enum.GetName returns null for a value that is not a named member, and that
					// null result is still reported as success.
					result = Enum.GetName(instance.GetType(), instance);
					return true;
				}

				result = null;
				return false;
			}
			catch (Exception)
			{
				// the value could not be converted
				result = null;
				return false;
			}
		}

		#endregion

		#region helpers

		/// <summary>
		/// Returns the source member for the first destination name or alias present in the source
		/// table and skips null aliases; on no match MapImpl leaves that destination member
		/// untouched.
		/// </summary>
		private static bool matchFound(List<string> destinationMappingAliases, Dictionary<string, MemberInfo> sourceMapping, out MemberInfo foundField)
		{
			foreach (string destinationAlias in destinationMappingAliases)
			{
				if (destinationAlias != null && sourceMapping.ContainsKey(destinationAlias))
				{
					foundField = sourceMapping[destinationAlias];
					return true;
				}
			}

			foundField = null;
			return false;
		}

		private static Type GetEnumerableType(Type type)
		{
			foreach (Type intType in type.GetInterfaces())
			{
				if (intType.IsGenericType && intType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				{
					return intType.GetGenericArguments()[0];
				}
			}

			return null;
		}

		#endregion

		#endregion
	}
}
