using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Telsarel.Libraries.Arguments;
using System.Dynamic;
using Telsarel.Libraries.Logging;

namespace Telsarel.Libraries.Dynamic
{
    /// <summary>
    /// A helper class for working with dynamic types.
    /// </summary>
    public static class DynamicHelper
    {
        /// <summary>
        /// The start and end characters for collection indexes.
        /// </summary>
        private static readonly char[] CollectionStartEndCharacters = { CollectionStartCharacter, CollectionEndCharacter };

        /// <summary>
        /// The collection index regular expression.
        /// </summary>
        private const string CollectionIndexRegex = @"\[\d+\]$";

        /// <summary>
        /// The collection start character.
        /// </summary>
        private const char CollectionStartCharacter = '[';

        /// <summary>
        /// The collection end character.
        /// </summary>
        private const char CollectionEndCharacter = ']';

        /// <summary>
        /// The logger interface.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets the specified property value of the dynamic object given. If the property could not be retrieved, the default value of <typeparamref name="T"/> will be returned.
        /// </summary>
        /// <typeparam name="T">The conversion type on the dynamic property retrieved.</typeparam>
        /// <param name="obj">The source dynamic object to retrieve the value from.</param>
        /// <param name="propertyName">The name of the property to retrieve. Should be separated by periods when attempting to access nested values.</param>
        /// <returns>Returns the retrieved value as a dynamic object if the property could be found. Otherwise, the default value of <typeparamref name="T"/> will be returned.</returns>
        public static dynamic GetValueOrDefault<T>(dynamic obj, string propertyName)
        {
            ArgumentHelpers.GuardAgainstNullOrWhiteSpace(propertyName, nameof(propertyName));

            if (obj == null)
            {
                return default(T);
            }

            // A path such as "orders[2].id" splits into "orders[2]" and "id"; each segment
            // replaces obj with the value one level down, so a later segment is resolved against
            // the result of the one before.
            var propertyNames = propertyName.Split('.');
            try
            {
                foreach (var currentPropertyName in propertyNames)
                {
                    try
                    {
                        // Only a trailing "[digits]" counts as an index, so "items[1]" is indexed
                        // but "items[x]" or "[1]items" falls through and is looked up as a plain
                        // member name.
                        if (IsCollection(currentPropertyName))
                        {
                            var collectionName = GetCollectionName(currentPropertyName);
                            dynamic collection;
                            if (obj is JObject)
                            {
                                collection = obj[collectionName];
                            }
                            else
                            {
                                // For plain objects the property must be exposed as an
                                // IList<object>; a typed list such as List<int> fails the cast and
                                // becomes null, which yields the default below.
                                collection = obj?.GetType().GetProperty(collectionName)?.GetValue(obj, null) as IList<object>;
                            }
                            var collectionIndex = GetCollectionIndex(currentPropertyName);
                            try
                            {
                                // A null collection makes obj null here without throwing, and the
                                // next segment or the final null check turns that into the
                                // default.
                                obj = collection?[collectionIndex];
                            }
                            catch (ArgumentOutOfRangeException e)
                            {
                                // List indexers throw ArgumentOutOfRangeException while arrays and
                                // JArray-style access may throw IndexOutOfRangeException, so both
                                // are reported as "missing" rather than as failures.
                                Logger.Info($"The argument is out of range. Current propertyName={currentPropertyName}", e);
                                return default(T);
                            }
                            catch (IndexOutOfRangeException e)
                            {
                                Logger.Info($"The index is out of range. Current propertyName={currentPropertyName}", e);
                                return default(T);
                            }
                        }
                        else if (obj is ExpandoObject)
                        {
                            // The expando indexer throws KeyNotFoundException for a missing
                            // member; that is not caught by the inner handlers and reaches the
                            // outer catch, which rethrows.
                            obj = ((IDictionary<string, dynamic>)obj)[currentPropertyName];
                        }
                        else if (obj is JObject)
                        {
                            obj = obj[currentPropertyName];
                        }
                        else
                        {
                            // A missing reflected property gives null through the null-conditional
                            // chain instead of throwing.
                            obj = obj?.GetType().GetProperty(currentPropertyName)?.GetValue(obj, null);
                        }
                    }
                    catch (NullReferenceException e)
                    {
                        // Base class accessor returned null for "GetValue" because it was null.
                        // This likely means the parent property was empty/null.
                        Logger.Info($"A null reference has occurred while traversing the properties. Current propertyName={currentPropertyName}", e);
                        return default(T);
                    }
                    catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException e)
                    {
                        // Binder errors occur when dynamic indexing is applied to a value that
                        // cannot be indexed, such as a null JToken member.
                        Logger.Info($"A runtime binder exception has occurred while traversing the properties. This likely means the parent property is null. Current propertyName={currentPropertyName}", e);
                        return default(T);
                    }
                }

                if (obj == null)
                {
                    return default(T);
                }

                try
                {
                    // With T as object the value is returned as it is, avoiding a dynamic
                    // conversion that could change or fail on JToken values.
                    if (typeof(T).FullName == typeof(object).FullName)
                    {
                        return obj;
                    }

                    // This is a dynamic conversion, so a JValue holding 5 can convert to int; an
                    // impossible conversion throws and falls back to the default.
                    return (T)obj;
                }
                catch (Exception e)
                {
                    try
                    {
                        // Logging the value can itself throw on dynamic dispatch, so that failure
                        // is swallowed to keep returning the default.
                        Logger.Info($"The result could not be cast to {typeof(T)}. propertyName={propertyName}, value={obj.ToLog()}", e);
                    }
                    catch (Exception)
                    {
                    }

                    return default(T);
                }
            }
            catch (Exception e)
            {
                Logger.Info("An unexpected error has occurred while trying to get the value", e);
                // Errors not treated as "missing" are logged and rethrown with the original stack.
                throw;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the given property name contains collection indexing.
        /// </summary>
        /// <param name="propertyName">The name of the property to check.</param>
        /// <returns>Returns whether or not the property name given contains collection indexing.</returns>
        internal static bool IsCollection(string propertyName) => !string.IsNullOrWhiteSpace(propertyName) && Regex.IsMatch(propertyName, CollectionIndexRegex);

        /// <summary>
        /// Gets the collection index given in the property name. If no collection index is defined, 0 will be returned.
        /// </summary>
        /// <param name="propertyName">The property name to parse.</param>
        /// <returns>Returns the collection index defined in the property name. If no collection index is defined, 0 will be returned.</returns>
        internal static int GetCollectionIndex(string propertyName)
        {
            var index = 0;
            // An empty name yields 0 rather than throwing, unlike a non-empty name without an
            // index.
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                return index;
            }

            if (!IsCollection(propertyName))
            {
                throw new ArgumentException($"The property name given ({propertyName}) does not have a collection index defined.");
            }

            var match = Regex.Match(propertyName, CollectionIndexRegex);
            if (match.Success)
            {
                // "[12]" trims to "12"; a number too large for int makes TryParse fail and leaves
                // index at 0.
                int.TryParse(match.Value.Trim(CollectionStartEndCharacters), out index);
            }

            return index;
        }

        /// <summary>
        /// Gets the collection name from the given property name. If no collection index is defined, an empty string will be returned.
        /// </summary>
        /// <param name="propertyName">The property name to parse.</param>
        /// <returns>Returns the collection name defined in the property name. If no collection index is defined, an empty string will be returned.</returns>
        internal static string GetCollectionName(string propertyName)
        {
            var name = string.Empty;
            ArgumentHelpers.GuardAgainstNullOrWhiteSpace(propertyName, nameof(propertyName));

            if (!IsCollection(propertyName))
            {
                throw new ArgumentException($"The property name given ({propertyName}) does not have a collection index defined.");
            }

            var match = Regex.Match(propertyName, CollectionIndexRegex);
            if (match.Success)
            {
                // Replace removes every occurrence of the matched text, so "a[1]b[1]" gives "ab",
                // not "a[1]b".
                name = propertyName.Replace(match.Value, string.Empty);
            }

            return name;
        }
    }
}
