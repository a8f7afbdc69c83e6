/*
 * Keeps stream contents in memory as byte arrays keyed by string, within a byte budget.
 * GetOrAddAsync serves a hit as a new MemoryStream over the stored bytes. On a miss it calls the
 * factory, and caches only when the key was missed twice within an hour, no other addition of that
 * key is marked in progress, the eviction policy frees enough space and enough system memory is
 * free. A single-slot semaphore guards changes, but it is released while items are evicted one by
 * one and while a stream is copied, so space is reserved first and rechecked afterwards. Items
 * also expire through their own sliding timers, and an optional loop forces garbage collection
 * each minute until Stop.
 */
using Dratavo.IoT.NGCommon.Diagnostics;
using Dratavo.IoT.NetStandardCommon.Extensions;
using Dratavo.IoT.NetStandardCommon.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.NGCommon.Caching
{
    public class FileCache : IFileCache
    {
        /// <summary>
        /// Default logger; the constructor taking an ILogWrapper replaces it only after the chained
        /// constructor has run, so the startup message still goes to this default.
        /// </summary>
        private ILogWrapper Log { get; } = GlobalLogManager.CreateLogWrapper<FileCache>();

        /// <summary>
        /// Holds completed items only; keys whose bytes are still being read are tracked in
        /// ItemsBeingAdded. Left null when the cache is constructed disabled.
        /// </summary>
        private readonly ConcurrentDictionary<string, CacheItem> _cache;
        /// <summary>
        /// Keys being read into memory, with the time the addition started; an entry blocks a
        /// second concurrent addition of the same key and is removed when the addition finishes,
        /// fails or is refused after validation.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> ItemsBeingAdded = new ConcurrentDictionary<string, DateTime>();
        /// <summary>
        /// Time of the latest miss per key, used to require a second miss within
        /// _validMultiCacheAttemptTimeWindow before caching; entries are only added or updated,
        /// never removed.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> AttemptsToAddItems = new ConcurrentDictionary<string, DateTime>();
        /// <summary>
        /// Capacity-one lock over cache changes; several private methods release and retake it
        /// mid-operation and must return holding it, because the caller's finally releases it.
        /// </summary>
        private readonly SemaphoreSlim _cacheModificationSemaphore;

        /// <summary>
        /// Sum of stored item sizes plus space reserved by additions still reading their stream;
        /// changed only through Interlocked.Add.
        /// </summary>
        private long _currentCacheSizeInBytes;
        private readonly long _sizeLimitInBytes;
        private readonly TimeSpan _slidingExpiration;
        private readonly TimeSpan _validMultiCacheAttemptTimeWindow;
        /// <summary>
        /// Minimum percent of physical memory that must be free for an addition to go ahead.
        /// </summary>
        private readonly double _availableSystemMemoryThresholdPercent;
        /// <summary>
        /// Volatile because the background loop reads it while Stop sets it from another thread.
        /// </summary>
        private volatile bool _isStopped;
        private readonly CancellationTokenSource _periodicGCCancellationTokenSource;

        public bool IsEnabled { get; }

        private FileCacheEvictionPolicy EvictionPolicy { get; }

        public FileCache(
            bool enableFileCaching,
            long sizeLimitInBytes,
            FileCacheEvictionPolicy evictionPolicy,
            ILogWrapper logWrapper,
            double slidingExpirationInHours = 3,
            double availableSystemMemoryThresholdPercent = 10,
            bool enablePeriodicGC = true
            ) : this(enableFileCaching, sizeLimitInBytes, evictionPolicy, slidingExpirationInHours, availableSystemMemoryThresholdPercent, enablePeriodicGC)
        {
            Log = logWrapper;
        }

        public FileCache(
            bool enableFileCaching,
            long sizeLimitInBytes,
            FileCacheEvictionPolicy evictionPolicy,
            double slidingExpirationInHours = 3,
            double availableSystemMemoryThresholdPercent = 10,
            bool enablePeriodicGC = true
        )
        {
            IsEnabled = enableFileCaching;
            // When disabled, every field below stays at its default and no collection loop starts.
            if (!IsEnabled)
            {
                return;
            }

            EvictionPolicy = evictionPolicy;
            _cache = new ConcurrentDictionary<string, CacheItem>();
            _cacheModificationSemaphore = new SemaphoreSlim(1, 1);
            _currentCacheSizeInBytes = 0;
            _sizeLimitInBytes = sizeLimitInBytes;
            _slidingExpiration = TimeSpan.FromHours(slidingExpirationInHours);

            _validMultiCacheAttemptTimeWindow = TimeSpan.FromHours(1);

            _availableSystemMemoryThresholdPercent = availableSystemMemoryThresholdPercent;
            _isStopped = false;
            if (enablePeriodicGC)
            {
                _periodicGCCancellationTokenSource = new CancellationTokenSource();
                // Fire-and-forget; the loop swallows its own exceptions and ends once Stop sets
                // _isStopped.
                _ = Task.Run(async () => await PeriodicGarbageCollection().ConfigureAwait(false));
            }

            Log.Debug($"Initialized cache. Max cache size: {GetSizeWithRelevantUnits(_sizeLimitInBytes)}");
        }

        /// <summary>
        /// Forces a full garbage collection every intervalMs, 60 s by default. Cancelling the delay
        /// throws, the empty catch absorbs it, and the loop then sees _isStopped and exits.
        /// </summary>
        private async Task PeriodicGarbageCollection(int intervalMs = 60_000)
        {
            Log.Debug($"FS cache periodic garbage collection started, running every {intervalMs / 1000.00}s");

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

        /// <summary>
        /// Ends the collection loop only; stored items stay until ClearAsync removes them.
        /// </summary>
        public void Stop()
        {
            _isStopped = true;
            _periodicGCCancellationTokenSource?.Cancel();
            _periodicGCCancellationTokenSource?.Dispose();
        }

        /// <summary>
        /// A hit refreshes the item's sliding timer and LastAccessedUtc, which LeastRecentlyUsed
        /// sorts by. MemoryStream wraps the stored array without copying, and each caller gets its
        /// own position.
        /// </summary>
        public async Task<Stream> GetOrAddAsync(string key, Func<Task<Stream>> addStreamFactory)
        {
            if (_cache.TryGetValue(key, out CacheItem existingItem))
            {
                Log.Debug($"Retrieved file '{key}' from the cache");
                existingItem.ResetSlidingExpirationTimer();
                existingItem.LastAccessedUtc = DateTime.UtcNow;
                return new MemoryStream(existingItem.Value);
            }

            try
            {
                Log.Debug($"Attempting to cache file '{key}'...");
                var stream = await addStreamFactory().ConfigureAwait(false);
                var result = await TryAddToCacheAsync(key, stream).ConfigureAwait(false);
                Log.Debug($"Finished attempting to cache file '{key}'");
                // After a successful add the factory's stream has been read and disposed, so the
                // caller gets a stream over the cached bytes; when caching is refused, the
                // original stream is returned unread.
                return result.Success ? new MemoryStream(result.Value) : stream;
            }
            catch (Exception ex)
            {
                Log.Error("Exception when retrieving data stream or when adding data to the cache", ex);
            }

            return null;
        }

        /// <summary>
        /// Files larger than the whole budget are refused before the lock is taken, since no
        /// eviction could make room. dataStream.Length needs a stream that knows its length;
        /// otherwise the exception reaches GetOrAddAsync's catch.
        /// </summary>
        private async Task<CacheAdditionResult> TryAddToCacheAsync(string key, Stream dataStream)
        {
            var result = new CacheAdditionResult();
            var size = dataStream.Length;
            if (size > _sizeLimitInBytes)
            {
                Log.Debug($"Not adding file '{key}' to the cache: File size exceeds max cache size of {GetSizeWithRelevantUnits(_sizeLimitInBytes)}");
                return result;
            }

            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
            DateTime currentTimeUtc = DateTime.UtcNow;
            try
            {
                if (!ValidateIfItemShouldBeAdded(key, currentTimeUtc))
                {
                    return result;
                }

                // Example: limit 100 MB, 90 MB stored, 20 MB file: 110 exceeds 100, so eviction
                // must free at least 10 MB.
                var shouldEvict = _currentCacheSizeInBytes + size > _sizeLimitInBytes;
                if (shouldEvict)
                {
                    // Eviction releases the semaphore between items, so other threads can reserve
                    // space meanwhile; ValidatePostEviction rechecks afterwards.
                    await EvictItemsAsync(key, size).ConfigureAwait(false);
                }
                // Both refusals come after ValidateIfItemShouldBeAdded set the in-progress marker,
                // so the marker is removed before returning.
                if ((shouldEvict && !ValidatePostEviction(key, size)) || !ValidateSystemMemoryConstraint(key))
                {
                    ItemsBeingAdded.TryRemove(key, out _);
                    return result;
                }

                // Returns holding the semaphore again, ready for the finally below.
                var value = await AddItemToCacheAsync(key, dataStream, size, currentTimeUtc).ConfigureAwait(false);
                result.Success = true;
                result.Value = value;
                return result;
            }
            finally
            {
                _cacheModificationSemaphore.Release();
            }
        }

        /// <summary>
        /// Runs under the semaphore. The first miss only records its time and refuses; a miss
        /// within one hour of the previous one passes. Example: misses at 0 and 40 min cache on the
        /// second; misses at 0 and 90 min refuse both.
        /// </summary>
        private bool ValidateIfItemShouldBeAdded(string key, DateTime currentTimeUtc)
        {
            if (_cache.TryGetValue(key, out _))
            {
                Log.Debug($"Not adding file '{key}' to the cache: A different thread has already added the same file to the cache");
                return false;
            }

            bool attemptedToAddFileBefore = AttemptsToAddItems.TryGetValue(key, out var lastAttemptDate);
            // The time is recorded even when the check below refuses, so each miss restarts the
            // one-hour window.
            AttemptsToAddItems.AddOrUpdate(key, currentTimeUtc, (string k, DateTime v) => currentTimeUtc);
            if (!attemptedToAddFileBefore || currentTimeUtc - lastAttemptDate > _validMultiCacheAttemptTimeWindow)
            {
                Log.Debug($"Not adding file '{key}' to the cache: At least 2 attempts are needed to cache a file within a time period of {_validMultiCacheAttemptTimeWindow.TotalHours} hour(s)");
                return false;
            }

            // The stored value is the start time, so an existing marker from an earlier moment
            // refuses the addition.
            if (ItemsBeingAdded.TryGetValue(key, out var itemBeingAddedExpiration) && currentTimeUtc >= itemBeingAddedExpiration)
            {
                Log.Debug($"Not adding file '{key}' to the cache: Another thread is already adding the file to the cache");
                return false;
            }

            ItemsBeingAdded.AddOrUpdate(key, _ => currentTimeUtc, (string k, DateTime v) => currentTimeUtc);
            return true;
        }

        /// <summary>
        /// Entered and left holding the semaphore. Victims are chosen once, then removed one at a
        /// time with the lock retaken per item; items already gone by then are skipped.
        /// </summary>
        private async Task EvictItemsAsync(string key, long sizeToEvict)
        {
            Log.Debug($"Evicting files from the cache to make space for file '{key}' using policy {EvictionPolicy.ToString()}...");
            // The returned sequence is lazy: sorting and selection run when the foreach starts,
            // after the release, over the values snapshot taken here, with sizes fixed at this
            // call.
            var itemsToClear = SelectItemsToEvict(_cache.Values, _currentCacheSizeInBytes, sizeToEvict);
            _cacheModificationSemaphore.Release();
            foreach (var itemToClear in itemsToClear)
            {
                await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
                if (!_cache.TryGetValue(itemToClear.Key, out var mostRecentItem))
                {
                    Log.Debug($"File '{itemToClear.Key}' has already been evicted from the cache");
                    _cacheModificationSemaphore.Release();
                    continue;
                }

                _cache.TryRemove(mostRecentItem.Key, out _);
                Interlocked.Add(ref _currentCacheSizeInBytes, -1 * mostRecentItem.Size);
                Log.Debug($"Evicted file '{mostRecentItem.Key}' from the cache. Freed: {GetSizeWithRelevantUnits(mostRecentItem.Size)}. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
                mostRecentItem.DisposeExpirationTimer();
                _cacheModificationSemaphore.Release();
                mostRecentItem = null;
            }
            Log.Debug($"Finished evicting files from the cache to make space for file '{key}'");
            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
        }

        private bool ValidatePostEviction(string key, long size)
        {
            if (_currentCacheSizeInBytes + size > _sizeLimitInBytes)
            {
                Log.Debug($"Not adding file '{key}' to the cache: A different thread has added a file to the cache that occupies the space that was cleared for the current file");
                return false;
            }
            return true;
        }

        /// <summary>
        /// With the default threshold of 10, additions stop once PerformanceInfo reports less than
        /// 10% of physical memory free.
        /// </summary>
        private bool ValidateSystemMemoryConstraint(string key)
        {
            var percentageOfMemoryFree = PerformanceInfo.GetPhysicalAvailableMemoryInPercent(1, MidpointRounding.AwayFromZero);
            if (percentageOfMemoryFree < _availableSystemMemoryThresholdPercent)
            {
                Log.Debug($"Not adding file '{key}' to the cache: Current memory load on the system exceeds {100 - _availableSystemMemoryThresholdPercent}%");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called holding the semaphore. Reserves the size first so concurrent additions see the
        /// space as taken, releases the lock while the stream is copied, then retakes it to publish
        /// the item, returning holding it for the caller's finally.
        /// </summary>
        private async Task<byte[]> AddItemToCacheAsync(string key, Stream dataStream, long size, DateTime currentTimeUtc)
        {
            Interlocked.Add(ref _currentCacheSizeInBytes, size);
            Log.Debug($"Reserved space for file '{key}' in the cache. File size: {GetSizeWithRelevantUnits(size)}. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
            _cacheModificationSemaphore.Release();
            byte[] value;
            try
            {
                value = await GetDataFromStreamAsync(dataStream).ConfigureAwait(false);
            }
            catch
            {
                // Taken again for the caller's finally; the reserved space and marker are undone.
                await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
                Interlocked.Add(ref _currentCacheSizeInBytes, -1 * size);
                ItemsBeingAdded.TryRemove(key, out _);
                throw;
            }
            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
            var item = new CacheItem(key, value, size, currentTimeUtc, _slidingExpiration);
            // Expiry of the item's timer calls EvictTimerExpired, which removes the item only if
            // this same instance is still stored.
            item.EvictionEvent += (sender, expiredItem) => EvictTimerExpired(sender, expiredItem);
            _cache.TryAdd(key, item);
            Log.Debug($"Finished adding file '{key}' to the cache. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
            ItemsBeingAdded.TryRemove(key, out _);
            return value;
        }

        /// <summary>
        /// Disposes the source stream after copying it, so the factory's stream cannot be read
        /// again once caching succeeds.
        /// </summary>
        private async Task<byte[]> GetDataFromStreamAsync(Stream stream)
        {
            byte[] value;
            using (stream)
            {
                value = await stream.ToArrayAsync().ConfigureAwait(false);
            }
            return value;
        }

        /// <summary>
        /// An async void event handler. It takes the semaphore and removes the item only if the
        /// stored instance is the one that expired, so an item already evicted, or replaced by a
        /// newer one under the same key, is left alone.
        /// </summary>
        private async void EvictTimerExpired(object sender, CacheItem e)
        {
            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
            if (_cache.TryGetValue(e.Key, out var existingItem) && existingItem == e)
            {
                Interlocked.Add(ref _currentCacheSizeInBytes, -1 * e.Size);
                _cache.TryRemove(e.Key, out _);
                Log.Debug($"Automatically evicted file '{e.Key}' from the cache. Freed: {GetSizeWithRelevantUnits(e.Size)}. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
                e.DisposeExpirationTimer();
            }
            _cacheModificationSemaphore.Release();
        }

        /// <summary>
        /// Removes every stored item under the semaphore and subtracts each size. Space reserved by
        /// additions still copying their streams stays counted, and those items are stored after
        /// the clear.
        /// </summary>
        public async Task ClearAsync()
        {
            await _cacheModificationSemaphore.WaitAsync().ConfigureAwait(false);
            var keys = _cache.Keys.ToList();
            foreach (var key in keys)
            {
                if (!_cache.TryRemove(key, out CacheItem item))
                {
                    continue;
                }

                Interlocked.Add(ref _currentCacheSizeInBytes, -1 * item.Size);
                Log.Debug($"Evicted file '{item.Key}' from the cache. Freed: {GetSizeWithRelevantUnits(item.Size)}. Current cache size: {GetSizeWithRelevantUnits(_currentCacheSizeInBytes)}");
                item.DisposeExpirationTimer();
                item = null;
            }
            _cacheModificationSemaphore.Release();
        }

        /// <summary>
        /// Picks the largest binary unit the size reaches, rounded to one decimal: 1536 bytes gives
        /// 1.5 KB, 1023 gives 1023 B.
        /// </summary>
        private static string GetSizeWithRelevantUnits(long sizeInBytes)
        {
            if (sizeInBytes < Math.Pow(1024, 1))
            {
                return $"{sizeInBytes} B";
            }
            if (sizeInBytes < Math.Pow(1024, 2))
            {
                return $"{Math.Round(sizeInBytes / Math.Pow(1024, 1), 1)} KB";
            }
            if (sizeInBytes < Math.Pow(1024, 3))
            {
                return $"{Math.Round(sizeInBytes / Math.Pow(1024, 2), 1)} MB";
            }

            return $"{Math.Round(sizeInBytes / Math.Pow(1024, 3), 1)} GB";
        }

        private IEnumerable<CacheItem> SelectItemsToEvict(IEnumerable<CacheItem> cacheItems, long currentCacheSize, long sizeNeeded)
        {
            long currentSum = 0;
            // The overshoot past the limit: limit 100, current 90, needed 20 gives 10 to clear.
            var sizeToClear = sizeNeeded - (_sizeLimitInBytes - currentCacheSize);
            IEnumerable<CacheItem> sortedItems = cacheItems;
            switch (EvictionPolicy)
            {
                case FileCacheEvictionPolicy.SmallestFilesFirst:
                    sortedItems = sortedItems.OrderBy(i => i.Size);
                    break;
                case FileCacheEvictionPolicy.LeastRecentlyUsed:
                    sortedItems = sortedItems.OrderBy(i => i.LastAccessedUtc);
                    break;
                default:
                    Log.Warn($"Unrecognized policy {EvictionPolicy}. Fallback to {nameof(FileCacheEvictionPolicy.LeastRecentlyUsed)}");
                    sortedItems = sortedItems.OrderBy(i => i.LastAccessedUtc);
                    break;
            }
            // Items are taken in policy order until their sizes reach sizeToClear, so the last one
            // can overshoot: sizes 4, 5, 8 with 10 to clear take all three (sum 17). The running
            // sum is captured, so only the first enumeration selects correctly.
            return sortedItems.TakeWhile(i =>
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
}
