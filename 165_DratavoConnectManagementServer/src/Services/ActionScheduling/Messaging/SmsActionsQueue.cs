/*
 * SMS-sending queue built on the generic messaging queue base, keyed by string, which groups
 * SmsSendActionRequest items into SmsBucket aggregates. The base class calls BuildBucketHandler to
 * create each bucket. Each bucket is linked to the base's age tracker and to a completion callback
 * that forwards to BucketProcessedHandlerAsync. When buckets are ready, ProcessBuckets passes them
 * to the single delegate stored by RegisterHandler, so a handler must be registered before any
 * processing. Static resource records give the worker and processing costs to the base class, and
 * SentSmsMessage is the one request type tied to this queue.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading.Tasks;
    using Dratavo.Connect.Common.ResourceManagement;
    using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
    using Dratavo.Connect.ManagementServer.Services.Messaging;
    using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
    using Serilog;

    /// <summary>
    ///     The queue of the incoming action requests.
    /// </summary>
    internal class SmsActionsQueue : MessagingActionsQueueBase<string, SmsSendActionRequest, SmsBucket>
    {
        private static readonly ILogger
            Log = Serilog.Log.ForContext(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One static set shared by every instance and returned as is by RelatedRequestTypeIds.
        /// </summary>
        private static readonly HashSet<RequestTypeIds>
            relatedRequestTypeIds = new HashSet<RequestTypeIds>
            {
                RequestTypeIds.SentSmsMessage
            };

        /// <summary>
        /// Base processing requirement of one SmsWorkers unit, the same resource and amount as
        /// workerPrice.
        /// </summary>
        private static IResourcesRecord processingRequirementPriceBase = new ResourcesCollection(
            new ResourcesIdValuePair(ResourceTypeIds.SmsWorkers, 1));

        /// <summary>
        /// Requirement reported through ProcessingPricePerBucket, one SentSmsMessageOperations
        /// unit.
        /// </summary>
        private static IResourcesRecord processingRequirementPricePerBucket = new ResourcesCollection(
            new ResourcesIdValuePair(ResourceTypeIds.SentSmsMessageOperations, 1));

        private static IResourcesRecord workerPrice = new ResourcesCollection(
            new ResourcesIdValuePair(ResourceTypeIds.SmsWorkers, 1));

        /// <summary>
        /// Set only by RegisterHandler. Until then it is null, and ProcessBuckets would throw a
        /// NullReferenceException.
        /// </summary>
        private Func<IEnumerable<SmsBucket>, Task> handler;

        public override HashSet<RequestTypeIds> RelatedRequestTypeIds
        {
            get { return relatedRequestTypeIds; }
        }

        /// <inheritdoc />
        public override string QueueId
        {
            get => "SmsMessagesQueue";
        }

        /// <inheritdoc />
        public override ResourceConditionOrigins ResourceConditionOrigin
        {
            get => ResourceConditionOrigins.SlackMessages;
        }

        /// <inheritdoc />
        protected override IResourcesRecord ProcessingPriceBase
        {
            get => processingRequirementPriceBase;
        }

        /// <inheritdoc />
        protected override IResourcesRecord ProcessingPricePerBucket
        {
            get => processingRequirementPricePerBucket;
        }

        /// <inheritdoc />
        protected override IResourcesRecord WorkerPrice
        {
            get => workerPrice;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SmsActionsQueue" /> class.
        /// </summary>
        /// <param name="toolsLocator"> The locator of the queue tools collection. </param>
        public SmsActionsQueue(IQueuesToolsLocator toolsLocator) : base(toolsLocator)
        {
        }

        /// <inheritdoc />
        public override void RegisterHandler(object handler, RequestTypeIds requestTypeId)
        {
            // The cast throws InvalidCastException for any other delegate type. requestTypeId is
            // ignored, and a later call replaces the earlier handler.
            this.handler = (Func<IEnumerable<SmsBucket>, Task>)handler;
        }

        /// <inheritdoc />
        protected override SmsBucket BuildBucketHandler(string key, SmsSendActionRequest actionRequest)
        {
            SmsBucket result = new SmsBucket(actionRequest);

            // Links the new bucket to the base queue's AgeTracker and to the completion callback
            // below.
            result.LinkActionScheduler(AgeTracker, SmsBucketProcessedHandlerAsync);

            return result;
        }

        protected override async Task ProcessBuckets(IEnumerable<SmsBucket> buckets)
        {
            // The registered handler is awaited with the whole batch at once.
            await handler(buckets);
        }

        private async Task SmsBucketProcessedHandlerAsync(AggregationBucket<string, SmsSendActionRequest> bucket, Func<int, ActionResultContext> resultBuilder)
        {
            // The callback receives the generic AggregationBucket type. The cast through object
            // restores SmsBucket, which holds for buckets linked in BuildBucketHandler because
            // each one is created there as an SmsBucket.
            await BucketProcessedHandlerAsync((SmsBucket)(object)bucket, resultBuilder);
        }
    }
}
