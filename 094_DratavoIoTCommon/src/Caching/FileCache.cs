/*
 * Keeps whole file contents in memory as byte arrays with metadata, keyed by string and bounded by
 * a byte budget that shrinks to a smaller limit when free physical memory is low. GetOrAddAsync
 * serves hits through TryGet; on a miss it calls the supplied loader and hands the result to
 * TryAddToCacheAsync. That method caches a key only on its second request within an hour, evicts
 * by size or last access if needed, then copies the stream in. A single-slot semaphore guards the
 * dictionary and size total; the add and eviction paths release and retake it around slow work.
 * Items also remove themselves when their sliding expiration fires.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.Common.Diagnostics;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Common.Caching
{
    /// <summary>
    /// Generic over the metadata type stored with each entry; when caching is disabled the fields
    /// below stay at their defaults.
    /// </summary>
    public class FileCache<TMeta> : IFileCache<TMeta>
    {
        private ILogWrapper Log { get; } = GlobalLogManager.CreateLogWrapper<FileCache<TMeta>>();

        /// <summary>
        /// Reads go straight to this dictionary without the semaphore, while removals and additions
        /// are made while holding it.
        /// </summary>
        protected readonly ConcurrentDictionary<string, CacheItem<TMeta>> _cache;
        /// <summary>
        /// Capacity of one, so it acts as an async lock over _cache changes and
        /// _currentCacheSizeInBytes; the expiry handler takes it too.
        /// </summary>
        private readonly SemaphoreSlim _cacheModificationSemaphore;
        /// <summary>
        /// Running byte total for cached items plus space reserved by adds still reading their
        /// stream; it is raised before the data is read and lowered again if the read fails.
        /// </summary>
        private long _currentCacheSizeInBytes;
        private readonly CancellationTokenSource _periodicGCCancellationTokenSource;
        private readonly long _sizeLimitInBytes;
        /// <summary>
        /// Budget used instead of _sizeLimitInBytes while free physical memory is below
        /// _minFreeSystemMemoryInBytes.
        /// </summary>
        private readonly long _minSmallFilesCacheSizeInBytes;
        /// <summary>
        /// A value of zero turns the free-memory check off.
        /// </summary>
        private readonly long _minFreeSystemMemoryInBytes;

        private readonly TimeSpan _slidingExpiration;

        private readonly TimeSpan
            _validMultiCacheAttemptTimeWindow; // Files will be cached on their 2nd attempt within the valid-time-window

        /// <summary>
        /// Last time each key was requested for caching; a key becomes eligible only when an entry
        /// already exists here that is no older than the attempt window.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _attemptsToAddItems = new ConcurrentDictionary<string, DateTime>();
        /// <summary>
        /// Keys whose add is in progress, with the time it started, so a concurrent add of the same
        /// key backs off; entries are cleared when an add finishes, fails or is refused after
        /// validation.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _itemsBeingAdded = new ConcurrentDictionary<string, DateTime>();
        private volatile bool _isStopped;

        /// <summary>
        /// When false the constructor returns early, leaving the dictionary, semaphore and limits
        /// unset.
        /// </summary>
        public bool IsEnabled { get; }
        private FileCacheEvictionPolicy EvictionPolicy { get; }

        public FileCache(bool enableFileCaching, long sizeLimitInBytes, long minSmallFilesCacheSizeInBytes, long minFreeSystemMemoryInBytes, FileCacheEvictionPolicy evictionPolicy, ILogWrapper logWrapper, double slidingExpirationInHours = 3.0, bool enablePeriodicGC = true)
            : this(enableFileCaching, sizeLimitInBytes, minSmallFilesCacheSizeInBytes, minFreeSystemMemoryInBytes, evictionPolicy, slidingExpirationInHours, enablePeriodicGC)
        {
            // Replaces the wrapper made by the property initializer; the chained constructor runs
            // first, so its startup message still goes to the default wrapper.
            Log = logWrapper;
        }

        public FileCache(bool enableFileCaching, long sizeLimitInBytes, long minSmallFilesCacheSizeInBytes, long minFreeSystemMemoryInBytes, FileCacheEvictionPolicy evictionPolicy, double slidingExpirationInHours = 3.0, bool enablePeriodicGC = true)
        {
            IsEnabled = enableFileCaching;
            if (!IsEnabled) return;

            EvictionPolicy = evictionPolicy;

            _cache = new ConcurrentDictionary<string, CacheItem<TMeta>>();
            _cacheModificationSemaphore = new SemaphoreSlim(1, 1);
            _currentCacheSizeInBytes = 0;
            _sizeLimitInBytes = sizeLimitInBytes;
            _minSmallFilesCacheSizeInBytes = minSmallFilesCacheSizeInBytes;
            _minFreeSystemMemoryInBytes = minFreeSystemMemoryInBytes;
            // For example 3.0 gives each item a three hour idle lifetime, renewed by every read
            // through TryGet.
            _slidingExpiration = TimeSpan.FromHours(slidingExpirationInHours);
            _validMultiCacheAttemptTimeWindow = TimeSpan.FromHours(1);
            _isStopped = false;

            if (enablePeriodicGC)
            {
                _periodicGCCancellationTokenSource = new CancellationTokenSource();
                // Started without awaiting so the loop runs on the thread pool for the cache's
                // lifetime; it ends only after Stop.
                Task.Run(async () => await PeriodicGarbageCollection().ConfigureAwait(false));
            }

            Log.Debug($"Initialized cache. Max cache size: {GetSizeWithRelevantUnits(_sizeLimitInBytes)}");
        }

        private async Task PeriodicGarbageCollection(int intervalMs = 60_000)
        {
            Log.Debug($"FS cache periodic garbage collection started, running every {intervalMs / 1000.0}s");

            while (!_isStopped)
            {
                try
                {
                    // Waiting on the token lets Stop end the delay at once instead of after up to
                    // a minute; the empty catch swallows the cancellation, and the loop condition
                    // then sees _isStopped and exits.
                    await Task.Delay(intervalMs, _periodicGCCancellationTokenSource.Token).ConfigureAwait(false);
                    GC.Collect();
                }
                catch
                {
                }
            }
        }

        public async Task InvalidateAsync(string key)
        {
            // The unlocked check avoids taking the semaphore for absent keys; the removal is
            // retried under the lock because another thread may have removed the item in between.
            if (_cache.ContainsKey(key))
            {
                await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
                try
                {

                    if (_cache.TryRemove(key, out var removedItem))
                    {
                        // Subtracted only when this call actually removed the item, keeping the
                        // total in step with the dictionary.
                        _currentCacheSizeInBytes -= removedItem.Size;
                        removedItem.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Failed to dispose a deleted cached item key = {key}", ex);
                }
                finally
                {
                    _cacheModificationSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Stop the periodic garbage collection that is forever running.
        /// </summary>
        public void Stop()
        {
            // Set before cancelling so the loop does not begin another delay once the pending one
            // is cancelled.
            _isStopped = true;
            // The token source is null when periodic collection was disabled, hence the
            // null-conditional calls.
            _periodicGCCancellationTokenSource?.Cancel();
            _periodicGCCancellationTokenSource?.Dispose();
        }

        public async Task<CachedData<TMeta>> GetOrAddAsync(string key,
            Func<Task<CachedData<TMeta>>> cacheDataGetter)
        {
            //Retrieve from Cache if possible
            if (TryGet(key, out var cachedData))
            {
                return cachedData;
            }

            // A miss always calls the loader; whether its result is kept is decided by
            // TryAddToCacheAsync, and when it is not kept the loader's own data is returned
            // unchanged.
            try
            {
                Log.Info($"Getting file '{key}' from DB & disk");
                var dataToCache = await cacheDataGetter().ConfigureAwait(false);

                //Actually add the item to the cache
                var addItemResult = await TryAddToCacheAsync(key, dataToCache).ConfigureAwait(false);
                Log.Debug($"Finished attempting to cache file '{key}'");

                // On success the original stream has been read to its end and disposed by the add,
                // so the caller gets a new stream over the cached bytes instead.
                return addItemResult.Success ? addItemResult.CachedData : dataToCache;
            }
            catch (Exception ex)
            {
                Log.Error("Exception when retrieving data stream or when adding data to the cache", ex);
            }

            // Reached only after an exception from the loader or the add, which is logged rather
            // than rethrown.
            return CachedData<TMeta>.EmptyData;
        }

        /// <summary>
        /// Try to get the file for the provided key. If not found, false is returned with empty data
        /// </summary>
        public bool TryGet(string key, out CachedData<TMeta> output)
        {
            // Lock-free lookup; a hit renews the sliding expiration and updates LastAccessedUtc,
            // which the LeastRecentlyUsed policy sorts on.
            if (_cache.TryGetValue(key, out var cachedItem))
            {
                Log.Info($"Retrieved file '{key}' from the cache");
                cachedItem.ResetSlidingExpirationTimer();
                cachedItem.LastAccessedUtc = DateTime.UtcNow;
                // Each hit wraps the shared cached array in its own MemoryStream, so callers get
                // independent positions over the same bytes.
                output = new CachedData<TMeta>(cachedItem.Metadata, new MemoryStream(cachedItem.Value));
                return true;
            }

            output = CachedData<TMeta>.EmptyData;
            return false;
        }

        #region Add to cache

        /// <summary>
        /// Checks if an item with key already exists in the cache.
        /// </summary>
        private async Task<CacheAdditionResult<TMeta>> TryAddToCacheAsync(string key, CachedData<TMeta> dataToCache)
        {
            // Success stays false unless every check passes, so each early return reports that
            // nothing was cached.
            var result = new CacheAdditionResult<TMeta>();

            var size = dataToCache.Stream.Length;
            // Checked before taking the lock using the stream's Length, so files that could never
            // fit skip the attempt bookkeeping entirely.
            if (size > _sizeLimitInBytes)
            {
                Log.Debug("Not adding file '" + key + "' to the cache: File size exceeds max cache size of "
                          + GetSizeWithRelevantUnits(_sizeLimitInBytes));
                return result;
            }

            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);

            // This one timestamp is used for the attempt record, the in-progress mark and the new
            // item's creation time.
            var currentTimeUtc = DateTime.UtcNow;
            try
            {
                if (!ValidateIfItemShouldBeAdded(key, currentTimeUtc))
                    return result;

                var isMemoryStarved = CheckSystemHasMemoryStarvation();
                // Example: limit 500 MB and small-files budget 100 MB while starved means a 150 MB
                // file is refused below even though it passed the first size check.
                var correctedMaxCacheSizeBytes = isMemoryStarved ? _minSmallFilesCacheSizeInBytes : _sizeLimitInBytes;

                if (size > correctedMaxCacheSizeBytes)
                {
                    Log.Debug("Not adding file '" + key + "' to the cache: File size exceeds max cache size of "
                              + GetSizeWithRelevantUnits(correctedMaxCacheSizeBytes));
                    // Validation has already marked this key as in progress, so the mark must be
                    // cleared or later attempts would be refused.
                    _itemsBeingAdded.TryRemove(key, out _);
                    return result;
                }

                //Should we evict to make space for the new item
                var shouldEvict = _currentCacheSizeInBytes + size > correctedMaxCacheSizeBytes;
                if (shouldEvict)
                {
                    // Returns with the semaphore held again, so the finally below still releases
                    // it exactly once.
                    await EvictItemsAsync(key, size, correctedMaxCacheSizeBytes).ConfigureAwait(false);
                }

                //Since the lock is released while evicting, validate that there is still enough space for the file
                if (shouldEvict && !ValidatePostEviction(key, size, correctedMaxCacheSizeBytes))
                {
                    _itemsBeingAdded.TryRemove(key, out _);
                    return result;
                }

                //All good, add the item to the cache
                var cacheItem = await AddItemToCacheAsync(key, dataToCache, size, currentTimeUtc).ConfigureAwait(false);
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
        /// Checks if the item should be added to the cache
        /// </summary>
        private bool ValidateIfItemShouldBeAdded(string key, DateTime currentTimeUtc)
        {
            // Rechecked under the lock because another add may have finished between the caller's
            // TryGet and now.
            if (_cache.TryGetValue(key, out _))
            {
                Log.Debug($"Not adding file '{key}' to the cache: A different thread has already added the same file to the cache");
                return false;
            }

            var hasAttempted = _attemptsToAddItems.TryGetValue(key, out var lastAttempt);
            // Recorded on every call, so a refused request still starts or refreshes the window
            // for the next one.
            _attemptsToAddItems.AddOrUpdate(key, currentTimeUtc, (k, v) => currentTimeUtc);

            // Example: a first request is only recorded; a second 40 minutes later passes, while
            // one 90 minutes later is refused and becomes the new first attempt.
            if (!hasAttempted || currentTimeUtc - lastAttempt > _validMultiCacheAttemptTimeWindow)
            {
                Log.Debug($"Not adding file '{key}' to the cache: At least 2 attempts are needed to cache a file within a time period of {_validMultiCacheAttemptTimeWindow.TotalHours} hour(s)");
                return false;
            }

            //If already some thread is adding the same item, don't continue.
            if (_itemsBeingAdded.TryGetValue(key, out var addingTime) && currentTimeUtc >= addingTime)
            {
                Log.Debug($"Not adding file '{key}' to the cache: Another thread is already adding the file to the cache");
                return false;
            }

            // Marks the key as in progress; the add paths clear the mark when the add finishes,
            // fails or is refused after this point.
            _itemsBeingAdded.AddOrUpdate(key, _ => currentTimeUtc, (k, v) => currentTimeUtc);
            return true;
        }

        /// <summary>
        /// Evicts enough items from the cache to make space for the new item.
        /// </summary>
        private async Task EvictItemsAsync(string key, long sizeToEvict, long maxCacheSize)
        {
            Log.Debug($"Evicting files from the cache to make space for file '{key}' using policy {EvictionPolicy.ToString()}...");
            // Candidates come from a snapshot of the values taken while the lock is held; the
            // ordering and TakeWhile are deferred and run as the loop below enumerates them.
            var itemsToClear = SelectItemsToEvict(_cache.Values, _currentCacheSizeInBytes, sizeToEvict, maxCacheSize);
            // Releases the lock taken by TryAddToCacheAsync so other readers and writers can
            // proceed between single removals.
            _cacheModificationSemaphore.Release();
            foreach (var itemToClear in itemsToClear)
            {
                await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
                // Another thread may have removed the item while the lock was free, in which case
                // nothing is subtracted.
                if (!_cache.TryGetValue(itemToClear.Key, out var cachedItem))
                {
                    Log.Debug($"File '{itemToClear.Key}' has already been evicted from the cache");
                    _cacheModificationSemaphore.Release();
                    continue;
                }

                _cache.TryRemove(cachedItem.Key, out _);
                Interlocked.Add(ref _currentCacheSizeInBytes, -1 * cachedItem.Size);
                Log.Debug($"Evicted file '{cachedItem.Key}' from the cache. Freed: {GetSizeWithRelevantUnits(cachedItem.Size)}. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");

                // Dispose the item as it is a no longer relevant version of the object
                cachedItem.DisposeExpirationTimer();
                _cacheModificationSemaphore.Release();
            }

            Log.Debug($"Finished evicting files from the cache to make space for file '{key}'");

            // Retakes the lock so the caller's finally block releases a semaphore it actually
            // holds.
            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Post eviction, checks if there is enough space for the file
        /// </summary>
        private bool ValidatePostEviction(string key, long size, long maxCacheSizeBytes)
        {
            // Compares against the total as it stands now, which other adds may have raised while
            // eviction had the lock released.
            if (_currentCacheSizeInBytes + size > maxCacheSizeBytes)
            {
                Log.Debug($"Not adding file '{key}' to the cache: " +
                          $"A different thread has added a file to the cache that occupies the space that was cleared for the current file");
                return false;
            }

            return true;
        }

        private bool CheckSystemHasMemoryStarvation()
        {
            if (_minFreeSystemMemoryInBytes == 0) return false;
            // Available memory below the threshold switches the caller to the smaller budget.
            return PerformanceInfo.GetPhysicalAvailableMemoryInBytes() < _minFreeSystemMemoryInBytes;
        }

        private async Task<CacheItem<TMeta>> AddItemToCacheAsync(string key, CachedData<TMeta> dataToCache, long size, DateTime currentTimeUtc)
        {
            //Reserve space
            Interlocked.Add(ref _currentCacheSizeInBytes, size);
            Log.Debug($"Reserved space for file '{key}' in the cache. File size: {GetSizeWithRelevantUnits(size)}. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
            // Released for the slow read; TryAddToCacheAsync expects the lock to be held again
            // when this method returns or throws.
            _cacheModificationSemaphore.Release();

            //Get the data from the data stream
            byte[] streamData;
            try
            {
                streamData = await GetDataFromStreamAsync(dataToCache.Stream).ConfigureAwait(false);
            }
            catch
            {
                // Retakes the lock before undoing the reservation and the in-progress mark,
                // keeping the caller's single release balanced.
                await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
                Interlocked.Add(ref _currentCacheSizeInBytes, -1 * size);
                _itemsBeingAdded.TryRemove(key, out _);
                throw;
            }

            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
            //Add the item to the cache
            var cacheItem = new CacheItem<TMeta>(key, streamData, dataToCache.Metadata, size, currentTimeUtc, _slidingExpiration);
            // The handler removes this item from the cache when its sliding expiration fires.
            cacheItem.EvictionEvent += EvictTimerExpired;
            _cache.TryAdd(key, cacheItem);
            Log.Debug($"Finished adding file '{key}' to the cache. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
            _itemsBeingAdded.TryRemove(key, out _);
            return cacheItem;
        }

        private async Task<byte[]> GetDataFromStreamAsync(Stream stream)
        {
            // The source stream is disposed once its bytes are copied out, whether or not the copy
            // succeeds.
            using (stream)
            {
                return await stream.ToArrayAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Removes the item from the cache when the cache item is expired
        /// </summary>
        private async void EvictTimerExpired(object sender, CacheItem<TMeta> e)
        {
            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
            CacheItem<TMeta> cachedItem = null;
            try
            {
                // The reference check keeps a timer from a removed or replaced item from evicting
                // a newer item stored under the same key.
                if (_cache.TryGetValue(e.Key, out cachedItem) && ReferenceEquals(cachedItem, e))
                {
                    // This important to prevent readers with a half removed item
                    Interlocked.Add(ref _currentCacheSizeInBytes, -1 * e.Size);
                    _cache.TryRemove(e.Key, out _);
                    Log.Debug($"Automatically evicted file '{e.Key}' from the cache. Freed: " +
                                     $"{GetSizeWithRelevantUnits(e.Size)}. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
                    e.DisposeExpirationTimer();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to dispose a cached item: {cachedItem?.Metadata?.ToString() ?? ""}", ex);
            }
            finally
            {
                _cacheModificationSemaphore.Release();
            }
        }
        #endregion

        #region Clear cache

        /// <summary>
        /// Removes everything from the file cache
        /// </summary>
        public async Task ClearAsync()
        {
            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // Keys are copied to a list first; a key that disappears before its TryRemove is
                // skipped.
                foreach (var key in _cache.Keys.ToList())
                {
                    if (!_cache.TryRemove(key, out var removedItem)) continue;

                    // This important to prevent readers with a half removed item
                    Interlocked.Add(ref _currentCacheSizeInBytes, -1 * removedItem.Size);
                    Log.Debug($"Evicted file '{removedItem.Key}' from the cache. Freed: " +
                              $"{GetSizeWithRelevantUnits(removedItem.Size)}. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
                    removedItem.DisposeExpirationTimer();
                }
            }
            finally
            {
                _cacheModificationSemaphore.Release();
            }
        }

        #endregion

        private static string GetSizeWithRelevantUnits(long sizeInBytes)
        {
            // Example: 1536 bytes gives 1.5 KB and 3,000,000 bytes gives 2.9 MB; the thresholds
            // are 1024, 1024 squared and 1024 cubed.
            if (sizeInBytes < 1024) return $"{sizeInBytes} B";
            if (sizeInBytes < 1048576) return $"{Math.Round(sizeInBytes / 1024.0, 1)} KB";
            if (sizeInBytes < 1073741824) return $"{Math.Round(sizeInBytes / 1048576.0, 1)} MB";
            return $"{Math.Round(sizeInBytes / 1073741824.0, 1)} GB";
        }

        private IEnumerable<CacheItem<TMeta>> SelectItemsToEvict(IEnumerable<CacheItem<TMeta>> cacheItems, long currentCacheSize, long sizeNeeded, long maxCacheSize)
        {
            long currentSum = 0;
            // Bytes to free beyond the current headroom. Example: budget 100, in use 90 and 30
            // needed gives 30 - (100 - 90) = 20.
            var sizeToClear = sizeNeeded - (maxCacheSize - currentCacheSize);

            var orderedItems = cacheItems;

            // An unrecognized value behaves like LeastRecentlyUsed after logging a warning.
            switch (EvictionPolicy)
            {
                case FileCacheEvictionPolicy.SmallestFilesFirst:
                    orderedItems = orderedItems.OrderBy(i => i.Size);
                    break;
                case FileCacheEvictionPolicy.LeastRecentlyUsed:
                    orderedItems = orderedItems.OrderBy(i => i.LastAccessedUtc);
                    break;
                default:
                    Log.Warn($"Unrecognized policy {EvictionPolicy}. Fallback to {nameof(FileCacheEvictionPolicy.LeastRecentlyUsed)}");
                    orderedItems = orderedItems.OrderBy(i => i.LastAccessedUtc);
                    break;
            }

            // Takes items in order until their total reaches sizeToClear, including the item that
            // crosses it. Example: sizes 5, 8, 10, 12 with 20 to clear take 5, 8 and 10 (total 23)
            // and stop before 12.
            return orderedItems.TakeWhile(i =>
            {
                if (currentSum >= sizeToClear)
                {
                    return false;
                }

                currentSum += i.Size;
                return true;
            });
        }
    }

    /// <summary>
    /// Non-generic variant whose metadata type is string; both constructors pass their arguments
    /// straight to the generic ones.
    /// </summary>
    public class FileCache : FileCache<string>, IFileCache
    {
        public FileCache(bool enableFileCaching, long sizeLimitInBytes, long minSmallFilesCacheSizeInBytes, long minFreeSystemMemoryInBytes, FileCacheEvictionPolicy evictionPolicy, double slidingExpirationInHours = 3.0, bool enablePeriodicGC = true)
            : base(enableFileCaching, sizeLimitInBytes, minSmallFilesCacheSizeInBytes, minFreeSystemMemoryInBytes, evictionPolicy, slidingExpirationInHours, enablePeriodicGC)
        {
        }

        public FileCache(bool enableFileCaching, long sizeLimitInBytes, long minSmallFilesCacheSizeInBytes, long minFreeSystemMemoryInBytes, FileCacheEvictionPolicy evictionPolicy, ILogWrapper logWrapper, double slidingExpirationInHours = 3.0, bool enablePeriodicGC = true)
            : base(enableFileCaching, sizeLimitInBytes, minSmallFilesCacheSizeInBytes, minFreeSystemMemoryInBytes, evictionPolicy, logWrapper, slidingExpirationInHours, enablePeriodicGC)
        {
        }
    }
}
