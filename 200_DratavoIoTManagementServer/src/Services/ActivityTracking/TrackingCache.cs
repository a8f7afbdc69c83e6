using System;
using System.Collections.Concurrent;

namespace Dratavo.IoT.ManagementServer.Services.ActivityTracking
{
    /// <summary>
    /// Result of registering an activity for a rule evaluation.
    /// </summary>
    public struct RuleRegistrationResult
    {
        /// <summary>
        /// The activity context for the registered rule.
        /// </summary>
        public IActivityContext ActivityContext { get; set; }

        /// <summary>
        /// The aggregated run ID for this rule evaluation.
        /// </summary>
        public int AggregatedRunId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuleRegistrationResult"/> struct.
        /// </summary>
        /// <param name="activityContext">The activity context.</param>
        /// <param name="aggregatedRunId">The aggregated run ID.</param>
        public RuleRegistrationResult(IActivityContext activityContext, int aggregatedRunId)
        {
            ActivityContext = activityContext;
            AggregatedRunId = aggregatedRunId;
        }
    }

    /// <summary>
    /// This is the activity tracking cache. It keeps activity state in memory storage,
    /// keyed by activity id.
    /// </summary>
    public class TrackingCache
    {
        private ActivityTrackingTelemetryHub teleHub;
        /// <summary>
        /// Concurrent dictionary lets Add, TryGet and Forget run from several threads without extra
        /// locking.
        /// </summary>
        private ConcurrentDictionary<Guid, ActivityCacheContainer> activities = new ConcurrentDictionary<Guid, ActivityCacheContainer>();
        public TrackingCache(ActivityTrackingTelemetryHub teleHub)
        {
            this.teleHub = teleHub;
        }

        public void Add(ActivityCacheContainer activityContainer)
        {
            // Telemetry counts every call, including one that overwrites an existing id, so the
            // cached count can run above the real number of entries.
            teleHub?.ActivityCached();
            // The indexer replaces any entry already stored under the same id instead of throwing,
            // so the last call for an id wins.
            activities[activityContainer.ActivityId] = activityContainer;
        }

        public bool TryGet(Guid activityId, out ActivityCacheContainer activity)
        {
            return activities.TryGetValue(activityId, out activity);
        }

        public void Forget(Guid activityId)
        {
            // Telemetry is reported only when an entry was actually removed, so forgetting an
            // unknown or already forgotten id is a silent no-op.
            if (activities.TryRemove(activityId, out var _))
            {
                teleHub?.ActivityCacheCleared();
            }
        }
    }
}
