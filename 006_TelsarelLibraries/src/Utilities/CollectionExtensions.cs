/*
 * Extension helpers that cut an array into fixed-size chunks and copy a list, optionally mapping
 * each reference-type item to a new instance through AutoMapper.
 */
using System.Collections.Generic;
using System.Linq;
using Telsarel.Libraries.Mapping;

namespace Telsarel.Libraries.Utilities
{
    public static class CollectionExtensions
    {
        public static IEnumerable<IEnumerable<T>> Split<T>(this T[] array, int size)
        {
            // The float division rounds the chunk count up: 10 items with size 4 give three
            // chunks, of 4, 4 and 2 items.
            for (var i = 0; i < (float)array.Length / size; i++)
            {
                yield return array.Skip(i * size).Take(size);
            }
        }

        public static IList<T> Clone<T>(
            this IList<T> listToClone,
            bool deepClone = true)
        {
            var type = typeof(T);

            return type.IsValueType || type == typeof(string)
                ? listToClone.Select(item => item).ToList()
                : listToClone
                    .Select(item => deepClone ? AutoMapper.Map<T>(item) : item)
                    .ToList();
        }
    }
}
