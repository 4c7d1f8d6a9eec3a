/*
 * Formats values for log text by recursing into one StringBuilder. ToLog seeds it with the prefix
 * and Append writes a single value, choosing a branch by the value's kind. Object members are
 * appended in place, while collection items and dictionary entries are rendered through ToLog and
 * then joined. Each nesting level raises depth by one, and beyond MAX_DEPTH a value is written as
 * "...", which bounds the output for deep or cyclic graphs.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Telsarel.Libraries.Logging
{
    /// <summary>
    /// Renders any value for the log: scalars as text, collections as [a, b], dictionaries as {key=value},
    /// and other objects as Type{Member=value}. Members marked [LogFormatter(WriteToLog = false)] are left out,
    /// a Format is applied to numbers, and [FieldMask] members are masked by FieldMasker.
    /// </summary>
    public static class LogFormatter
    {
        /// <summary>
        /// Depths 0 to 5 are rendered, so a value reached at depth 6, six levels below a top-level
        /// call, prints as "...".
        /// </summary>
        private const int MAX_DEPTH = 5;

        public static string ToLog(this object obj, string prefix = "", int depth = 0)
        {
            var sb = new StringBuilder(prefix ?? String.Empty);
            Append(sb, obj, depth);
            return sb.ToString();
        }

        private static void Append(StringBuilder sb, object obj, int depth)
        {
            // Null is tested before depth, so a null deep in the graph still prints null rather
            // than "...".
            if (obj == null) { sb.Append("null"); return; }
            if (depth > MAX_DEPTH) { sb.Append("..."); return; }

            var type = obj.GetType();
            // These kinds are written as invariant-culture text, and an Exception is written
            // through its ToString rather than member by member. The string test must come before
            // the IEnumerable branch, because a string also enumerates its characters.
            if (obj is string || obj is Exception || type.IsPrimitive || type.IsEnum || obj is decimal || obj is Guid || obj is DateTime || obj is DateTimeOffset || obj is TimeSpan || obj is Uri)
            {
                sb.Append(Convert.ToString(obj, CultureInfo.InvariantCulture));
                return;
            }

            // Dictionaries are tested before IEnumerable because they would otherwise enumerate as
            // entries. Keys and values each render one level deeper, as in {a=1, b=2}.
            if (obj is IDictionary dictionary)
            {
                sb.Append("{");
                sb.Append(String.Join(", ", dictionary.Keys.Cast<object>().Select(k => $"{ToLog(k, "", depth + 1)}={ToLog(dictionary[k], "", depth + 1)}")));
                sb.Append("}");
                return;
            }

            if (obj is IEnumerable enumerable)
            {
                sb.Append("[");
                // Each element renders one level deeper, so a list of 1, 2 and 3 prints as [1, 2,
                // 3].
                sb.Append(String.Join(", ", enumerable.Cast<object>().Select(o => ToLog(o, "", depth + 1))));
                sb.Append("]");
                return;
            }

            sb.Append(type.Name).Append("{");
            // Indexers are skipped because they cannot be read without arguments. Public
            // properties come before public fields.
            var members = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).Cast<MemberInfo>()
                .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance));
            var first = true;
            foreach (var member in members)
            {
                var formatter = member.GetCustomAttribute<LogFormatterAttribute>();
                // An excluded member writes nothing, not even a separator.
                if (formatter != null && !formatter.WriteToLog) { continue; }

                // The separator is written after the exclusion check, so commas fall only between
                // members that are actually written.
                if (!first) { sb.Append(", "); }
                first = false;
                sb.Append(member.Name).Append("=");

                var mask = member.GetCustomAttribute<FieldMaskAttribute>();
                if (mask != null)
                {
                    // The masker builds this member's text from the member and its owner object.
                    sb.Append(new FieldMasker(mask).Mask(member, obj));
                    continue;
                }

                object value;
                // A getter that throws writes its innermost exception message in angle brackets,
                // and the loop moves on to the next member.
                try { value = member is PropertyInfo property ? property.GetValue(obj) : ((FieldInfo)member).GetValue(obj); }
                catch (Exception ex) { sb.Append($"<{ex.GetBaseException().Message}>"); continue; }

                if (formatter != null && formatter.Format != Format.None && value is IFormattable formattable)
                {
                    // Currency maps to the C format and any other non-None setting maps to P, so a
                    // value of 0.25 prints as a 25 percent figure.
                    sb.Append(formattable.ToString(formatter.Format == Format.Currency ? "C" : "P", CultureInfo.InvariantCulture));
                    continue;
                }
                Append(sb, value, depth + 1);
            }
            sb.Append("}");
        }
    }
}
