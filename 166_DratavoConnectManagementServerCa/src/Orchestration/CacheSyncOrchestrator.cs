/*
 * Coordinates a double-buffered refresh across registered cache owners, each supplying a
 * back-buffer sync callback, a lock callback that returns lock handles, and a switch callback.
 * SyncCachesAsync syncs every owner's back buffer and then locks all owners. It then switches
 * their buffers and unlocks in a finally block. Finally it syncs the newly switched back buffers
 * and merges both result sets. Owners are visited in registration order. A failure in sync, lock
 * or switch is logged with the current owner id and rethrown. Failures in unlocking or in event
 * subscribers are only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;

namespace Dratavo.Connect.ManagementServer.Cache.Orchestration;

public class CacheSyncOrchestrator<TItem>: ICachesSyncOrchestrator<TItem>, ICachesExternalSynchronization<TItem>
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Every sync, lock and switch pass walks this list in the order owners were added.
    /// </summary>
    private List<CacheOwnerInfo<TItem>> cachesOwners = new ();

    public event OnAfterSyncToDbDelegate<TItem> OnBackBuffersSynced;
    public event Action OnBackBuffersSwitched;

    /// <summary>
    /// Only appends, so an id registered twice is processed twice in every pass.
    /// </summary>
    public void RegisterCachesOwner(string id, Func<ICachesSyncResults<TItem>, Task> syncBackBuffersAsync, Func<IEnumerable<ICacheLockRef>> lockHandler, Action switchHandler)
    {
        CacheOwnerInfo<TItem> cacheOwner = new(id, syncBackBuffersAsync, lockHandler, switchHandler);
        cachesOwners.Add(cacheOwner);
    }

    /// <summary>
    /// Runs the same sequence for a single owner without an instance. Both sync passes write into
    /// one results object instead of merging two, and no events are raised.
    /// </summary>
    public static async Task<CachesSyncResults<TItem>> SyncCachesAsync(string id, Func<ICachesSyncResults<TItem>, Task> syncBackBuffersAsync, Func<IEnumerable<ICacheLockRef>> lockHandler, Action switchHandler)
    {
        CachesSyncResults<TItem> results = new();

        await syncBackBuffersAsync(results);


        // Starting at null lets the finally block pass null to UnlockCaches when lockHandler
        // throws, and UnlockCaches skips null.
        IEnumerable<ICacheLockRef> cachesLocks = null;
        try
        {
            cachesLocks = lockHandler();
            switchHandler();
        }
        finally
        {
            UnlockCaches(cachesLocks);
        }

        await syncBackBuffersAsync(results);
        return results;
    }

    public async Task<CachesSyncResults<TItem>> SyncCachesAsync()
    {
        // To synchronize cache, we:

        //Sync back buffer.
        //This is important to let maximum operations to finish in parallel to minimize lock time below
        var results = await SyncBackBuffersAsync("synchronize existing back buffer");
        // Subscribers get the first-pass sets before the lock is taken.
        NotifyBackBufferSynced(results);

        // Receives each owner's handles as they are taken, so the finally block can release
        // whatever was collected even if a later owner fails to lock or switch.
        List<ICacheLockRef> locks = new ();
        try
        {
            //Lock all caches to prevent them from switching
            LockCaches(locks);

            // Switch all caches - make back buffers current buffers
            SwitchCaches();
            NotifyBackBufferSwitched();
        }
        finally
        {
            //Unlock buffers
            UnlockCaches(locks);
        }

        //Sync back buffers again (we just switched them!) and apply all the important newly saved data
        //This is a very important step to avoid patching cache with old data 
        var syncResultsSecondPart = await SyncBackBuffersAsync("synchronize just switched back buffer");
        NotifyBackBufferSynced(syncResultsSecondPart);
        
        // Devour removes shared tags from the second-pass object and moves its remaining sets over
        // by reference, so that object must not be used after this call.
        results.Devour(syncResultsSecondPart);

        return results;
    }

    private async Task<CachesSyncResults<TItem>> SyncBackBuffersAsync(string stepId)
    {
        // Tracks the owner currently being processed, so the error log names the owner whose
        // callback threw.
        string ownerId = "?";
        CachesSyncResults<TItem> results = new();
        try
        {
            foreach (var cacheOwner in cachesOwners)
            {
                ownerId = cacheOwner.Id;
                await cacheOwner.SyncBackBuffersAsync(results);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to {stepId} for {ownerId}", stepId, ownerId);
            throw;
        }
        return results;
    }

    private void LockCaches(List<ICacheLockRef> cachesLocks)
    {
        string ownerId = "?";
        IEnumerable<ICacheLockRef> locks = null;
        try
        {
            foreach (var cacheOwner in cachesOwners)
            {
                ownerId = cacheOwner.Id;
                locks = cacheOwner.LockHandler();
                cachesLocks.AddRange(locks);
            }
        }
        catch (Exception e)
        {
            // Handles already added to cachesLocks are not released here; the caller's finally
            // releases them. A repeated Dispose on a CacheLockRef does nothing.
            Log.Error(e, "Failed to lock {ownerId}", ownerId);
            UnlockCaches(locks);
            throw;
        }
    }

    /// <summary>
    /// One try covers the whole loop, so a Dispose that throws ends it and the remaining handles
    /// are not disposed by this call. The exception is logged as fatal and not rethrown.
    /// </summary>
    private static void UnlockCaches(IEnumerable<ICacheLockRef> cachesLocks) 
    {
        try
        {
            if (cachesLocks is not null)
            {
                foreach (var cacheLock in cachesLocks)
                {
                    cacheLock.Dispose();
                }
            }
        }
        catch (Exception e)
        {
            Log.Fatal(e, "Failed to unlock a cache");
        }
    }

    private void SwitchCaches()
    {
        string ownerId = "?";
        try
        {
            foreach (var cacheOwner in cachesOwners)
            {
                ownerId = cacheOwner.Id;
                cacheOwner.SwitchHandler();
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to switch {ownerId}", ownerId);
            throw;
        }
    }

    /// <summary>
    /// GetResultHashSet creates empty sets for missing tags, so subscribers always receive two
    /// non-null sets; these are the live sets inside syncResult. Subscriber exceptions are logged
    /// and swallowed, so they cannot abort the sync.
    /// </summary>
    private void NotifyBackBufferSynced(CachesSyncResults<TItem> syncResult)
    {
        try
        {
            var devicesSetFromDb = syncResult.GetResultHashSet(CacheContentTagId.ModifiedDevices);
            var devicesSetUserModified = syncResult.GetResultHashSet(CacheContentTagId.UserModifiedDevices);
            OnBackBuffersSynced?.Invoke(devicesSetFromDb, devicesSetUserModified);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to notify, back buffer is synchronized");
        }
    }

    private void NotifyBackBufferSwitched()
    {
        try
        {
            OnBackBuffersSwitched?.Invoke();
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to notify about buffers switched");
        }
    }
}
