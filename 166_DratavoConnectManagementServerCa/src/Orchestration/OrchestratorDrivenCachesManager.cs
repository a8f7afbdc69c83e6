/*
 * Base for a component that owns several double-buffered caches. It registers with an orchestrator
 * under Name, passing its sync, lock and switch members as the three callbacks. Subclasses supply
 * Caches and the back-buffer sync. LockBuffers takes one lock per cache in Caches order and
 * returns them together. SwitchBuffers switches each cache without locking, and the orchestrator
 * calls it between its lock and unlock steps.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;

namespace Dratavo.Connect.ManagementServer.Cache.Orchestration;

public abstract class OrchestratorDrivenCachesManager<TItem> : IOrchestratorDrivenCachesManager<TItem>
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    protected abstract IEnumerable<IOrchestratorDrivenCache> Caches { get; }
    protected abstract string Name { get; }

    protected void RegisterCachesSyncOrchestrator(ICachesSyncOrchestrator<TItem> cacheSyncOrchestrator)
    {
        // Name becomes the owner id used in the orchestrator's error logs.
        cacheSyncOrchestrator.RegisterCachesOwner(Name, SyncBackBufferAsync, LockBuffers, SwitchBuffers);
    }

    protected abstract Task SyncBackBufferAsync(ICachesSyncResults<TItem> syncResults);

    protected IEnumerable<ICacheLockRef> LockBuffers()
    {
        List<ICacheLockRef> locks = new();
        var i = 0;
        try
        {
            foreach (var cache in Caches)
            {
                // Caches is enumerated once per call, so its order decides lock order.
                locks.Add(cache.LockBuffer());
                i++;
            }
        }
        catch (Exception e)
        {
            // y counts successful disposes, so a failing dispose is logged with its position in
            // the list.
            var y = 0;
            foreach (var l in locks)
            {
                try
                {
                    l.Dispose();
                    y++;
                }
                catch (Exception e1)
                {
                    Log.Fatal(e1, "{Name}. Failed to unlock buffer index = {unlockIndex}", Name, y);
                }
            }
            // i is the index of the cache whose LockBuffer threw. For example, a failure on the
            // third cache logs 2 after two locks were released.
            Log.Error(e, "{Name}. Failed to lock buffer index = {lockIndex}", Name, i);
            throw;
        }

        return locks;
    }

    protected void SwitchBuffers()
    {
        var i = 0;
        try
        {
            foreach (var cache in Caches)
            {
                cache.SwitchBufferThreadNotSafe();
                i++;
            }
        }
        catch (Exception e)
        {
            // i is the index of the cache whose switch threw; caches before it stay switched.
            Log.Error(e, "{Name}. Failed to lock buffer index = {index}", Name, i);
            throw;
        }
    }
}
