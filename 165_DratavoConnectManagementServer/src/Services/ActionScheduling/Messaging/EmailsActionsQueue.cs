/*
 * Email-sending queue built on the shared messaging base. It accepts only sent-email requests,
 * prices work in email workers and sent-email operations, and builds one bucket per new
 * aggregation key. Dequeued buckets go to a handler registered from outside. Each bucket is linked
 * to the base age clock and to a completion callback that routes back to the base, so results are
 * delivered and per-bucket resources released.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.Messaging;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging;

internal class EmailsActionsQueue(IQueuesToolsLocator toolsLocator) : MessagingActionsQueueBase<string, EmailSendActionRequest, EmailsBucket>(toolsLocator)
{
    private static readonly HashSet<RequestTypeIds>
        relatedRequestTypeIds = [

            RequestTypeIds.SentEmail
        ];

    private Func<IEnumerable<EmailsBucket>, Task> handler = default!;

    public override HashSet<RequestTypeIds> RelatedRequestTypeIds => relatedRequestTypeIds;

    public override string QueueId => "EmailsQueue";

    public override ResourceConditionOrigins ResourceConditionOrigin => ResourceConditionOrigins.Emails;

    /// <summary>
    /// Base and worker prices are both one email worker, and the per-bucket price is one sent-email
    /// operation. So the minimum to start a run, base plus per bucket, is one worker and one
    /// operation.
    /// </summary>
    static IResourcesRecord
    processingRequirementPriceBase =
        new ResourcesCollection(
            new ResourcesIdValuePair[] {
                    new(ResourceTypeIds.EmailWorkers, 1)
                }
            ),
    processingRequirementPricePerBucket =
        new ResourcesCollection(
            new ResourcesIdValuePair[] {
                    new(ResourceTypeIds.SentEmailOperations,1)
                }
            ),
    workerPrice =
        new ResourcesCollection(
            new ResourcesIdValuePair[] {
                    new(ResourceTypeIds.EmailWorkers, 1)
                }
            );

    protected override IResourcesRecord ProcessingPriceBase => processingRequirementPriceBase;
    protected override IResourcesRecord ProcessingPricePerBucket => processingRequirementPricePerBucket;
    protected override IResourcesRecord WorkerPrice => workerPrice;

    public override void RegisterHandler(object handler, RequestTypeIds requestTypeId)
    {
        // The object must be a delegate over email buckets, otherwise the cast throws. Until this
        // runs the handler is null, so registration has to come before the first batch is
        // processed.
        this.handler = (Func<IEnumerable<EmailsBucket>, Task>)handler;
    }

    protected override EmailsBucket BuildBucketHandler(string key, EmailSendActionRequest actionRequest)
    {
        var newBucket = new EmailsBucket(actionRequest);
        newBucket.LinkActionScheduler(AgeTracker, EmailBucketProcessedHandlerAsync);
        return newBucket;
    }

    protected override async Task ProcessBuckets(IEnumerable<EmailsBucket> buckets)
    {
        await handler.Invoke(buckets);
    }

    private async Task EmailBucketProcessedHandlerAsync(AggregationBucket<string, EmailSendActionRequest> bucket, Func<int, Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking.ActionResultContext> resultBuilder)
    {
        await BucketProcessedHandlerAsync((EmailsBucket)bucket, resultBuilder);
    }
}
