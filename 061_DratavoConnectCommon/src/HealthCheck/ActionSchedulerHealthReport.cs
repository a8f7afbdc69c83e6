/*
 * Property bags with no logic that together describe a snapshot of the action scheduler. The root
 * holds total capacity, a config string, a queues layer and a workers pool. The queues layer nests
 * a main priority queue and a set of per-resource priority queues. Queued, probed and running
 * items are all described by PriorityQueueItemHealthReport. Collection and object properties stay
 * null until a producer assigns them.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.Common.HealthCheck
{

    public class ActionSchedulerHealthReport
    {
        public long TotalAvailableCapacity { get; set; }

        public string Config { get; set; }

        public QueuesLayerHealthReport Queues { get; set; }

        public WorkersPoolHealthReport Workers { get; set; }
    }

    public class ActionSimpleQueueHealthReport
    {
        public PriorityQueueHealthReport MainQueueHealthReport { get; set; }

        public ResourceBasedQueuesSetHealthReport ResourceBasedQueueReport { get; set; }
    }

    /// <summary>
    /// Describes one priority queue: its total item count, its sub-queues and the item currently on
    /// top.
    /// </summary>
    public class PriorityQueueHealthReport
    {
        public int TotalItemsCount { get; set; }

        /// <summary>
        /// Keyed by string; each value holds one sub-queue's item count and its listed top items.
        /// </summary>
        public Dictionary<string, PrioritySubQueueHealthReport> PriorityQueues { get; set; }

        /// <summary>
        /// Tells a reader whether a top item exists, which ItemOnTop alone does not show while it
        /// is unset.
        /// </summary>
        public bool ItemOnTopExists { get; set; }

        public string ItemOnTopPriority { get; set; }

        public PriorityQueueItemHealthReport ItemOnTop { get; set; }
    }

    /// <summary>
    /// One item description shared by queues, probe results and running workers. Nullable fields
    /// let a producer leave out values that do not apply to an item.
    /// </summary>
    public class PriorityQueueItemHealthReport
    {
        public string ItemName { get; set; }

        public string Priority { get; set; }

        public uint? TrackingId { get; set; }

        public List<int> AssociatedIds { get; set; }

        public uint? CallbackId { get; set; }

        public long? RequiredGeneralCapacity { get; set; }

        public string AssociatedResourceId { get; set; }

        public int? RequiredResourceCapacity { get; set; }

        public string ContainerState { get; set; }

        public string FailureDescription { get; set; }
    }

    public class PrioritySubQueueHealthReport
    {
        public int ItemsCount { get; set; }

        public List<PriorityQueueItemHealthReport> TopItems { get; set; }
    }

    public class QueuesLayerHealthReport
    {
        public int FailedActionContainersCount { get; set; }

        public int ContainerExpirationMs { get; set; }

        public ActionSimpleQueueHealthReport Queues { get; set; }
    }

    /// <summary>
    /// Groups per-resource queues with the round-robin start index, probe outcome and
    /// certificate-generation counts for the set.
    /// </summary>
    public class ResourceBasedQueuesSetHealthReport
    {
        public int ResourcesCount { get; set; }

        public int RoundRobinStartIndex { get; set; }

        public string ProbeResult { get; set; }

        public PriorityQueueItemHealthReport ProbeResultItemInfo { get; set; }

        public int CertificateGenerationsInProgress { get; set; }

        public int CertificateGenerationsThreshold { get; set; }

        /// <summary>
        /// One entry per string key, each with that resource's capacity settings and its own
        /// underlying priority queue.
        /// </summary>
        public Dictionary<string, ResourceBasedQueuesResourceHealthReport> PerResourceReport { get; set; }
    }


    /// <summary>
    /// Capacity flags and limits for one resource, alongside the queue that holds its items.
    /// </summary>
    public class ResourceBasedQueuesResourceHealthReport
    {
        public bool LongOperstions { get; set; }

        public bool IgnoreGeneralCapacity { get; set; }

        public int ThresholdCapacity { get; set; }

        public int AvailableCapacity { get; set; }

        public int MinSplitThreshold { get; set; }

        public PriorityQueueHealthReport UnderlyingPriorityQueue { get; set; }
    }

    /// <summary>
    /// Captures CurrentTime in the same report, so each job's StartTime can be compared against it.
    /// </summary>
    public class WorkersPoolHealthReport
    {
        public DateTimeOffset CurrentTime { get; set; }

        /// <summary>
        /// Running jobs keyed by int, each with its start time and the item it is working on.
        /// </summary>
        public Dictionary<int, WorkersPoolJobHealthReport> ActiveJobs { get; set; }
    }

    public class WorkersPoolJobHealthReport
    {
        public DateTimeOffset StartTime { get; set; }

        public PriorityQueueItemHealthReport WorkerItem { get; set; }
    }
}
