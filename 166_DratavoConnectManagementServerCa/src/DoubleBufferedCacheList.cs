/*
 * List-backed cache. Every add reports a change, so duplicates are stored and counted each time. A
 * remove drops the first equal item and reports false when there is none.
 */
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Cache;

internal class DoubleBufferedCacheList<T> : DoubleBufferedCacheCollection<List<T>, T>
{
    private string name;

    protected override string Name => name;

    public DoubleBufferedCacheList(string name, ITelemetryService telemetryService, IResourceTracker? resourceTracker, int batchSize = DefaultBatchSize)
        : base(telemetryService, resourceTracker, batchSize)
    {
        this.name = name;
    }

    protected override bool AddItemInternalHandler(T newItem)
    {
        MainBuffer.Add(newItem);
        return true;
    }

    protected override bool RemoveItemInternalHandler(T delItem)
    {
        return MainBuffer.Remove(delItem);
    }
}
