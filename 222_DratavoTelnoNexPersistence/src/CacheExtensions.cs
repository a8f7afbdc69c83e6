/*
 * Reads a value from the memory cache or, on a miss, loads it with the reader and caches it for
 * the given lifetime; locking the cache instance makes concurrent misses on it load once.
 */
using Microsoft.Extensions.Caching.Memory;
using System;

namespace Dratavo.TelnoNex.Persistence
{
    internal static class CacheExtensions
    {
        public static T GetValue<T>(this IMemoryCache cache, string key, Func<T> reader, TimeSpan cacheLifetime)
        {
            lock (cache)
            {
                if (cache.TryGetValue(key, out T item))
                    return item;

                item = reader();
                cache.Set(key, item, cacheLifetime);
                return item;
            }
        }
    }
}
