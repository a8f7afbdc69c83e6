using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.CloudLink.Common
{
    /// <summary>
    /// Hashtable extensions.
    /// </summary>
    public static class HashtableExtensions
    {
        /// <summary>
        /// Converts the specified <see cref="Hashtable" /> into an <see cref="IDictionary" />.
        /// </summary>
        /// <param name="hashtable">The hashtable.</param>
        /// <returns>A <see cref="IDictionary"/> instance.</returns>
        public static Dictionary<string, object> ToDictionary(this Hashtable hashtable)
        {
            // Two keys whose ToString values match, or two null keys, make ToDictionary throw on
            // the duplicate key.
            return ToEnumerable(hashtable).ToDictionary(p => p.Key, p => p.Value);
        }

        /// <summary>
        /// Converts the specified <see cref="Hashtable"/> into an <see cref="IEnumerable{T}"/>.
        /// </summary>
        /// <param name="hashtable">The hashtable.</param>
        /// <returns>A <see cref="IEnumerable{T}"/> instance.</returns>
        public static IEnumerable<KeyValuePair<string, object>> ToEnumerable(this Hashtable hashtable)
        {
            // Being an iterator, this null check runs only when enumeration starts, not at the
            // call.
            if (hashtable == null)
            {
                throw new ArgumentNullException(nameof(hashtable));
            }
            foreach (DictionaryEntry entry in hashtable)
            {
                // Keys are turned into their string form, so key 1 and key "1" become the same
                // key.
                yield return new KeyValuePair<string, object>(entry.Key?.ToString(), entry.Value);
            }
        }
    }
}
