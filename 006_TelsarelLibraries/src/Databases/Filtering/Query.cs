/*
 * Models a filter as a list of predicates (property name, operator name, value and optional type
 * hint) carried as a data contract. It turns that list into a where-clause string with numbered @n
 * placeholders and the matching parameter values. Top-level predicates are joined with AND. An And
 * or Or predicate carries a JSON array of further predicates, and a recursive call turns each one
 * into part of a parenthesized group. All levels share one objectsList passed by ref, so each
 * placeholder number is its value's position in that list and the returned array lines up with the
 * string. Values enter only the array, never the clause text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telsarel.Libraries.Logging;
using System.Reflection;

namespace Telsarel.Libraries.Databases.Filtering
{
    /// <summary>
    /// One filter condition. Value is object so it can hold a string converted by TypeHint, a
    /// JArray of nested predicates for And or Or, or any other deserialized value passed through
    /// as-is. KnownType lets object arrays appear in Value under data-contract serialization.
    /// </summary>
    [DataContract]
    [KnownType(typeof(object[]))]
    public class Predicate
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        [DataMember]
        public string PropertyName { get; set; }
        [DataMember]
        public string Operator { get; set; }
        [DataMember]
        public object Value { get; set; }
        [DataMember]
        public string TypeHint { get; set; }
    }

    [Serializable, DataContract]
    public class Query
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Matches a dotted path of identifiers, each starting with a letter or underscore, such as
        /// "Account.Name". Spaces, quotes, brackets and operators all fail.
        /// </summary>
        private static readonly Regex PropertyPathPattern = new Regex(@"^[\p{L}_]\w*(\.[\p{L}_]\w*)*$");

        /// <summary>
        /// Null or empty names are rejected before the regex runs.
        /// </summary>
        private static bool IsPropertyPath(string propertyName) =>
            !string.IsNullOrEmpty(propertyName) && PropertyPathPattern.IsMatch(propertyName);

        [DataMember]
        public bool IncludeChildAccounts { get; set; }

        [DataMember]
        [Placeholder("This functionality is not yet supported. This is a placeholder for future use.")]
        public string SortColumn { get; set; }

        [DataMember]
        [Placeholder("This functionality is not yet supported. This is a placeholder for future use.")]
        public string SortOrder { get; set; }

        [DataMember]
        [Placeholder("This functionality is not yet supported. This is a placeholder for future use.")]
        public int PageNumber { get; set; }

        [DataMember]
        [Placeholder("This functionality is not yet supported. This is a placeholder for future use.")]
        public int PageSize { get; set; }
       
        /// <summary>
        /// Starts empty when a Query is constructed. DataContractSerializer does not run
        /// initializers, so a payload without Predicates leaves it null; the clause builder treats
        /// null like an empty list.
        /// </summary>
        [DataMember]
        public List<Predicate> Predicates { get; set; } = new List<Predicate>();

        public static (string whereClause, object[] objects) ToEntityFrameworkWhereClause(
            List<Predicate> predicates,
            ref List<object> objectsList)
        {
            // The list is the shared parameter store for every recursive call. If it already holds
            // values, every placeholder number shifts up and those values are returned too.
            if (objectsList == null) throw new ArgumentNullException(nameof(objectsList), "Null is not valid. The initial caller of this method must pass an empty list. This list is populated during parsing.");
            // Empty input yields an empty clause and an empty array, and objectsList is left
            // untouched.
            if (predicates == null || predicates.Count == 0)
            {
                Logger.Info("No filters found.");
                return (string.Empty, new object[0]);
            }

            var builder = new StringBuilder();
            var predicateCount = 0;
            foreach (var predicate in predicates)
            {
                if (string.IsNullOrWhiteSpace(predicate.Operator))
                {
                    var predicateJson = JsonConvert.SerializeObject(predicate);
                    throw new Exception($"Operator for {predicateJson} is null or whitespace. Every predicate must have an operator.");
                }
                // Operator names are parsed ignoring case, so "eq", "EQ" and "Eq" are the same.
                if (!Enum.TryParse<Operators>(predicate.Operator, ignoreCase: true, result: out _))
                {
                    throw new Exception($"The operator \"{predicate.Operator}\" is unsupported");
                }

                var opParsed = Enum.Parse(typeof(Operators), predicate.Operator, ignoreCase: true);
                // Runs for every operator, including And and Or. A null value, a blank string, an
                // unconvertible string or an empty array throws here.
                var value = SanitizeAndCastValueEf(predicate);

                // Only top-level predicates are joined here; nested groups build their own AND or
                // OR joins.
                if (predicateCount > 0)
                {
                    builder.Append(" AND ");
                }
                predicateCount++;

                if (opParsed is Operators)
                {
                    Operators opInline = (Operators)opParsed;
                    // Only And and Or skip the property-path check, since they name no property.
                    if (opInline != Operators.And && opInline != Operators.Or && !IsPropertyPath(predicate.PropertyName))
                    {
                        throw new ArgumentException($"The property name \"{predicate.PropertyName}\" is not a valid property path.", nameof(predicates));
                    }
                    switch (opInline)
                    {
                        case Operators.Eq:
                        case Operators.Equal:
                            // The placeholder number is the list count before the add, which is
                            // the index the value is about to take.
                            builder.Append($"{predicate.PropertyName} = @{objectsList.Count}");
                            objectsList.Add(value);
                            continue;
                        case Operators.Neq:
                        case Operators.NotEqual:
                            builder.Append($"{predicate.PropertyName} != @{objectsList.Count}");
                            objectsList.Add(value);
                            continue;
                        case Operators.Like:
                            // Like becomes a Contains call on the property, so it matches a
                            // substring anywhere. Any % in a string value has already been
                            // stripped.
                            builder.Append($"{predicate.PropertyName}.Contains(@{objectsList.Count})");
                            objectsList.Add(value);
                            continue;
                        case Operators.Gt:
                        case Operators.GreaterThan:
                            builder.Append($"{predicate.PropertyName} > @{objectsList.Count}");
                            objectsList.Add(value);
                            continue;
                        case Operators.Gte:
                        case Operators.GreaterThanOrEqual:
                            builder.Append($"{predicate.PropertyName} >= @{objectsList.Count}");
                            objectsList.Add(value);
                            continue;
                        case Operators.Lt:
                        case Operators.LessThan:
                            builder.Append($"{predicate.PropertyName} < @{objectsList.Count}");
                            objectsList.Add(value);
                            continue;
                        case Operators.Lte:
                        case Operators.LessThanOrEqual:
                            builder.Append($"{predicate.PropertyName} <= @{objectsList.Count}");
                            objectsList.Add(value);
                            continue;
                        case Operators.And: break;
                        case Operators.Or: break;
                        // Any other Operators member appends no condition text.
                        default: continue;
                    }
                    //Finally, handle "And" and "Or". These both require Json arrays.
                    if (!(predicate.Value is JArray nestedPredicatesJson))
                    {
                        // Reached only for And and Or. The value must be a JSON array of at least
                        // two predicates, so a string or a one-element array is rejected.
                        throw new ArgumentException($"Unable to cast {{predicate.Value}} in AND/OR to {nameof(JArray)}. Value: {predicate.Value}", nameof(predicates));
                    }
                    else if (nestedPredicatesJson.Count < 2)
                    {
                        throw new ArgumentException($"{{predicate.Value}} has fewer than two predicates in an AND/OR. This is invalid. Value: {predicate.Value}", nameof(predicates));
                    }
                    Logger.Info("Processing nested predicates: " + JsonConvert.SerializeObject(predicate.Value));
                    // The counter starts at 1 so the joiner goes after every child but the last;
                    // three children give "(a OR b OR c)".
                    var nestedPredicate = 1;
                    var nestedPredicateBuilder = new StringBuilder();
                    var nestedPredicateList = nestedPredicatesJson.ToObject<List<Predicate>>();
                    nestedPredicateBuilder.Append("(");
                    foreach (var p in nestedPredicateList)
                    {
                        // Each child is passed alone, so the recursion adds no extra AND. The
                        // by-ref list keeps numbering continuous: a group after "Name = @0" yields
                        // "(Age > @1 OR Age < @2)". The returned array is ignored because the
                        // values are already in the list.
                        var (processedPredicate, _) = ToEntityFrameworkWhereClause(new List<Predicate>() { p }, ref objectsList);
                        nestedPredicateBuilder.Append(processedPredicate);
                        if (nestedPredicate < nestedPredicateList.Count)
                        {
                            nestedPredicateBuilder.Append(opInline == Operators.And ? " AND " : " OR ");
                        }
                        nestedPredicate++;
                    }
                    nestedPredicateBuilder.Append(")");
                    builder.Append(nestedPredicateBuilder);
                }
            }
            // The array is the whole shared list, including values added by nested calls.
            return (builder.ToString().Trim(), objectsList.ToArray());
        }

        /// <summary>
        /// Validates a predicate's value and produces the object to store as a parameter. Strings
        /// are converted according to TypeHint, or cleaned when no hint is given. Non-empty arrays
        /// are returned unchanged, and any other value passes through as-is.
        /// </summary>
        private static object SanitizeAndCastValueEf(Predicate predicate)
        {
            // Removes every =, <, > and %, then every "--". For example, "50%--off" becomes
            // "50--off" and then "50off".
            string cleanString(string rawString) =>
                Regex.Replace(rawString, "[=<>%]", string.Empty).Replace("--", string.Empty);

            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            if (predicate.Value == null) throw new ArgumentException($"Filter for predicate with {nameof(predicate.PropertyName)} is null. This is invalid", nameof(predicate));
            if (predicate.Value is string)
            {
                // A whitespace-only string is rejected whatever the hint.
                if (string.IsNullOrWhiteSpace((string)predicate.Value)) throw new ArgumentException($"Filter for predicate with {nameof(predicate.PropertyName)} is empty string. Empty string is invalid.", nameof(predicate));
                // With no hint, the value is treated as a string and cleaned.
                if (string.IsNullOrWhiteSpace(predicate.TypeHint)) // Default to string since no type is provided
                    return cleanString((string)predicate.Value);
                // Hint names parse ignoring case. An unknown name throws before any conversion.
                if (!Enum.TryParse<TypeHint>(predicate.TypeHint, ignoreCase: true, out var typeHint))
                {
                    throw new ArgumentOutOfRangeException("Found unrecognized type hint: " + predicate.TypeHint + ". Was unable to parse as an enum of type " + nameof(typeHint));
                }
                switch (typeHint)
                {
                    case TypeHint.String:
                        return cleanString((string)predicate.Value);
                    case TypeHint.Guid:
                        if (!Guid.TryParse((string)predicate.Value, out var guidValue)) throw new ArgumentOutOfRangeException($"Value: {predicate.Value} could not be cast to {typeHint.ToString()}");
                        else return guidValue;
                    case TypeHint.Number:
                    case TypeHint.Integer:
                        // Number and Integer both parse as int, so "3.5" or a value above
                        // int.MaxValue throws rather than being rounded.
                        if (!int.TryParse((string)predicate.Value, out var intValue)) throw new ArgumentOutOfRangeException($"Value: {predicate.Value} could not be cast to {typeHint.ToString()}");
                        else return intValue;
                    case TypeHint.Decimal:
                        // decimal.TryParse uses the current culture, so which character counts as
                        // the decimal separator depends on the thread's culture.
                        if (!decimal.TryParse((string)predicate.Value, out var decimalValue)) throw new ArgumentOutOfRangeException($"Value: {predicate.Value} could not be cast to {typeHint.ToString()}");
                        else return decimalValue;
                    case TypeHint.Version:
                        // A Version value is returned as the raw string, without cleaning or
                        // parsing.
                        return predicate.Value;
                    case TypeHint.DateTime:
                        // DateTime.TryParse also accepts non-ISO formats that the current culture
                        // recognizes.
                        if (!DateTime.TryParse((string)predicate.Value, out var dateTimeValue))
                            throw new ArgumentOutOfRangeException($"Value: {predicate.Value} could not be cast to {typeHint.ToString()}. Expecting the date and time to be provided as an ISO 8601 formatted string. For example, to get an ISO 8601 in Javascript, one would call someDate.toISOString();");
                        else
                            return dateTimeValue;

                    case TypeHint.Bool:
                    case TypeHint.Boolean:
                        // bool.TryParse accepts only "true" or "false" (any case, surrounding
                        // spaces allowed); "1" and "yes" throw.
                        if (!bool.TryParse((string)predicate.Value, out var boolValue)) throw new ArgumentOutOfRangeException($"Value: {predicate.Value} could not be cast to {typeHint.ToString()}");
                        else return boolValue;


                    // Reached for any TypeHint member that has no case above.
                    default:
                        throw new ArgumentOutOfRangeException("Found unrecognized type hint: " + predicate.TypeHint);
                }
            }
            else if (predicate.Value is JArray valuesJson)
            {
                // An empty array is rejected here. A one-element array passes this check, but the
                // And/Or branch later requires at least two.
                if (valuesJson.Count < 1)
                {
                    Logger.Error($"No values in array: {valuesJson}");
                    throw new ArgumentException($"Predicate value is an empty array. This is invalid.", nameof(predicate.Value));
                }
                return predicate.Value;
            }
            else
            {
                // Numbers, booleans and other non-string JSON values are neither cleaned nor
                // type-checked.
                Logger.Info($"Value {predicate.Value} is not a {nameof(String)} nor a {nameof(JArray)}. Will return value as-is.");
                return predicate.Value; //just bail out and hope it can be parsed        
            }
        }
    }
}
