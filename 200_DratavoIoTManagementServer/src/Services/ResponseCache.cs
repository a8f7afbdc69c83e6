using Microsoft.Extensions.Caching.Memory;

namespace Dratavo.IoT.ManagementServer.Services;

public class ResponseCache<T> where T : class
{
    private readonly MemoryCache _cache;

    private MemoryCacheEntryOptions _cacheOptions;

    /// <summary>
    /// Constructor for the cache. The cached items will expire after the 
    /// set amount of time.
    /// </summary>
    /// <param name="expiration">The amount of time before a cache entry expires.</param>
    public ResponseCache(TimeSpan expiration)
    {
        // Each instance owns its own store, so identical keys in different ResponseCache instances
        // never collide.
        _cache = new(new MemoryCacheOptions());
        _cacheOptions = new MemoryCacheEntryOptions()
            .SetAbsoluteExpiration(expiration);
    }

    /// <summary>
    /// Add a response item to the cache.
    /// </summary>
    /// <param name="connectionId">The connection id to identify the response with.</param>
    /// <param name="key">The key for the response item.</param>
    /// <param name="value">The response data to cache.</param>
    public void SetItem(int connectionId, string key, T value)
    {
        // Upper-casing makes the key case-insensitive within one connection. For example,
        // connection 7 with "status" or "Status" becomes "7_STATUS". A null key throws here.
        string internalKey = $"{connectionId}_{key.ToUpper()}";

        _cache.Set(internalKey, value, _cacheOptions);
    }

    /// <summary>
    /// Get a response item from the cache.
    /// </summary>
    /// <param name="connectionId">The connection id to identify the response with.</param>
    /// <param name="key">The key for the response item.</param>
    /// <param name="fallback">The value to return if the cache does not contain the response data.</param>
    /// <returns>The value present in the cache, or else the fallback value if the cache does 
    /// not contain the response value.</returns>
    public T GetItem(int connectionId, string key, T fallback = null)
    {
        // This must build the key exactly as SetItem does, or stored items will never be found.
        string internalKey = $"{connectionId}_{key.ToUpper()}";

        // If null was stored for a key, that null is returned instead of the fallback.
        if (_cache.TryGetValue(internalKey, out T value))
        {
            return value;
        }
        else
        {
            return fallback;
        }
    }

    /// <summary>
    /// Update the expiration time for the cache options.
    /// </summary>
    /// <param name="expiration">The amount of time before a cache entry expires.</param>
    public void UpdateExpiration(TimeSpan expiration)
    {
        // This changes the shared options used by later SetItem calls only. Entries already stored
        // keep the expiry they were given when set.
        _cacheOptions.SetAbsoluteExpiration(expiration);
    }
}
