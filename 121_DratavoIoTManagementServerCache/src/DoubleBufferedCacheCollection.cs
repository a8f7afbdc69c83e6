/*
 * Collects pending items in a main buffer under a lock and writes them out in batches through a
 * flusher supplied by the caller. FlushAsync first retries any back buffer left by an earlier
 * failed flush. It then swaps the main buffer into the back buffer, so new items can keep arriving
 * during the write, and flushes that. A back buffer is cleared only after all its batches succeed;
 * on failure it is kept for the next call and the exception is rethrown. Subclasses report through
 * the two handler methods whether an add or remove changed the collection, and that drives the
 * telemetry and resource counts.
 */
using Dratavo.IoT.Common.ResourceManagement;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Cache;

internal abstract class DoubleBufferedCacheCollection<TCollection, TItem> where TCollection : class, IEnumerable<TItem>, new()
{
  public const int DefaultBatchSize = 1000;

  protected abstract string Name { get; }

  protected TCollection BackBuffer;

  protected DoubleBufferedCacheCollectionTeleHub TeleHub { get; private set; }

  protected IResourceTracker ResourceTracker { get; private set; }

  /// <summary>
  /// Guards MainBuffer and the swap; BackBuffer is read and written outside it.
  /// </summary>
  protected object Locker = new object();

  protected TCollection MainBuffer = new TCollection();

  private int BatchSize;

  public DoubleBufferedCacheCollection(ITelemetryService telemetryService, IResourceTracker resourceTracker, int batchSize = DefaultBatchSize)
  {
    TeleHub = telemetryService.GetTelemetryHub<DoubleBufferedCacheCollectionTeleHub>("DoubleBufferedCache");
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

  public void RemoveItem(TItem delItem)
  {
    lock (Locker)
    {
      RemoveItemInternal(delItem);
    }
  }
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

  public async Task<List<TItem>> FlushAsync(Func<IEnumerable<TItem>, Task> flusher, ILogWrapper log, ICacheSyncScheduler scheduler)
  {
    List<TItem> flushed = new List<TItem>();
    try
    {
      if (BackBuffer != null)
      {
        // Items are collected before flushing, so on success the returned list holds everything
        // written from both buffers.
        flushed.AddRange(BackBuffer); // We want to keep the items to update the Device LastConnectedHost
      }
      
      await FlushBackBufferAsync(flusher, scheduler);

      // Not reached if a batch throws, so the leftover back buffer is retried first on the next
      // call.
      BackBuffer = null;
    }
    catch (Exception ex)
    {
      TeleHub?.CountFailures();
      log.Fatal($"Failed to update {Name} cache (existing back buffer)", ex);
      throw;
    }

    // Swapping under Locker lets AddItem keep filling a fresh main buffer while the old one is
    // written.
    SwitchBuffers();

    try
    {
      if (BackBuffer != null)
      {
        flushed.AddRange(BackBuffer);
      }

      await FlushBackBufferAsync(flusher, scheduler);

      BackBuffer = null;
    }
    catch (Exception ex)
    {
      TeleHub?.CountFailures();
      log.Fatal($"Failed to update {Name} cache (just switched back buffer)", ex);
      throw;
    }

    return flushed;
  }

  private void SwitchBuffers()
  {
    TeleHub?.CountSwitches();

    lock (Locker)
    {
      BackBuffer = MainBuffer;
      MainBuffer = new TCollection();
    }
  }

  private async Task FlushBackBufferAsync(Func<IEnumerable<TItem>, Task> flusher, ICacheSyncScheduler scheduler)
  {
    if (BackBuffer == null || !BackBuffer.Any())
    {
      return;
    }

    // Example: 2500 items with the default batch size give batches of 1000, 1000 and 500, written
    // in that order.
    IEnumerable<TItem[]> batches = BackBuffer.Chunk(BatchSize);

    foreach(var batch in batches)
    {
      if (scheduler != null)
      {
        // With a scheduler, each batch is handed to it, and the next batch waits until that call
        // completes.
        await scheduler.ScheduleCacheFlushingAsync(async () =>
        {
          await FlushAsync(flusher, batch);
        });
      }
      else
      {
        await FlushAsync(flusher, batch);
      }
    }
  }

  private async Task FlushAsync(Func<IEnumerable<TItem>, Task> flusher, TItem[] batch)
  {
    // Counts drop when the batch is handed over, before the flusher runs.
    TeleHub?.ItemRemoved(batch.Length);
    ResourceTracker?.ChangeResource(ResourceTypeIds.CacheRecords, -1 * batch.Length);
    using ITelemetryStopwatch syncTimeTracker = TeleHub?.StartDbSync();
    await flusher(batch);
  }

  protected void AddItemInternal(TItem newItem)
  {
    // Counts change only when the subclass reports that the item was actually added.
    if (AddItemInternalHandler(newItem))
    {
      TeleHub?.ItemAdded();
      ResourceTracker?.ChangeResource(ResourceTypeIds.CacheRecords, 1);
    }
  }

  protected void RemoveItemInternal(TItem delItem)
  {
    if (RemoveItemInternalHandler(delItem))
    {
      TeleHub?.ItemRemoved();
      ResourceTracker?.ChangeResource(ResourceTypeIds.CacheRecords, -1);
    }
    
  }

  protected abstract bool AddItemInternalHandler(TItem newItem);

  protected abstract bool RemoveItemInternalHandler(TItem delItem);

}
