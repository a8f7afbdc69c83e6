/*
 * Carries a queue's verdict on one request. EnqueueAsync hands the request to the stored handler
 * only when it was accepted, so rejected results, which hold no request and no handler, do
 * nothing.
 */
using Serilog;


namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging;

public record struct AggregatedPreProcessingResult<
    TKey,
    TBucketItem>(IContainersQueue ParentQueue, bool CanBeProcessed, TBucketItem ActionRequest, Func<TBucketItem, Task> enqueueHandler) : IPreProcessingResult where TBucketItem : IAggregatedActionRequest<TKey>
{
    public async Task EnqueueAsync()
    {
        if (CanBeProcessed)
        {
            await enqueueHandler.Invoke(ActionRequest);
        }
    }

    public override string ToString() => $"Queue: {ParentQueue.QueueId}, CanBeProcessed: {CanBeProcessed}, AggregationKey: {(ActionRequest is null ? null : ActionRequest.AggregationKey)}";
}
