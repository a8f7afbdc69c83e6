using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.DataStructures.Common
{
    /// <summary>
    /// A read only collection of items accesible via their unique id.
    /// </summary>
    /// <typeparam name="T">An object with a property id</typeparam>
    public class CachedCollection<T> : ICachedCollection<T>
                                        where T : class
    {
        /// <summary>
        /// Built once in the constructor and never changed afterwards.
        /// </summary>
        private Dictionary<int, T> cachedObjects;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="objToCache">Collection of objects to cach.</param>
        /// <param name="idExtractor">A function to extract the unique id of T.</param>
        public CachedCollection(IEnumerable<T> objToCache, Func<T, int> idExtractor)
        {
            // Null input yields an empty collection, not an exception.
            if (objToCache == null)
            {
                cachedObjects = new Dictionary<int, T>();
                return;
            }

            // Null items are skipped; two items with the same id make ToDictionary throw.
            cachedObjects = objToCache.Where(x => x != null)
                                      .ToDictionary(v => idExtractor(v), v => v);
        }

        /// <summary>
        /// Returns the count of items in the colation.
        /// </summary>
        public int Count => cachedObjects.Count;
        
        /// <summary>
        /// Allow searching for cached object using their id.
        /// </summary>
        public T this[int? key]
        {
            get 
            {
                // Null or unknown keys return null, never throw.
                if (key == null)
                    return null;

                T retVal;
                return cachedObjects.TryGetValue(key.Value, out retVal) ? retVal : null;
            }
        }

        /// <summary>
        /// Enumeration order follows the dictionary, not the input order.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => cachedObjects.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    }
}
