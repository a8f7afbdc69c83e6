/*
 * Schedules aggregatable messaging requests under resource limits. Requests without an aggregation
 * key go into a plain queue of single-item buckets, and keyed requests go into an aggregation
 * queue that groups them into buckets. Peek works out from available resources how many buckets of
 * each kind a run can take, prefers single-item ones, and holds back aggregated buckets younger
 * than the aggregation delay. It returns a probe whose Dequeue callback reserves resources and
 * pulls the buckets. Worker resources are released after the batch, and per-bucket resources as
 * each bucket reports completion. Configure must run before Peek because it sets the start
 * threshold.
 */
using Serilog;

using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using Dratavo.Connect.Telemetry;

using System.Diagnostics;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging;

internal abstract class MessagingActionsQueueBase<TKey, TBucketItem, TBucket> : SchedulerQueueBase where TBucketItem : class, IAggregatedActionRequest<TKey>
    where TBucket : AggregationBucket<TKey, TBucketItem>
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    private const int DefaultAggregationDelayMs = 2000;

    /// <summary>
    /// Holds keyed requests grouped into buckets that are created through BuildBucketHandler.
    /// </summary>
    private BucketBasedQueueThreadNotSafe<TKey, TBucketItem, TBucket> aggregationQueue;
    /// <summary>
    /// Holds single-item buckets for requests without an aggregation key; Peek offers these before
    /// aggregated buckets.
    /// </summary>
    private Queue<TBucket> queue;
    private int aggregationDelayMs = DefaultAggregationDelayMs;

    /// <summary>
    /// When its delay expires, this timer asks workers to run again. While the delay runs, Peek
    /// reports nothing unless single-item buckets are waiting.
    /// </summary>
    private ThrottlerTimeBased throttler;

    /// <summary>
    /// This is the open throttling telemetry measurement, or null when none is running; start and
    /// complete keep at most one open.
    /// </summary>
    private ITelemetryStopwatch? ThrottlingTrackerObj = null!;

    private IResourcesRecord MinimalResourcesToStart = null!;

    /// <summary>
    /// This clock starts at construction, and subclasses pass it to every bucket they build.
    /// </summary>
    protected Stopwatch AgeTracker { get; private set; } = Stopwatch.StartNew();

    public MessagingActionsQueueBase(IQueuesToolsLocator toolsLocator) : base(toolsLocator)
    {
        aggregationQueue = new BucketBasedQueueThreadNotSafe<TKey, TBucketItem, TBucket>(BuildBucketHandler);
        queue = new Queue<TBucket>();
        throttler = new ThrottlerTimeBased(ThrottlerTimerExpiredHandler);
    }


    protected abstract IResourcesRecord ProcessingPriceBase { get; }
    protected abstract IResourcesRecord ProcessingPricePerBucket { get; }
    protected abstract IResourcesRecord WorkerPrice { get; }

    public override void Configure(ActionSchedulerQueueConfig config)
    {
        // A missing delay falls back to 2000 ms.
        aggregationDelayMs = config.AggregationDelayMs ?? DefaultAggregationDelayMs;
        aggregationQueue.Configure(config.AggregationBucketLimit);

        // The start threshold is the base price plus one per-bucket price, which is enough for a
        // single bucket; Peek reports it when no bucket fits.
        ResourcesCollection minimalResourcesToStart = new(ProcessingPriceBase);
        minimalResourcesToStart.Add(ProcessingPricePerBucket);
        MinimalResourcesToStart = minimalResourcesToStart;
    }

    protected abstract TBucket BuildBucketHandler(TKey key, TBucketItem actionRequest);

    public override IPreProcessingResult PreProcess(ActionRequestBase actionRequest)
    {
        var requestItem = actionRequest as TBucketItem;

        // Only a request of the bucket item type that also passes CanProcess is accepted, so the
        // item is never null here.
        if (requestItem is not null && CanProcess(actionRequest))
        {
            // The queue itself and EnqueueMessageAsync travel with the result, so the request is
            // stored only when the caller later runs EnqueueAsync.
            return new AggregatedPreProcessingResult<TKey, TBucketItem>(
                this,
                true,
                requestItem!,
                EnqueueMessageAsync
            );
        }
        else
        {
            return new AggregatedPreProcessingResult<TKey, TBucketItem>(
                this,
                false,
                default!,
                null!
            );
        }
    }

    private async Task EnqueueMessageAsync(TBucketItem actionRequest)
    {
        var key = actionRequest.AggregationKey;

        // Requests without a key skip aggregation: any running aggregation delay is cancelled, and
        // a one-request bucket is built directly.
        if (key is null)
        {
            ToolsLocator.TeleHub?.CountNotAggregated(this);

            throttler.CancelActiveDelay();
            queue.Enqueue(BuildBucketHandler(key, actionRequest));
            return;
        }

        // A true result from Enqueue is counted as not aggregated, and a false result as
        // aggregated.
        var wasAdded = aggregationQueue.Enqueue(key, actionRequest);

        if (wasAdded)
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
        var finalSingleItemBucketsQueueLength = queue.Count;


        var finalAggregatedQueueLength = aggregationQueue.ItemsCount;

        // There is nothing to offer when both queues are empty, or when only aggregated buckets
        // remain and the aggregation delay is still running.
        if (finalSingleItemBucketsQueueLength == 0 && finalAggregatedQueueLength == 0
            ||
            finalSingleItemBucketsQueueLength == 0 && throttler.DelayInProgress)
        {
            return new PeekProbe<bool>(
                ResourceConditionOrigin
            );
        }

        var availableResources = ResourcesCollection.AvailableValuesFrom(initialResourcesState);

        // Bucket capacity comes from the available resources, measured against the base price and
        // the per-bucket price.
        var maxQueueTreatmentSize = ContainersHelper.CalculateMaxPossibleUnitsToProcessCommon(availableResources, ProcessingPriceBase, ProcessingPricePerBucket);

        // When no bucket fits, the probe names the start threshold as the condition to wait for,
        // with AskWorkersToMakeRun as its callback, and throttling time starts being measured.
        if (maxQueueTreatmentSize <= 0)
        {
            var resourcesToStart = MinimalResourcesToStart;

            var requiredResources =
                new ResourceCondition(
                    ResourceConditionOrigin,
                    ToolsLocator.QueuesSyncContext.AskWorkersToMakeRun,
                    i => resourcesToStart.CanBeCoveredBy(i),
                    resourcesToStart.UsedResourceIds
                );

            StartThrottlingTracking();
            return new PeekProbe<bool>(ResourceConditionOrigin, requiredResources);
        }

        // we should process multiple types of buckets then - single item and aggregated actions. So all the detalization
        int multipleItemsBucketsToProcess = 0;

        // Single-item buckets take capacity first. With capacity 5 and 3 such buckets, all 3 are
        // taken and 2 slots remain for aggregated buckets.
        var potentialSingleItemBucketsQueueSize = Math.Min(maxQueueTreatmentSize, finalSingleItemBucketsQueueLength);

        maxQueueTreatmentSize -= potentialSingleItemBucketsQueueSize;

        long newAggregationDelay = 0;
        if (maxQueueTreatmentSize > 0)
        {
            var bucketLimit = Math.Min(maxQueueTreatmentSize, finalAggregatedQueueLength);

            // Buckets are counted in collection order until capacity runs out or a bucket younger
            // than the delay is met. That bucket stops the walk and records its remaining wait: a
            // delay of 2000 ms and an age of 500 ms give 1500 ms.
            foreach (var bucket in aggregationQueue.BucketsCollection)
            {
                if (bucketLimit <= 0)
                {
                    break;
                }

                if (bucket.AgeMs < aggregationDelayMs)
                {
                    newAggregationDelay = aggregationDelayMs - bucket.AgeMs;
                    break;
                }
                
                bucketLimit--;
                multipleItemsBucketsToProcess++;
            }
        }

        var hasItemsToProcess = potentialSingleItemBucketsQueueSize > 0;
        var hasAggregatedItemsToProcess = multipleItemsBucketsToProcess > 0;

        // Nothing is taken when the walk stopped before counting any bucket; if it stopped on a
        // young bucket, newAggregationDelay holds that bucket's remaining wait.
        if (!hasItemsToProcess && !hasAggregatedItemsToProcess)
        {
            // even if we have something in the queues - we may be still waiting for delay
            // to expire. Get a pause - so we will be scheduled upon timer expiration too
            // use here needing amount of milliseconds the bucket should wait to hit the limit
            throttler.StartDelay((int)newAggregationDelay);

            StartThrottlingTracking();
            return new PeekProbe<bool>(ResourceConditionOrigin);
        }

        // Priority is Medium whenever single-item buckets are offered and Low when only aggregated
        // ones are; offering work ends any throttling measurement.
        var priority = hasItemsToProcess ? Priorities.Medium : Priorities.Low;
        CompleteThrottlingTracking();

        // Dequeue is handed over as the callback, together with the single-item and aggregated
        // counts sized above.
        return new AggregatedPeekProbe<ActionQueueContainer>(
            PeekProbeResults.ContainerProvided,
            priority,
            ResourceConditionOrigin,
            null,
            potentialSingleItemBucketsQueueSize,
            multipleItemsBucketsToProcess,
            Dequeue
        );
    }

    public override DiagnosticReport GetDiagnosticReport(IResourcesState resourcesState)
    {
        var report = new DiagnosticReport($"MessagingActionsQueue_{QueueId}")
        {
            Properties =
            {
                ["Size"] = queue.Count
            }
        };

        // This calls Peek, so building a report can also start the throttler delay or throttling
        // tracking.
        var peekProbe = Peek(resourcesState);
        report.InnerReports.Add(DiagnosticReportHelper.BuildForPeekProbe(peekProbe));

        var n = 0;
        // Only the first ten single-item buckets are listed; aggregated buckets are left out.
        foreach (var item in queue)
        {
            if (n == 10)
            {
                break;
            }

            var aggregatedItemReport = new DiagnosticReport($"{n.ToString().PadLeft(2)}_item")
            {
                Properties =
                {
                    ["ItemInfo"] = item.ToString()
                }
            };
            report.InnerReports.Add(aggregatedItemReport);

            ++n;
        }

        return report;
    }

    private IDequeueResult Dequeue(int singleItemBucketsToProcess, int multipleItemsBucketsToProcess)
    {
        // Resources are reserved before any bucket is removed: one worker price, plus the
        // per-bucket price times the total count. For example, 2 single and 3 aggregated buckets
        // reserve five per-bucket prices.
        ManageResourcesOnWorkerStart(singleItemBucketsToProcess + multipleItemsBucketsToProcess);

        LinkedList<TBucket> buckets = new();
        if (singleItemBucketsToProcess > 0)
        {
            // single buckets are not aggregated, so they have 1 action in it
            for (var i = singleItemBucketsToProcess; i > 0; i--)
            {
                ToolsLocator.TeleHub?.ActionDequeued(null, this);
                ToolsLocator.TeleHub?.ItemsDequeued(null, this);
                buckets.AddLast(queue.Dequeue());
            }
        }

        if (multipleItemsBucketsToProcess > 0)
        {
            for (var i = multipleItemsBucketsToProcess; i > 0; i--)
            {
                ToolsLocator.TeleHub?.ActionDequeued(null, this);
                ToolsLocator.TeleHub?.ItemsDequeued(null, this);
                // Aggregated buckets are appended after the single-item ones, so the handler
                // receives them in that order.
                buckets.AddLast(aggregationQueue.Dequeue());
            }
        }

        return new MessagingDequeueResult<TKey, TBucketItem, TBucket>(buckets, ProcessDequeuedBucketsAsync);
    }

    protected virtual async Task ProcessDequeuedBucketsAsync(MessagingDequeueResult<TKey, TBucketItem, TBucket> dequeueResult)
    {
        var buckets = dequeueResult.Buckets;

        // If the subclass handler throws, every bucket in the batch gets a result for each unit id
        // carrying the exception message, which also releases that bucket's per-bucket price. The
        // worker price is released in every case.
        try
        {
            await ProcessBuckets(buckets);
        }
        catch (Exception e)
        {
            foreach (var bucket in buckets)
            {
                await BucketProcessedHandlerAsync(bucket, id =>
                {
                    return new ActionResultContext(false, true, id, e.Message, null);
                });
            }

            return;
        }
        finally
        {
            ManageResourcesOnWorkerFinish();
        }
    }

    protected abstract Task ProcessBuckets(IEnumerable<TBucket> buckets);

    /// <summary>
    /// For each request that has a callback, this delivers one result per associated unit id. It
    /// then releases one per-bucket price even if delivery fails, so reservations from Dequeue stay
    /// balanced only if each bucket passes through here once.
    /// </summary>
    protected async Task BucketProcessedHandlerAsync(TBucket bucket, Func<int, ActionResultContext> resultContextBuilder)
    {
        try
        {

            foreach (var actionRequest in bucket.ActionRequests)
            {
                if (actionRequest.Callback is not null)
                {
                    foreach (var id in actionRequest.AssociatedUnitsIdsNormalized)
                    {
                        var actionResultContext = resultContextBuilder(id);

                        await ToolsLocator.ActionResultTracker.TryDeliverActionResultAsync(actionRequest.Callback, actionResultContext);
                    }
                }
            }
        }
        finally
        {
            ManageResourcesOnBucketProcessed();
        }


        // There should be a single ResourcesRelease for the entire bucket - as aggregation considered an optimization. If this action gives us 10x more performance -
        // we shouldn't count it as a single action anymore and to have a relative values
    }

    /// <summary>
    /// Once the aggregation delay ends, this asks workers through the shared sync context to run
    /// again, so the queue can be peeked with older buckets.
    /// </summary>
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

    protected void StartThrottlingTracking()
    {
        // Starting twice keeps the first measurement; without telemetry the field stays null and
        // nothing is tracked.
        if (ThrottlingTrackerObj is null)
        {
            ThrottlingTrackerObj = ToolsLocator.TeleHub?.ThrottlingStarted(this);
        }
    }

    protected void CompleteThrottlingTracking()
    {
        if (ThrottlingTrackerObj is not null)
        {
            ThrottlingTrackerObj.Dispose();
            ThrottlingTrackerObj = null;
        }
    }
}
