/*
 * Holds cached activity containers by activity id in a concurrent dictionary. Add overwrites any
 * entry with the same id. The optional telemetry hub is told of each add, and of each removal that
 * actually found an entry.
 */
using System;
using System.Collections.Concurrent;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking;

public class TrackingCache(ActivityTrackingTelemetryHub teleHub)
{
    private ConcurrentDictionary<Guid, ActivityCacheContainer> activities = new();
    public void Add(ActivityCacheContainer activityContainer)
    {
        teleHub?.ActivityCached();
        activities[activityContainer.ActivityId] = activityContainer;
    }

    public bool TryGet(Guid activityId, out ActivityCacheContainer activity) =>
        activities.TryGetValue(activityId, out activity);

    public void Forget(Guid activityId)
    {
        if (activities.TryRemove(activityId, out _))
        {
            teleHub?.ActivityCacheCleared();
        }
    }
}
