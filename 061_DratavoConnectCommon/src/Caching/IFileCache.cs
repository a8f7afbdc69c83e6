using System.Threading.Tasks;
using System;

namespace Dratavo.Connect.Common.Caching;

public interface IFileCache<TMeta>
{
    bool IsEnabled { get; }
    
    /// <summary>
    /// The callback supplies the data when the key is not already cached.
    /// </summary>
    Task<CachedData<TMeta>> GetOrAddAsync(string key, Func<Task<CachedData<TMeta>>> cacheDataLoaderCallback);

    bool TryGet(string key, out CachedData<TMeta> output);

    Task InvalidateAsync(string key);
    void Stop();
    Task ClearAsync();
}

/// <summary>
/// The cache of files whose metadata is a string.
/// </summary>
public interface IFileCache : IFileCache<string>
{
}
