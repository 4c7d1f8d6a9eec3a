/*
 * Extension helpers over sequences: DistinctBy lazily keeps the first element seen for each key,
 * ForEach eagerly runs an action on every element, and ThrowIfNull is the null guard that ForEach
 * applies to both of its arguments before looping.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Telsarel.Libraries.Linq
{
    public static class IEnumerableExtensions
    {
        /// https://stackoverflow.com/questions/489258/linqs-distinct-on-a-particular-property
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>( this IEnumerable<TSource> source, Func<TSource, TKey> keySelector )
        {
            // Created anew each time the sequence is enumerated, because the iterator body
            // restarts; Add returns false for a key already seen, so later elements with that key
            // are dropped.
            var seenKeys = new HashSet<TKey>();

            foreach ( TSource element in source )
            {
                if ( seenKeys.Add( keySelector( element ) ) )
                {
                    yield return element;
                }
            }
        }

        public static void ForEach<T>( this IEnumerable<T> source, Action<T> action )
        {
            source.ThrowIfNull( nameof( source ) );
            action.ThrowIfNull( nameof( action ) );

            foreach ( T obj in source )
            {
                action( obj );
            }
        }

        public static void ThrowIfNull<T>(
            this T obj,
            string paramOrObjectName,
            [CallerMemberName] string methodName = "" )
            where T : class
        {
            // methodName is filled in by CallerMemberName, so a check called from ForEach reports
            // ForEach in the exception message.
            if ( obj == null )
            {
                throw new ArgumentNullException(
                    paramOrObjectName,
                    $"The argument or object: {paramOrObjectName} in method: {methodName} is null." );
            }
        }
    }
}
