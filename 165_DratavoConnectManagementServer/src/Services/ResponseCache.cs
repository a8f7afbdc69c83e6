/*
 * Keeps values in memory for a fixed time after they are stored, with keys scoped per connection.
 */
using System;
using Microsoft.Extensions.Caching.Memory;

namespace Dratavo.Connect.ManagementServer.Services;

public class ResponseCache<T> where T : class
{
    private readonly MemoryCache _cache;
    private MemoryCacheEntryOptions _cacheOptions;
    public ResponseCache(TimeSpan expiration)
    {
        _cache = new MemoryCache(new MemoryCacheOptions());
        _cacheOptions = new MemoryCacheEntryOptions().SetAbsoluteExpiration(expiration);
    }

    public void SetItem(int connectionId, string key, T value)
    {
        // The key is upper-cased, so "abc" and "ABC" on one connection share a single entry. The
        // connection Id prefix stops different connections from colliding.
        string cacheKey = $"{connectionId}_{key.ToUpper()}";
        _cache.Set(cacheKey, value, _cacheOptions);
    }

    public T? GetItem(int connectionId, string key, T? fallback = null)
    {
        string cacheKey = $"{connectionId}_{key.ToUpper()}";
        // A missing or expired entry returns fallback, which is null unless the caller passes
        // another value.
        return _cache.TryGetValue(cacheKey, out T? value) ? value : fallback;
    }

    public void UpdateExpiration(TimeSpan expiration)
    {
        // This changes the shared options object that later SetItem calls use.
        _cacheOptions.SetAbsoluteExpiration(expiration);
    }
}
