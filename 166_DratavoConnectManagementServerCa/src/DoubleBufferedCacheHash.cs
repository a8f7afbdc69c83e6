/*
 * Set-backed cache. HashSet.Add and Remove return false for a duplicate or a missing item, so the
 * counters change only when the set really changes.
 */
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Cache;

internal class DoubleBufferedCacheHash<T> : DoubleBufferedCacheCollection<HashSet<T>, T>
{
    private string name;

    protected override string Name => name;

    public DoubleBufferedCacheHash(string name, ITelemetryService telemetryService, IResourceTracker? resourceTracker, int batchSize = DefaultBatchSize)
        : base(telemetryService, resourceTracker, batchSize)
    {
        this.name = name;
    }

    protected override bool AddItemInternalHandler(T newItem)
    {
        return MainBuffer.Add(newItem);
    }

    protected override bool RemoveItemInternalHandler(T delItem)
    {
        return MainBuffer.Remove(delItem);
    }

    public void UnionWith(IEnumerable<T> items)
    {
        lock (Locker)
        {
            // The count is read under Locker, so no concurrent add can fall between the before and
            // after counts.
            int existing = MainBuffer.Count;
            MainBuffer.UnionWith(items);
            // Counts only new items. With 10 items, a union of 5 items of which 2 are already
            // present leaves 13, so 3 is added.
            var addedCount = MainBuffer.Count - existing;
            TeleHub?.ChangeItemsCount(addedCount);
            ResourceTracker?.ChangeResource(ResourceTypeIds.Cache, addedCount);
        }
    }
}
