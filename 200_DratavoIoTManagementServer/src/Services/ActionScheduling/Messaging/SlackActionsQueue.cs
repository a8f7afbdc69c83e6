/*
 * Slack message queue built on the messaging queue base. It handles only Slack send requests,
 * charges one pending-send unit as both base price and worker price plus one Slack worker unit per
 * bucket, and hands dequeued buckets to a handler registered from outside. Each bucket it builds
 * is linked to the shared age stopwatch and to a callback that reuses the base class's result
 * delivery and per-bucket release.
 */
using Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.IoT.ManagementServer.Services.Messaging;
using Dratavo.IoT.ManagementServer.Services.ResourceManagement;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling.Messaging;

internal class SlackActionsQueue : MessagingActionsQueueBase<string, SlackSendActionRequest, SlackBucket>
{
    /// <summary>
    /// Null until RegisterHandler runs; if ProcessBuckets is reached first, the resulting exception
    /// makes the base report a failure for every bucket in the batch.
    /// </summary>
    private Func<IEnumerable<SlackBucket>, Task> handler;

    private static readonly HashSet<RequestTypeIds> relatedRequestTypeIds = new()
    {
        RequestTypeIds.SentSlackMessage
    };

    public override HashSet<RequestTypeIds> RelatedRequestTypeIds => relatedRequestTypeIds;
    private static IResourcesRecord processingRequirementPriceBase = new ResourcesCollection(new ResourcesIdValuePair(Common.ResourceManagement.ResourceTypeIds.SlackPendingSendWebSocketQueue, 1));
    public override string QueueId => "SlackMessagesQueue";
    public override ResourceConditionOrigins ResourceConditionOrigin => ResourceConditionOrigins.SlackMessages;
    protected override IResourcesRecord ProcessingPriceBase => processingRequirementPriceBase;
    private static IResourcesRecord processingRequirementPricePerBucket = new ResourcesCollection(new ResourcesIdValuePair(Common.ResourceManagement.ResourceTypeIds.SlackWorkers, 1));
    protected override IResourcesRecord ProcessingPricePerBucket => processingRequirementPricePerBucket;
    private static IResourcesRecord workerPrice = new ResourcesCollection(new ResourcesIdValuePair(Common.ResourceManagement.ResourceTypeIds.SlackPendingSendWebSocketQueue, 1));
    protected override IResourcesRecord WorkerPrice => workerPrice;

    public SlackActionsQueue(IQueuesToolsLocator toolsLocator) : base(toolsLocator)
    {
    }

    public override void RegisterHandler(object handler, RequestTypeIds requestTypeId)
    {
        // The cast throws InvalidCastException for any other delegate type; requestTypeId is not
        // used.
        this.handler = (Func<IEnumerable<SlackBucket>, Task>)handler;
    }

    protected override SlackBucket BuildBucketHandler(string key, SlackSendActionRequest actionRequest)
    {
        var sendMessageToUsersBucket = new SlackBucket(actionRequest);
        sendMessageToUsersBucket.LinkActionScheduler(AgeTracker, SlackBucketProcessedHandlerAsync);
        return sendMessageToUsersBucket;
    }

    protected override async Task ProcessBuckets(IEnumerable<SlackBucket> buckets)
    {
        await handler(buckets);
    }

    private async Task SlackBucketProcessedHandlerAsync(AggregationBucket<string, SlackSendActionRequest> bucket, Func<int, ActionResultContext> resultBuilder)
    {
        // The cast holds because this queue links this callback only to SlackBucket instances that
        // it builds itself.
        await BucketProcessedHandlerAsync((SlackBucket)bucket, resultBuilder);
    }
}
