/*
 * Small, independent extension methods for strings, nullable dates, collections and dictionaries.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.IoT.NetStandardCommon.Extensions
{
    public static class TypeExtensions
    {
        public static string ToQueryString(this DateTimeOffset? dto)
        {
            // Format "u" converts to UTC and writes yyyy-MM-dd HH:mm:ssZ; null gives an empty
            // string.
            return dto.HasValue ? dto.Value.ToString("u") : string.Empty;
        }

        public static bool HasItems<T>(this ICollection<T> collection)
        {
            return collection != null && collection.Count > 0;
        }

        public static bool ContainsIgnoreCase(this string stringA, string stringB)
        {
            // Compares after culture-sensitive upper-casing; neither argument may be null.
            return stringA.ToUpper().Contains(stringB.ToUpper());
        }

        public static TVal GetOrDefault<TKey, TVal>(this Dictionary<TKey, TVal> dict, TKey key)
        {
            TVal value;
            // A missing key gives default(TVal): null for reference types and 0 for int.
            return dict.TryGetValue(key, out value) ? value : default( TVal );
        }

        public static TVal GetOrDefault<TKey, TVal>(this Dictionary<TKey, TVal> dict, TKey key, TVal defaultValue)
        {
            TVal value;
            return dict.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string TrimEndIfApplies( this string original, string endToTrim )
        {
            if (original == null)
            {
                return original;
            }
            // Removes only one trailing occurrence: "a.txt.txt" with ".txt" gives "a.txt". An
            // empty endToTrim leaves the string unchanged.
            return original.EndsWith( endToTrim ) ? original.Substring( 0, original.Length - endToTrim.Length ) : original;
        }

        public static string TrimAfter(this string original, string trimTarget)
        {
            if (string.IsNullOrEmpty(original))
            {
                return original;
            }

            // Cuts at the first case-insensitive match and drops it along with everything after
            // it: "Name (Copy) x" with "(copy" gives "Name ". An empty target matches at 0 and
            // yields an empty string.
            int trimStartIndex = original.IndexOf(trimTarget, StringComparison.InvariantCultureIgnoreCase);

            if (trimStartIndex == -1)
            {
                return original;
            }

            return original.Substring(0, trimStartIndex);
        }

        public static string EmptyOrWhitespaceToNull(this string original)
        {
            if (string.IsNullOrWhiteSpace(original))
            {
                return null;
            }

            return original;
        }

        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> keyValuePairs)
        {
            var dict = new Dictionary<TKey, TValue>();
            foreach (var pair in keyValuePairs)
            {
                // Add throws ArgumentException on a duplicate key rather than overwriting it.
                dict.Add( pair.Key, pair.Value );
            }

            return dict;
        }
    }
}
