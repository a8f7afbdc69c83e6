/*
 * Buffers cache items in memory and writes them out in batches, using two collections so adds can
 * continue while an older batch is being flushed. AddItem and RemoveItem change MainBuffer under
 * Locker, call the subclass handlers and, when a handler reports a change, update telemetry and
 * the resource tracker. A flush cycle runs in this order: LockBuffer, then
 * SwitchBufferThreadNotSafe to move MainBuffer into BackBuffer, then release of the returned lock
 * reference, then FlushBackBufferAsync, which writes BackBuffer in BatchSize chunks through a
 * supplied delegate, optionally via a scheduler.
 */
using Serilog;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Cache.Orchestration;
using Dratavo.Connect.Telemetry;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Cache;

internal abstract class DoubleBufferedCacheCollection<TCollection, TItem> : IOrchestratorDrivenCache
    where TCollection : class, IEnumerable<TItem>, new()
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    public const int DefaultBatchSize = 1000;

    /// <summary>
    /// Guards MainBuffer for adds, removes, BufferHasItems and the swap; BackBuffer is read and
    /// cleared without it.
    /// </summary>
    protected object Locker = new();
    protected TCollection MainBuffer = new();
    protected TCollection? BackBuffer = null;
    private int BatchSize;

    protected DoubleBufferedCacheCollectionTeleHub? TeleHub { get; private set; }

    protected IResourceTracker? ResourceTracker { get; private set; }

    protected abstract string Name { get; }

    public DoubleBufferedCacheCollection(ITelemetryService telemetryService, IResourceTracker? resourceTracker, int batchSize = DefaultBatchSize)
    {
        TeleHub = telemetryService.GetTelemetryHub<DoubleBufferedCacheCollectionTeleHub>(DoubleBufferedCacheCollectionTeleHub.HubId);
        ResourceTracker = resourceTracker;
        BatchSize = batchSize;
    }

    public void AddItem(TItem newItem)
    {
        lock (Locker)
        {
            AddItemInternal(newItem);
        }
    }

    protected abstract bool AddItemInternalHandler(TItem newItem);

    public void RemoveItem(TItem delItem)
    {
        lock (Locker)
        {
            RemoveItemInternal(delItem);
        }
    }

    protected abstract bool RemoveItemInternalHandler(TItem delItem);

    public bool HasBackBuffer()
    {
        return BackBuffer != null;
    }

    public bool BufferHasItems()
    {
        lock (Locker)
        {
            return MainBuffer.Any();
        }
    }

    /// <summary>
    /// Gives the whole back buffer to resultHandler before any write, then writes it. BackBuffer is
    /// cleared only after every batch finishes, so after an exception it stays set, and the error
    /// is counted, logged as fatal and rethrown.
    /// </summary>
    public async Task FlushBackBufferAsync(Action<IEnumerable<TItem>>? resultHandler = null, Func<IEnumerable<TItem>, Task> dbWriteAsyncFn = null, ICacheSyncScheduler? cacheSyncScheduler = null)
    {
        try
        {
            if (BackBuffer != null)
            {
                resultHandler?.Invoke(BackBuffer);
                await FlushBackBufferAsync(dbWriteAsyncFn, cacheSyncScheduler);
                BackBuffer = null;
            }
        }
        catch (Exception ex)
        {
            TeleHub?.CountFailures();
            Log.Fatal(ex, "Failed to update {Name} cache", Name);
            throw;
        }
    }

    /// <summary>
    /// Enters the monitor and leaves it held; CacheLockRef receives UnlockBuffer, and Monitor.Exit
    /// must run on the same thread that entered.
    /// </summary>
    public CacheLockRef LockBuffer()
    {
        TeleHub?.CountSwitches();
        Monitor.Enter(Locker);
        return new CacheLockRef(UnlockBuffer);
    }

    /// <summary>
    /// Takes no lock itself, so call it only while LockBuffer's lock is held; any BackBuffer that
    /// is still set gets replaced.
    /// </summary>
    public void SwitchBufferThreadNotSafe()
    {
        BackBuffer = MainBuffer;
        MainBuffer = new();
    }

    private void UnlockBuffer()
    {
        Monitor.Exit(Locker);
    }

    protected void AddItemInternal(TItem newItem)
    {
        if (AddItemInternalHandler(newItem))
        {
            TeleHub?.ItemAdded();
            ResourceTracker?.ChangeResource(ResourceTypeIds.Cache, 1);
        }
    }

    protected void RemoveItemInternal(TItem delItem)
    {
        if (RemoveItemInternalHandler(delItem))
        {
            TeleHub?.ItemRemoved(1);
            ResourceTracker?.ChangeResource(ResourceTypeIds.Cache, -1);
        }
    }

    private async Task FlushBackBufferAsync(Func<IEnumerable<TItem>, Task> flusher, ICacheSyncScheduler? scheduler)
    {
        if (BackBuffer == null || !BackBuffer.Any())
        {
            return;
        }

        // With the default size of 1000, a back buffer of 2500 items gives batches of 1000, 1000
        // and 500.
        var slices = BackBuffer.Chunk(BatchSize);

        foreach (var batch in slices)
        {
            if (scheduler == null)
            {
                await FlushAsync(flusher, batch);
                continue;
            }

            await scheduler.ScheduleCacheFlushingAsync(async () => await FlushAsync(flusher, batch));
        }
    }

    private async Task FlushAsync(Func<IEnumerable<TItem>, Task> flusher, TItem[] batch)
    {
        // The counters drop before the write runs, so they fall even when the flusher throws.
        TeleHub?.ItemRemoved(batch.Length);
        ResourceTracker?.ChangeResource(ResourceTypeIds.Cache, -1 * batch.Length);
        using var syncTimeTracker = TeleHub?.StartDbSync();
        await flusher(batch);
    }
}
