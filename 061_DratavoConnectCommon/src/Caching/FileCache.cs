using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common.Caching
{
    /// <summary>
    /// Caches file contents as byte arrays keyed by string. A file is kept only on its second
    /// request within the attempt window, and the total cached size is held under a limit that
    /// drops to the small-files limit when free system memory is low.
    /// </summary>
    public class FileCache<TMeta> : IFileCache<TMeta>
    {
        protected readonly ConcurrentDictionary<string, CacheItem<TMeta>> _cache;
        private readonly SemaphoreSlim _cacheModificationSemaphore;
        private long _currentCacheSizeInBytes;
        private readonly long _sizeLimitInBytes;
        private readonly long _minSmallFilesCacheSizeInBytes;
        private readonly long _minFreeSystemMemoryInBytes;
        private readonly TimeSpan _slidingExpiration;
        private readonly TimeSpan _validMultiCacheAttemptTimeWindow;
        private volatile bool _isStopped;

        private readonly CancellationTokenSource _periodicGCCancellationTokenSource;

        public bool IsEnabled { get; }
        private FileCacheEvictionPolicy EvictionPolicy { get; }

        /// <summary>
        /// The chained constructor runs first and logs with the default wrapper. Only after that is
        /// Log replaced by the given wrapper.
        /// </summary>
        public FileCache(bool enableFileCaching, long sizeLimitInBytes, long minSmallFilesCacheSizeInBytes, long minFreeSystemMemoryInBytes, FileCacheEvictionPolicy evictionPolicy, ILogWrapper logWrapper, double slidingExpirationInHours = 3, bool enablePeriodicGC = true) : this(enableFileCaching, sizeLimitInBytes, minSmallFilesCacheSizeInBytes, minFreeSystemMemoryInBytes, evictionPolicy, slidingExpirationInHours, enablePeriodicGC)
        {
            Log = logWrapper;
        }

        private ILogWrapper Log { get; } = GlobalLogManager.CreateLogWrapper<FileCache<TMeta>>();

        //Dictionary of all keys that we attempted to add to the cache and as result their associated cache item is currently being added
        //Context: If we were to directly insert in the Cache dictionary we would need to hold a lock for the entire time it would take to get the stream from DB.
        //This means that the lock cannot be taken in the first place, as it could block for a long time if there are many such attempts to add to the cache.
        //Also, there are cases where we would attempt to add to cache an item that wouldn't really threaten the memory
        //limits, but we would still need to hold the lock until we get the DB query done.
        //Solution: After the first cacheDataGetter call that will return the actual results from DB (and streams), we could take the lock and add the item to the cache.
        //However, there is still an issue, if another thread attempted to add a cacheDataGetter to the cache it can bypass the cache because
        //we still don't have the cacheItem added to the cache Map/Dictionary
        private ConcurrentDictionary<string, DateTime> ItemsBeingAdded { get; } = [];

        //Dictionary of all key attempts to add an item to the cache. It contains an entry only for the last attempt to add an element (values are updated on each attempt)
        //Solution: In order to cache an item a client must call this method MULTIPLE times within the valid multi-attempt time window
        //Reason: Only items that are requested repeatedly get cached, which limits memory pressure.
        private ConcurrentDictionary<string, DateTime> AttemptsToAddItems { get; } = [];

        /// <summary>
        /// Not supported constructor, logging mechanism overrides Get method of the logs
        /// use constructors with ILogWrapper parameter instread
        /// </summary>
        /// <param name="enableFileCaching"></param>
        /// <param name="sizeLimitInBytes"></param>
        /// <param name="minSmallFilesCacheSizeInBytes"></param>
        /// <param name="minFreeSystemMemoryInBytes"></param>
        /// <param name="evictionPolicy"></param>
        /// <param name="slidingExpirationInHours"></param>
        /// <param name="enablePeriodicGC"></param>
        public FileCache(bool enableFileCaching, long sizeLimitInBytes, long minSmallFilesCacheSizeInBytes, long minFreeSystemMemoryInBytes, FileCacheEvictionPolicy evictionPolicy, double slidingExpirationInHours = 3, bool enablePeriodicGC = true)
        {
            // When caching is disabled, the constructor returns here and every other field stays
            // unset. Callers must check IsEnabled before using the cache.
            IsEnabled = enableFileCaching;

            if (!IsEnabled)
                return;

            EvictionPolicy = evictionPolicy;
            _cache = [];
            _cacheModificationSemaphore = new SemaphoreSlim(1, 1);
            _currentCacheSizeInBytes = 0;
            _sizeLimitInBytes = sizeLimitInBytes;
            _minSmallFilesCacheSizeInBytes = minSmallFilesCacheSizeInBytes;
            _minFreeSystemMemoryInBytes = minFreeSystemMemoryInBytes;
            _slidingExpiration = TimeSpan.FromHours(slidingExpirationInHours);
            _validMultiCacheAttemptTimeWindow = TimeSpan.FromHours(1);
            _isStopped = false;

            //Task runs on a background thread
            if (enablePeriodicGC)
            {
                _periodicGCCancellationTokenSource = new CancellationTokenSource();
                Task.Run(async () => await PeriodicGarbageCollection().ConfigureAwait(false));
            }

            Log.Debug($"Initialized cache. Max cache size: {GetSizeWithRelevantUnits(_sizeLimitInBytes)}");
        }

        /// <summary>
        /// Task.Delay throws when Stop cancels the token. The empty catch absorbs that, and the
        /// loop then sees _isStopped and exits.
        /// </summary>
        private async Task PeriodicGarbageCollection(int intervalMs = 60000)
        {
            Log.Debug($"FS cache periodic garbage collection started, running every {intervalMs / 1000.0}s");

            while (!_isStopped)
            {
                try
                {
                    await Task.Delay(intervalMs, _periodicGCCancellationTokenSource.Token).ConfigureAwait(false);
                    GC.Collect();
                }
                catch { }
            }
        }

        public async Task InvalidateAsync(string key)
        {
            if (_cache.ContainsKey(key))
            {
                await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);

                try
                {
                    if (_cache.TryRemove(key, out CacheItem<TMeta> itemToClear))
                    {
                        _currentCacheSizeInBytes -= itemToClear.Size;
                        itemToClear.Dispose();
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Failed to dispose a deleted cached item key = {key}", e);
                }
                finally
                {
                    _cacheModificationSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Informs the FileCache to stop
        /// </summary>
        public void Stop()
        {
            _isStopped = true;
            _periodicGCCancellationTokenSource?.Cancel();
            _periodicGCCancellationTokenSource?.Dispose();
        }

        /// <summary>
        /// Tries to get specifc data from the cache. If it's not cached calls <paramref name="cacheDataGetter"/> to get the data and tries to add the data to the cache.
        /// </summary>
        /// <param name="key">Unique cache key for the data</param>
        /// <param name="cacheDataGetter">Delegate which calls the underlying provider to get the data</param>
        /// <returns>The data and its metadata</returns>
        public async Task<CachedData<TMeta>> GetOrAddAsync(string key, Func<Task<CachedData<TMeta>>> cacheDataGetter)
        {
            // A hit returns at once and does not count as an attempt to add.
            if (TryGet(key, out CachedData<TMeta> output))
                return output;
            
            try
            {
                Log.Info($"Getting file '{key}' from DB & disk");
                CachedData<TMeta> dataToCache = await cacheDataGetter().ConfigureAwait(false);

                // If the item is cached, its stream has already been read and disposed by
                // GetDataFromStreamAsync. That is why a fresh stream over the cached bytes is
                // returned instead of dataToCache.
                var result = await TryAddToCacheAsync(key, dataToCache).ConfigureAwait(false);
                Log.Debug($"Finished attempting to cache file '{key}'");

                // When caching is declined, the caller gets the stream from cacheDataGetter
                // untouched.
                return result.Success ? result.CachedData : dataToCache;
            }
            catch (Exception e)
            {
                Log.Error("Exception when retrieving data stream or when adding data to the cache", e);
                return CachedData<TMeta>.EmptyData;
            }
        }

        /// <summary>
        /// Tries to get specific data from the cache. If it's not cached returns false
        /// </summary>
        /// <param name="key">Unique cache key for the data</param>
        /// <param name="output">Output data to returned (empty data if method returns false)</param>
        /// <returns>Returns true if the data exisits in cached and output variable will be populated. Else false with output variable being empty data</returns>
        public bool TryGet(string key, [NotNullWhen(returnValue: true)] out CachedData<TMeta>? output)
        {
            if (_cache.TryGetValue(key, out CacheItem<TMeta> cacheItem))
            {
                Log.Info($"Retrieved file '{key}' from the cache");

                cacheItem.ResetSlidingExpirationTimer();
                cacheItem.LastAccessedUtc = DateTime.UtcNow;
                // Each hit gets its own MemoryStream over the shared array, so concurrent readers
                // never share a stream position.
                output = new CachedData<TMeta>(cacheItem.Metadata, new MemoryStream(cacheItem.Value));

                return true;
            }

            output = CachedData<TMeta>.EmptyData;

            return false;
        }

        private async Task<CacheAdditionResult<TMeta>> TryAddToCacheAsync(string key, CachedData<TMeta> dataToCache)
        {
            var result = new CacheAdditionResult<TMeta>();
            long size = dataToCache.Stream.Length;

            // A file larger than the full limit can never fit, so it is rejected before waiting on
            // the semaphore.
            if (size > _sizeLimitInBytes)
            {
                Log.Debug($"Not adding file '{key}' to the cache: File size exceeds max cache size of {GetSizeWithRelevantUnits(_sizeLimitInBytes)}");
                return result;
            }

            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
            var currentTimeUtc = DateTime.UtcNow;

            try
            {
                // Every return after this point leaves through the finally below. The semaphore
                // must therefore be held again whenever control comes back from the awaited
                // helpers.
                if (!ValidateIfItemShouldBeAdded(key, currentTimeUtc))
                    return result;

                // Under memory starvation the effective limit shrinks. For example, with 512 MB
                // free below a 1 GB minimum, only _minSmallFilesCacheSizeInBytes is allowed.
                long correctedMaxCacheSizeBytes = CheckSystemHasMemoryStarvation() ? _minSmallFilesCacheSizeInBytes : _sizeLimitInBytes;

                if (size > correctedMaxCacheSizeBytes)
                {
                    Log.Debug($"Not adding file '{key}' to the cache: File size exceeds max cache size of {GetSizeWithRelevantUnits(correctedMaxCacheSizeBytes)}");
                    // The key was marked as in progress by ValidateIfItemShouldBeAdded. It is
                    // cleared here so later attempts for the key are not rejected.
                    ItemsBeingAdded.TryRemove(key, out var _);
                    return result;
                }

                // Example: with a limit of 100, a cache holding 90 and a new file of 30, 90 + 30 >
                // 100, so eviction runs.
                bool shouldEvict = _currentCacheSizeInBytes + size > correctedMaxCacheSizeBytes;

                if (shouldEvict)
                    await EvictItemsAsync(key, size, correctedMaxCacheSizeBytes).ConfigureAwait(false);

                // EvictItemsAsync releases the semaphore while it works, so other threads may have
                // filled the space again. This check runs only when eviction happened.
                if (shouldEvict && !ValidatePostEviction(key, size, correctedMaxCacheSizeBytes))
                {
                    ItemsBeingAdded.TryRemove(key, out var _);
                    return result;
                }

                // On return the semaphore is held again, so the finally releases it exactly once.
                CacheItem<TMeta> cacheItem = await AddItemToCacheAsync(key, dataToCache, size, currentTimeUtc).ConfigureAwait(false);

                result.Success = true;
                result.CachedData = new CachedData<TMeta>(cacheItem.Metadata, new MemoryStream(cacheItem.Value));
                return result;
            }
            finally
            {
                _cacheModificationSemaphore.Release();
            }
        }

        /// <summary>
        /// Must be called with the semaphore held. It returns true only when this caller should go
        /// on to add the key, and in that case it marks the key in ItemsBeingAdded.
        /// </summary>
        private bool ValidateIfItemShouldBeAdded(string key, DateTime currentTimeUtc)
        {
            //Check if another thread cached the item already due to another request
            if (_cache.TryGetValue(key, out var _))
            {
                Log.Debug($"Not adding file '{key}' to the cache: A different thread has already added the same file to the cache");
                return false;
            }

            bool hasAttemptToAdd = AttemptsToAddItems.TryGetValue(key, out var lastAttemptedToAdd);

            //Update the AttemptsToAddItems even if we are not able to cache the file
            AttemptsToAddItems.AddOrUpdate(key, currentTimeUtc, (k, v) => currentTimeUtc);


            //Check that we indeed try to cache the item multiple times within the time window
            //Context: there are lots of areas where we would prefer to not add the item to the cache, but at the same time
            //the client regards the item still important and would attempt to cache the item again after some time
            if (!hasAttemptToAdd || currentTimeUtc - lastAttemptedToAdd > _validMultiCacheAttemptTimeWindow)
            {
                Log.Debug($"Not adding file '{key}' to the cache: At least 2 attempts are needed to cache a file within a time period of {_validMultiCacheAttemptTimeWindow.TotalHours} hour(s)");
                return false;
            }

            //Check if another thread is currently trying to add the the already checked key to the cache (but could not finish yet)
            if (ItemsBeingAdded.TryGetValue(key, out var inProgressAttemptWakeUpTimeUtc) && currentTimeUtc >= inProgressAttemptWakeUpTimeUtc)
            {
                Log.Debug($"Not adding file '{key}' to the cache: Another thread is already adding the file to the cache");
                return false;
            }

            //This thread is going to add the item to the cache
            ItemsBeingAdded.AddOrUpdate(key, (_) => currentTimeUtc, (k, v) => currentTimeUtc);

            return true;
        }

        /// <summary>
        /// Entered with the semaphore held, and returns with it held again. In between, it is
        /// released so other operations can proceed while items are removed one at a time.
        /// </summary>
        private async Task EvictItemsAsync(string key, long sizeToEvict, long maxCacheSize)
        {
            Log.Debug($"Evicting files from the cache to make space for file '{key}' using policy {EvictionPolicy}...");
            // The selection is lazy and reads the live dictionary values. It is only enumerated
            // once, by the loop below, while the semaphore is released.
            var itemsToEvict = SelectItemsToEvict(_cache.Values, _currentCacheSizeInBytes, sizeToEvict, maxCacheSize);
            //Release the semaphore so refreshes of other items do not get stuck
            _cacheModificationSemaphore.Release();

            foreach (CacheItem<TMeta> itemToClear in itemsToEvict)
            {
                await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);

                // Another thread or the expiration timer may have removed the item since
                // selection. In that case it is skipped without adjusting the size.
                if (!_cache.TryGetValue(itemToClear.Key, out CacheItem<TMeta>? item))
                {
                    Log.Debug($"File '{itemToClear.Key}' has already been evicted from the cache");
                    _cacheModificationSemaphore.Release();
                    continue;
                }

                _cache.TryRemove(item.Key, out var _);
                Interlocked.Add(ref _currentCacheSizeInBytes, -1 * item.Size);
                Log.Debug($"Evicted file '{item.Key}' from the cache. Freed: {GetSizeWithRelevantUnits(item.Size)}. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
                item.DisposeExpirationTimer();
                _cacheModificationSemaphore.Release();
            }

            Log.Debug($"Finished evicting files from the cache to make space for file '{key}'");
            // Taken again so the caller's finally has a matching hold to release.
            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
        }

        private bool ValidatePostEviction(string key, long size, long maxCacheSizeBytes)
        {
            //Check if another thread managed to add something to the cache that occupied the space that we just cleared for the current item
            if (_currentCacheSizeInBytes + size > maxCacheSizeBytes)
            {
                Log.Debug($"Not adding file '{key}' to the cache: A different thread has added a file to the cache that occupies the space that was cleared for the current file");
                return false;
            }

            return true;
        }

        private bool CheckSystemHasMemoryStarvation()
        {
            // A minimum of zero turns the starvation check off, so available memory is not queried
            // at all.
            if (_minFreeSystemMemoryInBytes == 0)
                return false;

            return PerformanceInfo.GetPhysicalAvailableMemoryInBytes() < _minFreeSystemMemoryInBytes;
        }

        private async Task<CacheItem<TMeta>> AddItemToCacheAsync(string key, CachedData<TMeta> dataToCache, long size, DateTime currentTimeUtc)
        {
            // Space is reserved before the stream is copied. Concurrent additions then see the
            // size and cannot overfill the cache while the copy runs without the semaphore.
            Interlocked.Add(ref _currentCacheSizeInBytes, size);
            Log.Debug($"Reserved space for file '{key}' in the cache. File size: {GetSizeWithRelevantUnits(size)}. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
            // Released because reading the stream may be slow. It is taken again before the entry
            // is inserted.
            _cacheModificationSemaphore.Release();

            byte[] streamData;
            try
            {
                streamData = await GetDataFromStreamAsync(dataToCache.Stream).ConfigureAwait(false);
            }
            catch
            {
                // Taken again so the caller's finally has a matching hold to release, and the
                // reserved space and in-progress marker are cleared.
                await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
                Interlocked.Add(ref _currentCacheSizeInBytes, -1 * size);
                ItemsBeingAdded.TryRemove(key, out var _);
                throw;
            }

            // Returns holding the semaphore. The caller releases it.
            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
            var cacheItem = new CacheItem<TMeta>(key, streamData, dataToCache.Metadata, size, currentTimeUtc, _slidingExpiration);
            cacheItem.EvictionEvent += EvictTimerExpired;
            _cache.TryAdd(key, cacheItem);
            Log.Debug($"Finished adding file '{key}' to the cache. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
            // Cleared only after insertion, so other threads see either the in-progress marker or
            // the cached entry.
            ItemsBeingAdded.TryRemove(key, out var _);
            return cacheItem;
        }

        private async Task<byte[]> GetDataFromStreamAsync(Stream stream)
        {
            // The stream is disposed after copying, so callers must not reuse dataToCache.Stream
            // once an add succeeds.
            using (stream)
            {
                return await stream.ToArrayAsync().ConfigureAwait(false);
            }
        }

#pragma warning disable CA1031 // Do not catch general exception types
        /// <summary>
        /// This runs as an event handler, hence async void. Every exception is caught here, because
        /// an exception escaping an async void method cannot be observed by a caller.
        /// </summary>
        private async void EvictTimerExpired(object? sender, CacheItem<TMeta> e)
        {
            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);

            CacheItem<TMeta>? cacheItem = null;
            try
            {
                // The reference check ensures that only this exact item is removed. An entry
                // re-added under the same key after this timer fired is left in place.
                if (_cache.TryGetValue(e.Key, out cacheItem) && cacheItem == e)
                {
                    Interlocked.Add(ref _currentCacheSizeInBytes, -1 * e.Size);
                    _cache.TryRemove(e.Key, out var _);
                    Log.Debug($"Automatically evicted file '{e.Key}' from the cache. Freed: {GetSizeWithRelevantUnits(e.Size)}. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
                    e.DisposeExpirationTimer();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to dispose a cached item: {cacheItem?.Metadata?.ToString() ?? ""}", ex);
            }
            finally
            {
                _cacheModificationSemaphore.Release();
            }
        }
#pragma warning restore CA1031 // Do not catch general exception types
        /// <summary>
        /// Removes and clears all items from the cache
        /// </summary>
        public async Task ClearAsync()
        {
            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // The keys are copied to a list before removal, so the loop does not walk the
                // dictionary while changing it.
                foreach (string key in _cache.Keys.ToList())
                {
                    if (_cache.TryRemove(key, out var item))
                    {
                        Interlocked.Add(ref _currentCacheSizeInBytes, -1 * item.Size);
                        Log.Debug($"Evicted file '{item.Key}' from the cache. Freed: {GetSizeWithRelevantUnits(item.Size)}. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
                        item.DisposeExpirationTimer();
                    }
                }
            }
            finally
            {
                _cacheModificationSemaphore.Release();
            }
        }

        /// <summary>
        /// Example: 1536 gives "1.5 KB", and 3221225472 gives "3 GB".
        /// </summary>
        private static string GetSizeWithRelevantUnits(long sizeInBytes)
        {
            if (sizeInBytes < 1024L)
            {
                return $"{sizeInBytes} B";
            }
            else if (sizeInBytes < 1048576L)
            {
                return $"{Math.Round(sizeInBytes / 1024.0, 1)} KB";
            }
            else if (sizeInBytes < 1073741824L)
            {
                return $"{Math.Round(sizeInBytes / 1048576.0, 1)} MB";
            }
            else
            {
                return $"{Math.Round(sizeInBytes / 1073741824.0, 1)} GB";
            }
        }

        /// <summary>
        /// Selects a number of cache items that should be evicted from the cache based on the eviction policy AND the amount of space that should be cleared
        /// </summary>
        /// <param name="cacheItems">All cache items</param>
        /// <param name="currentCacheSize">The current cache size</param>
        /// <param name="sizeNeeded">The amount of space needed for the next element that should be added</param>
        /// <param name="maxCacheSize">The maximum allowed cache size</param>
        /// <returns>Cache items to remove</returns>
        private IEnumerable<CacheItem<TMeta>> SelectItemsToEvict(IEnumerable<CacheItem<TMeta>> cacheItems, long currentCacheSize, long sizeNeeded, long maxCacheSize)
        {
            // currentSum is captured by the TakeWhile lambda. Enumerating the result a second time
            // would continue from the old sum.
            long currentSum = 0;
            // This is how much the new item overshoots the limit. Example: max 100, current 90,
            // needed 30 gives 20 to clear.
            long sizeToClear = sizeNeeded - (maxCacheSize - currentCacheSize);
            var sortedCacheItemsToRemove = cacheItems;

            switch (EvictionPolicy)
            {
                case FileCacheEvictionPolicy.SmallestFilesFirst:
                    sortedCacheItemsToRemove = sortedCacheItemsToRemove.OrderBy(i => i.Size);
                    break;
                case FileCacheEvictionPolicy.LeastRecentlyUsed:
                    sortedCacheItemsToRemove = sortedCacheItemsToRemove.OrderBy(i => i.LastAccessedUtc);
                    break;
                default:
                    Log.Warn($"Unrecognized policy {EvictionPolicy}. Fallback to {FileCacheEvictionPolicy.LeastRecentlyUsed}");
                    sortedCacheItemsToRemove = sortedCacheItemsToRemove.OrderBy(i => i.LastAccessedUtc);
                    break;
            }

            // Items are taken until the sum reaches sizeToClear, and the item that crosses it is
            // included. Example: with sizes 5, 10 and 8 and 20 to clear, the sums are 5, 15 and
            // 23, so all three are taken.
            return sortedCacheItemsToRemove.TakeWhile(i =>
            {
                if (currentSum >= sizeToClear)
                    return false;

                currentSum += i.Size;
                return true;
            });
        }
    }
    
    /// <summary>
    /// A non-generic form whose metadata type is string.
    /// </summary>
    public class FileCache : FileCache<string>, IFileCache
    {
        public FileCache(bool enableFileCaching, long sizeLimitInBytes, long minSmallFilesCacheSizeInBytes, long minFreeSystemMemoryInBytes, FileCacheEvictionPolicy evictionPolicy, double slidingExpirationInHours = 3, bool enablePeriodicGC = true) : base(enableFileCaching, sizeLimitInBytes, minSmallFilesCacheSizeInBytes, minFreeSystemMemoryInBytes, evictionPolicy, slidingExpirationInHours, enablePeriodicGC)
        {
        }

        public FileCache(bool enableFileCaching, long sizeLimitInBytes, long minSmallFilesCacheSizeInBytes, long minFreeSystemMemoryInBytes, FileCacheEvictionPolicy evictionPolicy, ILogWrapper logWrapper, double slidingExpirationInHours = 3, bool enablePeriodicGC = true) : base(enableFileCaching, sizeLimitInBytes, minSmallFilesCacheSizeInBytes, minFreeSystemMemoryInBytes, evictionPolicy, logWrapper, slidingExpirationInHours, enablePeriodicGC)
        {
           
        }
    }
}
