namespace Dratavo.CloudLink.Broker.Utils
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// Provides extension methods for <see cref="ConcurrentDictionary{TKey, TValue}"/>.
    /// </summary>
    public static class ConcurrentDictionaryExtensions
    {
        /// <summary>
        /// Adds new or updates given value to the <see cref="ConcurrentQueue{T}"/> based on <see cref="ConcurrentDictionary{TKey, TValue}"/>.
        /// </summary>
        /// <typeparam name="TKey">The type of keys in the <paramref name="dictionary"/>.</typeparam>
        /// <typeparam name="TValue">The type of values in the <paramref name="dictionary"/>.</typeparam>
        /// <param name="dictionary">Current <see cref="ConcurrentDictionary{TKey, TValue}.ValueCollection"/> of <see cref="ConcurrentQueue{T}"/>.</param>
        /// <param name="key">The key to be added or whose queue should be updated.</param>
        /// <param name="value">The value. It can't be null.</param>
        /// <param name="updateValueFactory">The function used to generate a new value for an existing key based on the key's existing value.</param>
        public static void AddOrUpdate<TKey, TValue>(this ConcurrentDictionary<TKey, ConcurrentQueue<TValue>> dictionary,
            TKey key, TValue value, Func<TKey, TValue> updateValueFactory)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            if (key == null)
                throw new ArgumentNullException(nameof(key));

            // An existing key with an empty queue gets the given value; a non-empty queue leads to
            // updateValueFactory instead.
            if (dictionary.ContainsKey(key))
            {
                if (dictionary[key].Count == 0)
                {
                    dictionary[key].Enqueue(value);
                    return;
                }

                var newValue = updateValueFactory(key);
                dictionary[key].Enqueue(newValue);
            }
            else
            {
                dictionary.GetOrAdd(key, new ConcurrentQueue<TValue>()).Enqueue(value);
            }
        }
    }
}
