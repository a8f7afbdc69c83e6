using System.Collections.Concurrent;
using System.Text;

namespace Dratavo.Connect.Common.Extensions
{
    /// <summary>
    /// These helpers give IDictionary the bulk, get-or-add and removal operations used across the
    /// code.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Yields values for all keys in the provided lookupKeys collection.
        /// </summary>
        public static IEnumerable<TValue> GetMany<TKey, TValue>(this IDictionary<TKey, TValue> dict, IEnumerable<TKey> lookupKeys)
        {
            // A null key list yields nothing. Keys that are missing are skipped silently, so the
            // result can be shorter than the input.
            if (lookupKeys == null)
            {
                yield break;
            }

            foreach (var key in lookupKeys)
            {
                if (dict.TryGetValue(key, out var result))
                {
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Adds a new value for <paramref name="key"/> to <paramref name="dict"/> if absent, and returns the current value.
        /// </summary>
        /// <remarks>
        /// Optimized for <see cref="ConcurrentDictionary{TKey,TValue}"/> to maintain thread-safety.
        /// This overload uses a value as parameter.
        /// </remarks>
        /// <param name="dict">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The new value.</param>
        /// <returns>The holding value.</returns>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            // A ConcurrentDictionary is handed to its own atomic GetOrAdd. Plain dictionaries use
            // the check-then-set below, which is not atomic.
            if (dict is ConcurrentDictionary<TKey, TValue> concurrentDictionary)
            {
                return concurrentDictionary.GetOrAdd(key, value);
            }

            // This repeats the null-key rule of ConcurrentDictionary, so both paths reject null
            // the same way.
            if (key is null)
            {
                throw new ArgumentNullException(nameof(key), "Key cannot be null");
            }

            if (!dict.TryGetValue(key, out var result))
            {
                dict[key] = result = value;
            }

            return result;
        }

        /// <summary>
        /// Adds a new value for <paramref name="key"/> to <paramref name="dict"/> if absent, and returns the current value.
        /// </summary>
        /// <remarks>
        /// Optimized for <see cref="ConcurrentDictionary{TKey,TValue}"/> to maintain thread-safety.
        /// This overload uses a value factory as parameter.
        /// </remarks>
        /// <param name="dict">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="valueFactory">The new value factory.</param>
        /// <returns>The holding value.</returns>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, Func<TKey, TValue> valueFactory)
        {
            // For a ConcurrentDictionary the factory may run more than once under contention, and
            // only one result is kept.
            if (dict is ConcurrentDictionary<TKey, TValue> concurrentDictionary)
            {
                return concurrentDictionary.GetOrAdd(key, valueFactory);
            }

            if (key is null)
            {
                throw new ArgumentNullException(nameof(key), "Key cannot be null");
            }

            if (!dict.TryGetValue(key, out var result))
            {
                // Here the factory runs at most once per call, and only when the key is missing.
                dict[key] = result = valueFactory(key);
            }

            return result;
        }

        /// <summary>
        /// Removes all pairs from a dictionary ruled by a given predicate. Similar to Linq Where.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dict"></param>
        /// <param name="predicate"></param>
        public static void RemoveWhere<TKey, TValue>(this IDictionary<TKey, TValue> dict, Func<KeyValuePair<TKey, TValue>, bool> predicate)
        {
            // The keys are copied with ToList before removing, because removing while enumerating
            // the dictionary would throw.
            foreach (var key in dict.Where(predicate).Select(kvp => kvp.Key).ToList())
            {
                dict.Remove(key);
            }
        }

        /// <summary>
        /// Removes keys from with the specified indices from the dictionary.
        /// </summary>
        /// <typeparam name="TKey">The key type.</typeparam>
        /// <typeparam name="TValue">The value type.</typeparam>
        /// <param name="dict">The dictionary from which tio remove the indices.</param>
        /// <param name="keysToRemove">The keys that need to be removed from the dictionary.</param>
        public static void RemoveMany<TKey, TValue>(this IDictionary<TKey, TValue> dict, IList<TKey> keysToRemove)
        {
            // A key that is missing is ignored, so duplicates in the list cause no error.
            foreach (var key in keysToRemove)
            {
                dict.Remove(key);
            }
        }

        /// <summary>
        /// Because Dictionary already has an instance ToString(), call syntax binds to that. This
        /// generic overload is reached only by a static call. Every pair is followed by a space, so
        /// the output ends in a space.
        /// </summary>
        public static string ToString<TK, TV>(this Dictionary<TK, TV> s)
        {
            var sb = new StringBuilder();
            foreach (var kvp in s)
            {
                sb.Append($"[{kvp.Key}=").Append($"{kvp.Value}] ");
            }

            return sb.ToString();
        }
    }
}
