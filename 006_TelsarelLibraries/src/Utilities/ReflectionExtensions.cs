/*
 * Caches attribute lookups on reflection members in one process-wide concurrent dictionary keyed
 * by member and attribute type, so repeated queries skip reflection; the plural and single forms
 * share that dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Telsarel.Libraries.Utilities
{
    public static class ReflectionExtensions
    {
        static readonly ConcurrentDictionary<Tuple<MemberInfo, Type>, IEnumerable<Attribute>> _typeAttributes = new ConcurrentDictionary<Tuple<MemberInfo, Type>, IEnumerable<Attribute>>();

        public static IEnumerable<TAttributeType> GetCustomAttributesCached<TAttributeType>(this MemberInfo mi)
            where TAttributeType : Attribute
        {
            var key = new Tuple<MemberInfo, Type>(mi, typeof(TAttributeType));
            // If two threads race, TryAdd keeps whichever result was stored first and the other
            // caller still returns its own freshly read value.
            if (_typeAttributes.ContainsKey(key))
            {
                return (IEnumerable<TAttributeType>)_typeAttributes[key];
            }

            var result = mi.GetCustomAttributes<TAttributeType>();
            _typeAttributes.TryAdd(key, result);

            return result;
        }

        public static TAttributeType GetCustomAttributeCached<TAttributeType>(this MemberInfo mi)
            where TAttributeType : Attribute
        {
            var key = new Tuple<MemberInfo, Type>(mi, typeof(TAttributeType));
            if (_typeAttributes.ContainsKey(key))
            {
                return (TAttributeType)_typeAttributes[key].Single();
            }

            var result = mi.GetCustomAttribute<TAttributeType>();
            // The single result is wrapped in a one-item list, so a member lacking the attribute
            // caches a null entry that later hits return through Single.
            _typeAttributes.TryAdd(key, new List<TAttributeType>(new[] { result }));

            return result;
        }
    }
}
