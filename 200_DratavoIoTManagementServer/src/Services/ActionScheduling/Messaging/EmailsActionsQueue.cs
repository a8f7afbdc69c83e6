/*
 * Aggregates email-send requests by a string key into EmailsBucket instances and hands each batch
 * of buckets to a delegate supplied from outside. Each bucket is linked to the queue's age tracker
 * and to a completion callback, and the callback routes results back to the base class.
 * RegisterHandler must run before ProcessBuckets, because ProcessBuckets invokes the stored
 * delegate directly.
 */
using Dratavo.IoT.Common.ResourceManagement;
using Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.IoT.ManagementServer.Services.Messaging;
using Dratavo.IoT.ManagementServer.Services.ResourceManagement;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling.Messaging;

/// <summary>
///     Represents actions queue focused on the processing of <see cref="RequestTypeIds.SentEmail" /> actions
///     type
/// </summary>
internal class EmailsActionsQueue : MessagingActionsQueueBase<string, EmailSendActionRequest, EmailsBucket>
{
    /// <summary>
    /// Static, so every instance of this queue accepts the same single request type.
    /// </summary>
    private static readonly HashSet<RequestTypeIds> relatedRequestTypeIds = new() { RequestTypeIds.SentEmail };
    private static IResourcesRecord processingRequirementPriceBase = new ResourcesCollection(new ResourcesIdValuePair(ResourceTypeIds.CPU, 1));
    private static IResourcesRecord processingRequirementPricePerBucket = new ResourcesCollection(new ResourcesIdValuePair(ResourceTypeIds.RAM, 1));
    private static IResourcesRecord workerPrice = new ResourcesCollection(new ResourcesIdValuePair(ResourceTypeIds.CPU, 1));

    /// <summary>
    /// Holds null until RegisterHandler is called.
    /// </summary>
    private Func<IEnumerable<EmailsBucket>, Task> handler;

    /// <summary>
    ///     Initializes a new instance of the <see cref="EmailsActionsQueue" /> class.
    /// </summary>
    /// <param name="toolsLocator">Queue tools locator reference</param>
    public EmailsActionsQueue(IQueuesToolsLocator toolsLocator) : base(toolsLocator)
    {
    }

    public override HashSet<RequestTypeIds> RelatedRequestTypeIds => relatedRequestTypeIds;

    public override string QueueId => "EmailsQueue";

    public override ResourceConditionOrigins ResourceConditionOrigin => ResourceConditionOrigins.Emails;

    protected override IResourcesRecord ProcessingPriceBase => processingRequirementPriceBase;

    protected override IResourcesRecord ProcessingPricePerBucket => processingRequirementPricePerBucket;

    protected override IResourcesRecord WorkerPrice => workerPrice;

    public override void RegisterHandler(object? handler, RequestTypeIds requestTypeId)
    {
        // A delegate of any other type makes the cast throw InvalidCastException. The request type
        // is ignored, so each call replaces the previous handler.
        this.handler = (Func<IEnumerable<EmailsBucket>, Task>)handler;
    }

    protected override EmailsBucket BuildBucketHandler(string key, EmailSendActionRequest actionRequest)
    {
        var result = new EmailsBucket(actionRequest);
        // Linking lets the bucket take part in age tracking and report its results through
        // EmailBucketProcessedHandlerAsync.
        result.LinkActionScheduler(AgeTracker, EmailBucketProcessedHandlerAsync);

        return result;
    }

    protected override async Task ProcessBuckets(IEnumerable<EmailsBucket> buckets)
    {
        await handler(buckets);
    }

    private async Task EmailBucketProcessedHandlerAsync(AggregationBucket<string, EmailSendActionRequest> bucket, Func<int, ActionResultContext> resultBuilder)
    {
        // The downcast holds for buckets built by BuildBucketHandler, which creates only
        // EmailsBucket instances.
        await BucketProcessedHandlerAsync((EmailsBucket)bucket, resultBuilder);
    }
}
