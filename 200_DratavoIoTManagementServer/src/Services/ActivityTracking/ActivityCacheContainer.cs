/*
 * Keeps per-activity tracking state: a container stamped with a random id and UTC creation time
 * that issues increasing integer ids, a value-equality key pairing action and device tracking ids,
 * and a holder mapping device ids to execution and target ids.
 */
using System.Collections.Concurrent;
using Dratavo.IoT.ManagementServer.WebEntities.Request;

namespace Dratavo.IoT.ManagementServer.Services.ActivityTracking;

public record struct ActionPerDeviceResultKey(int ActionTrackingId, int DeviceTrackingId);

internal class ActionTrackingCalbackContainer
{
    public Guid ActivityTrackingId { get; }
    public int AggregatedRunId { get; }

    public int ActionTrackingId { get; }
    public ConcurrentDictionary<int, (int ExecutionId,int TargetId)> DeviceIdToExecutionIdAndTargetIdMapping { get; } = [];

    public ActionTrackingCalbackContainer(Guid activityTrackingId, int actionTrackingId, int aggregatedRunId)
    {
        ActivityTrackingId = activityTrackingId;
        ActionTrackingId = actionTrackingId;
        AggregatedRunId = aggregatedRunId;
    }
}

public class ActivityCacheContainer
{
    private int idCounter = 0;


    public Guid ActivityId { get; }
    public int NextId
    {
        // Each read atomically advances the counter, so concurrent callers get distinct values:
        // first read gives 1, the next 2.
        get { return Interlocked.Increment(ref idCounter); }
    }
    public DateTimeOffset CreatedAt { get; }

    public ActivityCacheContainer()
    {
        ActivityId = Guid.NewGuid();
        CreatedAt = DateTimeOffset.UtcNow;
    }
}
