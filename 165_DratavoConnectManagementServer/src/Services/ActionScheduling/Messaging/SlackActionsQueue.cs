/*
 * Slack-message queue built on the shared messaging base. It accepts only sent-Slack-message
 * requests, prices work in Slack workers and sent-message operations, and builds one bucket per
 * new aggregation key. Dequeued buckets go to a handler registered from outside. Each bucket is
 * linked to the base age clock and to a completion callback that routes back to the base, so
 * results are delivered and per-bucket resources released.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.Messaging;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging;

internal class SlackActionsQueue(IQueuesToolsLocator toolsLocator) : MessagingActionsQueueBase<string, SlackSendActionRequest, SlackBucket>(toolsLocator)
{
    private static readonly HashSet<RequestTypeIds>
        relatedRequestTypeIds = [

            RequestTypeIds.SentSlackMessage
        ];

    private Func<IEnumerable<SlackBucket>, Task> handler = default!;

    public override HashSet<RequestTypeIds> RelatedRequestTypeIds => relatedRequestTypeIds;

    public override string QueueId => "SlackMessagesQueue";

    public override ResourceConditionOrigins ResourceConditionOrigin => ResourceConditionOrigins.SlackMessages;

    /// <summary>
    /// Base and worker prices are both one Slack worker, and the per-bucket price is one
    /// sent-Slack-message operation. So the minimum to start a run, base plus per bucket, is one
    /// worker and one operation.
    /// </summary>
    static IResourcesRecord
    processingRequirementPriceBase =
        new ResourcesCollection(
            new ResourcesIdValuePair[] {
                    new(ResourceTypeIds.SlackWorkers, 1)
                }
            ),
    processingRequirementPricePerBucket =
        new ResourcesCollection(
            new ResourcesIdValuePair[] {
                    new(ResourceTypeIds.SentSlackMessageOperations,1)
                }
            ),
    workerPrice =
        new ResourcesCollection(
            new ResourcesIdValuePair[] {
                    new(ResourceTypeIds.SlackWorkers, 1)
                }
            );

    protected override IResourcesRecord ProcessingPriceBase => processingRequirementPriceBase;
    protected override IResourcesRecord ProcessingPricePerBucket => processingRequirementPricePerBucket;
    protected override IResourcesRecord WorkerPrice => workerPrice;

    public override void RegisterHandler(object handler, RequestTypeIds requestTypeId)
    {
        // The object must be a delegate over Slack buckets, otherwise the cast throws. Until this
        // runs the handler is null, so registration has to come before the first batch is
        // processed.
        this.handler = (Func<IEnumerable<SlackBucket>, Task>)handler;
    }

    protected override SlackBucket BuildBucketHandler(string key, SlackSendActionRequest actionRequest)
    {
        var newBucket = new SlackBucket(actionRequest);
        newBucket.LinkActionScheduler(AgeTracker, SlackBucketProcessedHandlerAsync);
        return newBucket;
    }

    protected override async Task ProcessBuckets(IEnumerable<SlackBucket> buckets)
    {
        await handler.Invoke(buckets);
    }

    private async Task SlackBucketProcessedHandlerAsync(AggregationBucket<string, SlackSendActionRequest> bucket, Func<int, Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking.ActionResultContext> resultBuilder)
    {
        await BucketProcessedHandlerAsync((SlackBucket)bucket, resultBuilder);
    }
}
