/*
 * SMS message queue built on the messaging queue base. It handles only SMS send requests, charges
 * one SMS pending-send unit as both base price and worker price plus one SMS worker unit per
 * bucket, and hands dequeued buckets to a handler registered from outside. Each bucket it builds
 * is linked to the shared age stopwatch and to a callback that reuses the base class's result
 * delivery and per-bucket release.
 */
using System.Reflection;
using Serilog;
using Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.IoT.ManagementServer.Services.Messaging;
using Dratavo.IoT.ManagementServer.Services.ResourceManagement;
using ILogger = Serilog.ILogger;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling.Messaging;

internal class SmsActionsQueue : MessagingActionsQueueBase<string, SmsSendActionRequest, SmsBucket>
{
    /// <summary>
    /// Null until RegisterHandler runs; if ProcessBuckets is reached first, the resulting exception
    /// makes the base report a failure for every bucket in the batch.
    /// </summary>
    private Func<IEnumerable<SmsBucket>, Task> handler;

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    private static readonly HashSet<RequestTypeIds> relatedRequestTypeIds = new()
    {
        RequestTypeIds.SentSmsMessage
    };

    public override HashSet<RequestTypeIds> RelatedRequestTypeIds => relatedRequestTypeIds;
    private static IResourcesRecord processingRequirementPriceBase = new ResourcesCollection(new ResourcesIdValuePair(Common.ResourceManagement.ResourceTypeIds.SmsPendingSendWebSocketQueue, 1));
    public override string QueueId => "SmsMessagesQueue";
    public override ResourceConditionOrigins ResourceConditionOrigin => ResourceConditionOrigins.SlackMessages;
    protected override IResourcesRecord ProcessingPriceBase => processingRequirementPriceBase;
    private static IResourcesRecord processingRequirementPricePerBucket = new ResourcesCollection(new ResourcesIdValuePair(Common.ResourceManagement.ResourceTypeIds.SmsWorkers, 1));
    protected override IResourcesRecord ProcessingPricePerBucket => processingRequirementPricePerBucket;
    private static IResourcesRecord workerPrice = new ResourcesCollection(new ResourcesIdValuePair(Common.ResourceManagement.ResourceTypeIds.SmsPendingSendWebSocketQueue, 1));
    protected override IResourcesRecord WorkerPrice => workerPrice;

    public SmsActionsQueue(IQueuesToolsLocator toolsLocator) : base(toolsLocator)
    {
    }

    public override void RegisterHandler(object handler, RequestTypeIds requestTypeId)
    {
        // The cast throws InvalidCastException for any other delegate type; requestTypeId is not
        // used.
        this.handler = (Func<IEnumerable<SmsBucket>, Task>)handler;
    }

    protected override SmsBucket BuildBucketHandler(string key, SmsSendActionRequest actionRequest)
    {
        var sendMessageToUsersBucket = new SmsBucket(actionRequest);
        // The age stopwatch lets Peek compare this bucket's age with the aggregation delay, and
        // the callback releases one SMS worker unit once the bucket's results are delivered.
        sendMessageToUsersBucket.LinkActionScheduler(AgeTracker, SmsBucketProcessedHandlerAsync);
        return sendMessageToUsersBucket;
    }

    protected override async Task ProcessBuckets(IEnumerable<SmsBucket> buckets)
    {
        await handler(buckets);
    }

    private async Task SmsBucketProcessedHandlerAsync(AggregationBucket<string, SmsSendActionRequest> bucket, Func<int, ActionResultContext> resultBuilder)
    {
        // The cast holds because this queue links this callback only to SmsBucket instances that
        // it builds itself.
        await BucketProcessedHandlerAsync((SmsBucket)bucket, resultBuilder);
    }
}
