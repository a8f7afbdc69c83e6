namespace Dratavo.IoT.Common.Caching;

/// <summary>
/// A cache keyed by string, where each item carries metadata of type TMeta and is backed by a file.
/// </summary>
public interface IFileCache<TMeta>
{
	/// <summary>
	/// It is read-only here, so callers cannot switch the cache on or off through this interface.
	/// </summary>
	bool IsEnabled { get; }

	/// <summary>
	/// Retrieves an item from the cache or, if it's missing, loads it via <paramref name="cacheDataLoaderCallback"/>.
	/// </summary>
	/// <param name="key">A unique identifier for the cached item.</param>
	/// <param name="cacheDataLoaderCallback">An async function that loads the item if it's not found in the cache.</param>
	/// <returns>The cached or freshly loaded item.</returns>
	Task<CachedData<TMeta>> GetOrAddAsync(string key, Func<Task<CachedData<TMeta>>> cacheDataLoaderCallback);

	/// <summary>
	/// Attempts to retrieve an item from the cache.
	/// </summary>
	/// <param name="key">A unique identifier for the cached item.</param>
	/// <param name="output">The cached item and its metadata, if found.</param>
	/// <returns><c>true</c> if the item was found in the cache.</returns>
	bool TryGet(string key, out CachedData<TMeta> output);

	/// <summary>
	/// Removes a specific item from the cache and deletes its associated file.
	/// </summary>
	/// <param name="key">The identifier of the cached item to remove.</param>
	Task InvalidateAsync(string key);

	void Stop();

	public Task ClearAsync();
}
