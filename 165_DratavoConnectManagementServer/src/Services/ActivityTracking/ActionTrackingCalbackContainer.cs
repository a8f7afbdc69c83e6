/*
 * Groups an activity GUID, an action tracking id and an aggregated run id, all fixed at
 * construction. It pairs them with a thread-safe map from device id to an execution id and target
 * id pair that callers can fill concurrently.
 */
using System.Collections.Concurrent;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking
{
    internal class ActionTrackingCalbackContainer
    {
        public Guid ActivityTrackingId
        {
            get;
        }

        public int AggregatedRunId { get; }

        public int ActionTrackingId
        {
            get;
        }

        /// <summary>
        /// [deviceId: (executionId, targetId)]
        /// </summary>
        public ConcurrentDictionary<int, (int executionId, int targetId)> DeviceIdToExecutionIdAndTargetIdMapping { get; } = new ConcurrentDictionary<int, (int executionId, int targetId)>();

        public ActionTrackingCalbackContainer(Guid activityTrackingId, int actionTrackingId, int aggregatedRunId)
        {
            this.ActivityTrackingId = activityTrackingId;
            this.ActionTrackingId = actionTrackingId;
            this.AggregatedRunId = aggregatedRunId;
        }
    }
}
