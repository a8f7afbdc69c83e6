/*
 * Scheduler queue for messaging actions that collects requests into buckets and hands batches of
 * buckets to a subclass sender when resources allow. Requests without an aggregation key become
 * single-item buckets in a plain FIFO queue. Keyed requests go to a key-based aggregation queue,
 * whose buckets count as ready once their age reaches the aggregation delay. Peek works out how
 * many buckets of each kind the available resources cover, then asks for resources, throttles with
 * a timer, or returns a probe whose callback is Dequeue. Dequeue charges one worker price plus a
 * per-bucket price; the per-bucket share is released as each bucket finishes and the worker price
 * when the batch ends.
 */
using System.Diagnostics;
using System.Reflection;
using Serilog;
using Dratavo.IoT.Common.Diagnostics;
using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.IoT.ManagementServer.Services.ResourceManagement;
using ILogger = Serilog.ILogger;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling.Messaging;

internal abstract class MessagingActionsQueueBase<TKey, TBucketItem, TBucket> : SchedulerQueueBase
    where TBucketItem : class, IAggregatedActionRequest<TKey>
    where TBucket : AggregationBucket<TKey, TBucketItem>
{
    /// <summary>
    /// Started at construction; subclasses pass it to every bucket they build through
    /// LinkActionScheduler.
    /// </summary>
    protected Stopwatch AgeTracker { get; private set; } = Stopwatch.StartNew();
    /// <summary>
    /// Used before Configure runs and whenever the config gives no AggregationDelayMs.
    /// </summary>
    private const int DefaultAggregationDelayMs = 2000;
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    private BucketBasedQueueThreadNotSafe<TKey, TBucketItem, TBucket> aggregationQueue;
    private Queue<TBucket> queue;
    private ThrottlerTimeBased throttler;

    /// <summary>
    /// Open telemetry span for the current throttling period; it is non-null only between
    /// StartThrottlingTracking and CompleteThrottlingTracking.
    /// </summary>
    private Dratavo.IoT.Telemetry.ITelemetryStopwatch ThrottlingTrackerObj;

    private int aggregationDelayMs = DefaultAggregationDelayMs;
    /// <summary>
    /// Base price plus one bucket's price, set by Configure; Peek relies on it when resources are
    /// short, so Configure must run first.
    /// </summary>
    private IResourcesRecord MinimalResourcesToStart;

    public MessagingActionsQueueBase(IQueuesToolsLocator toolsLocator) : base(toolsLocator)
    {
        aggregationQueue = new BucketBasedQueueThreadNotSafe<TKey, TBucketItem, TBucket>(BuildBucketHandler);
        queue = new Queue<TBucket>();
        // When a started delay expires, the throttler calls ThrottlerTimerExpiredHandler, which
        // wakes the workers so Peek is tried again.
        throttler = new ThrottlerTimeBased(ThrottlerTimerExpiredHandler);
    }

    protected abstract IResourcesRecord ProcessingPriceBase { get; }
    protected abstract IResourcesRecord ProcessingPricePerBucket { get; }
    protected abstract IResourcesRecord WorkerPrice { get; }

    protected abstract TBucket BuildBucketHandler(TKey key, TBucketItem actionRequest);
    protected abstract Task ProcessBuckets(IEnumerable<TBucket> buckets);

    public override void Configure(ActionSchedulerQueueConfig config)
    {
        aggregationDelayMs = config.AggregationDelayMs ?? DefaultAggregationDelayMs;

        aggregationQueue.Configure(config.AggregationBucketLimit);

        // For the Slack queue this comes to one pending-send unit plus one worker unit, the least
        // needed to process a single bucket.
        var minimalResourcesToStart = new ResourcesCollection(ProcessingPriceBase);
        minimalResourcesToStart.Add(ProcessingPricePerBucket);

        MinimalResourcesToStart = minimalResourcesToStart;
    }

    public override IPreProcessingResult PreProcess(ActionRequestBase actionRequest)
    {
        var aggregatedActionRequest = actionRequest as TBucketItem;

        // A request that is not of the bucket item type, or that this queue cannot process, is
        // rejected.
        if (aggregatedActionRequest == null || !CanProcess(actionRequest))
        {
            return new AggregatedPreProcessingResult<TKey, TBucketItem>(this, false, default, null);
        }

        // Nothing is enqueued here; the result carries EnqueueMessageAsync as the step that stores
        // the accepted request.
        return new AggregatedPreProcessingResult<TKey, TBucketItem>(this, true, aggregatedActionRequest, EnqueueMessageAsync);
    }

    private async Task EnqueueMessageAsync(TBucketItem actionRequest)
    {
        var key = actionRequest.AggregationKey;

        // no aggregation
        if (key == null)
        {
            ToolsLocator.TeleHub?.CountNotAggregated(this);

            // An unkeyed request can be sent at once, so any running aggregation delay is
            // cancelled; its bucket is built with the null key.
            throttler.CancelActiveDelay();
            queue.Enqueue(BuildBucketHandler(key, actionRequest));
        }
        else if (aggregationQueue.Enqueue(key, actionRequest))
        {
            ToolsLocator.TeleHub?.CountNotAggregated(this);
        }
        else
        {
            ToolsLocator.TeleHub?.CountAggregated(this);
        }
    }

    public override IPeekProbe Peek(IResourcesState initialResourcesState)
    {
        var queueSize = queue.Count;
        var aggregationQueueItemsCount = aggregationQueue.ItemsCount;

        if (queueSize == 0 && aggregationQueueItemsCount == 0)
        {
            return new PeekProbe<bool>(ResourceConditionOrigin); // nothing to dequeue at all
        }

        if (queueSize == 0 && throttler.DelayInProgress)
        {
            return new PeekProbe<bool>(ResourceConditionOrigin); // throttling in progress - no need to peek aggregation queue
        }

        // Number of buckets the available resources can pay for, given the base and per-bucket
        // prices.
        var maxUnitsToProcess = ContainersHelper.CalculateMaxPossibleUnitsToProcessCommon(ResourcesCollection.AvailableValuesFrom(initialResourcesState), ProcessingPriceBase, ProcessingPricePerBucket);

        if (maxUnitsToProcess <= 0)
        {
            var resourcesRequestedResourceChecker = MinimalResourcesToStart;
            // With no room for even one bucket, the probe carries a condition that is met once the
            // state covers MinimalResourcesToStart, and AskWorkersToMakeRun is passed to it.
            var resourceCondition = new ResourceCondition(ResourceConditionOrigin, ToolsLocator.QueuesSyncContext.AskWorkersToMakeRun, state => resourcesRequestedResourceChecker.CanBeCoveredBy(state), resourcesRequestedResourceChecker.UsedResourceIds);
            StartThrottlingTracking();
            return new PeekProbe<bool>(ResourceConditionOrigin, resourceCondition);
        }

        // Plain-queue buckets take resource units first and aggregated buckets get what is left.
        // For example, 5 units with 3 plain buckets leaves 2, which is further capped by the
        // aggregation queue's item count.
        var singleItemBucketsToProcess = Math.Min(maxUnitsToProcess, queueSize);
        maxUnitsToProcess -= singleItemBucketsToProcess;
        var multipleItemsBucketsToProcess = 0;
        long waitMs = 0;

        if (maxUnitsToProcess > 0)
        {
            var multipleItemsQueueBucketsToProcess = Math.Min(maxUnitsToProcess, aggregationQueueItemsCount);

            foreach (var bucket in aggregationQueue.BucketsCollection)
            {
                if (multipleItemsQueueBucketsToProcess <= 0)
                {
                    break;
                }

                // The scan stops at the first bucket younger than the delay and records how long
                // it still needs; with a 2000 ms delay and an age of 1500 ms, waitMs is 500.
                if (bucket.AgeMs < aggregationDelayMs)
                {
                    waitMs = aggregationDelayMs - bucket.AgeMs;
                    break;
                }

                multipleItemsQueueBucketsToProcess--;
                multipleItemsBucketsToProcess++;
            }
        }

        var singleItemAvailable = singleItemBucketsToProcess > 0;
        var multipleItemsAvailable = multipleItemsBucketsToProcess > 0;

        // Nothing is ready yet, so the throttler waits waitMs before waking the workers, and the
        // probe carries no container.
        if (!singleItemAvailable && !multipleItemsAvailable)
        {
            throttler.StartDelay((int)waitMs);
            StartThrottlingTracking();

            return new PeekProbe<bool>(ResourceConditionOrigin); // throttle
        }

        // Any ready plain bucket gives normal priority; a batch made only of aggregated buckets
        // uses the aggregation-delay priority.
        var priority = singleItemAvailable
            ? Priorities.Normal
            : Priorities.ActionAggregationDelayPassed;

        CompleteThrottlingTracking();

        // The two counts are handed back to Dequeue, which takes exactly that many buckets from
        // each queue.
        return new AggregatedPeekProbe<ActionQueueContainer>(
            PeekProbeResults.ContainerProvided,
            priority,
            ResourceConditionOrigin,
            null,
            singleItemBucketsToProcess,
            multipleItemsBucketsToProcess,
            Dequeue);
    }

    public override DiagnosticReport GetDiagnosticReport(IResourcesState resourcesState)
    {
        var diagnosticReport = new DiagnosticReport("MessagingActionsQueue_" + QueueId);
        diagnosticReport.Properties["Size"] = queue.Count;

        // Calling Peek here keeps its side effects: it can start a throttling delay and a
        // throttling span.
        var peekProbe = Peek(resourcesState);
        diagnosticReport.InnerReports.Add(DiagnosticReportHelper.BuildForPeekProbe(peekProbe));

        // Lists at most 10 buckets, and only from the plain queue; aggregated buckets are not
        // listed.
        var reportLimit = 10;
        var processedItems = 0;

        foreach (var bucket in queue)
        {
            if (processedItems == reportLimit)
            {
                break;
            }

            var itemReport = new DiagnosticReport($"{processedItems.ToString().PadLeft(2)}_item");
            itemReport.Properties["ItemInfo"] = bucket.ToString();
            diagnosticReport.InnerReports.Add(itemReport);

            processedItems++;
        }

        return diagnosticReport;
    }

    private IDequeueResult Dequeue(int singleItemBucketsToProcess, int multipleItemsBucketsToProcess)
    {
        // Resources are consumed before any bucket leaves a queue: one worker price plus the
        // per-bucket price times the total count. For example, 2 plain and 3 aggregated buckets
        // are charged 5 per-bucket prices.
        ManageResourcesOnWorkerStart(singleItemBucketsToProcess + multipleItemsBucketsToProcess);

        var buckets = new LinkedList<TBucket>();

        if (singleItemBucketsToProcess > 0)
        {
            for (var i = singleItemBucketsToProcess; i > 0; i--)
            {
                ToolsLocator.TeleHub?.ActionDequeued(default, this);
                ToolsLocator.TeleHub?.ItemsDequeued(default, this);

                // Queue.Dequeue throws when the queue is empty, so the counts must not exceed the
                // sizes Peek saw.
                var bucket = queue.Dequeue();
                buckets.AddLast(bucket);
            }
        }

        if (multipleItemsBucketsToProcess > 0)
        {
            for (var i = multipleItemsBucketsToProcess; i > 0; i--)
            {
                ToolsLocator.TeleHub?.ActionDequeued(default, this);
                ToolsLocator.TeleHub?.ItemsDequeued(default, this);

                var bucket = aggregationQueue.Dequeue();
                buckets.AddLast(bucket);
            }
        }

        // Sending happens later, when the result's ProcessAsync calls ProcessDequeuedBucketsAsync.
        return new MessagingDequeueResult<TKey, TBucketItem, TBucket>(buckets, ProcessDequeuedBucketsAsync);
    }

    /// <summary>
    /// If ProcessBuckets throws, every bucket in the batch gets a result carrying the exception
    /// message for each of its units, which also releases each bucket's price; the worker price is
    /// released in all cases.
    /// </summary>
    protected virtual async Task ProcessDequeuedBucketsAsync(MessagingDequeueResult<TKey, TBucketItem, TBucket> dequeueResult)
    {
        var buckets = dequeueResult.Buckets;

        try
        {
            await ProcessBuckets(buckets);
        }
        catch (Exception ex)
        {
            foreach (var bucket in buckets)
            {
                await BucketProcessedHandlerAsync(bucket, _ => new ActionResultContext(false, true, _, ex.Message));
            }
        }
        finally
        {
            ManageResourcesOnWorkerFinish();
        }
    }

    /// <summary>
    /// Delivers one result for each normalized unit id of every request that has a callback,
    /// skipping requests without one; the bucket's per-bucket price is released even if a delivery
    /// throws.
    /// </summary>
    protected async Task BucketProcessedHandlerAsync(TBucket bucket, Func<int, ActionResultContext> resultContextBuilder)
    {
        try
        {
            foreach (var actionRequest in bucket.ActionRequests)
            {
                if (actionRequest.Callback == null)
                {
                    continue;
                }

                foreach (var unitId in actionRequest.AssociatedUnitsIdsNormalized)
                {
                    var resultContext = resultContextBuilder(unitId);
                    await ToolsLocator.ActionResultTracker.TryDeliverActionResultAsync(actionRequest.Callback, resultContext);
                }
            }
        }
        finally
        {
            ManageResourcesOnBucketProcessed();
        }
    }

    private void ThrottlerTimerExpiredHandler()
    {
        ToolsLocator.QueuesSyncContext.AskWorkersToMakeRun();
    }

    private void ManageResourcesOnWorkerStart(int bucketsToProcess)
    {
        ResourcesManagementHelper.ConsumeResources(ToolsLocator.ResourceMonitor, WorkerPrice);
        ResourcesManagementHelper.ConsumeResources(ToolsLocator.ResourceMonitor, bucketsToProcess, ProcessingPricePerBucket);
    }

    private void ManageResourcesOnBucketProcessed()
    {
        ResourcesManagementHelper.ReleaseResources(ToolsLocator.ResourceMonitor, ProcessingPricePerBucket);
    }

    private void ManageResourcesOnWorkerFinish()
    {
        ResourcesManagementHelper.ReleaseResources(ToolsLocator.ResourceMonitor, WorkerPrice);
    }

    /// <summary>
    /// Opens at most one span; repeated calls while throttled keep the first span.
    /// </summary>
    protected void StartThrottlingTracking()
    {
        if (ThrottlingTrackerObj != null)
        {
            return;
        }

        ThrottlingTrackerObj = ToolsLocator.TeleHub?.ThrottlingStarted(this);
    }
    
    protected void CompleteThrottlingTracking()
    {
        if (ThrottlingTrackerObj == null)
        {
            return;
        }

        ThrottlingTrackerObj.Dispose();
        ThrottlingTrackerObj = null;
    }
}
