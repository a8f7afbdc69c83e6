/*
 * Bundles buckets taken from a messaging queue with that queue's processing callback, so
 * ProcessAsync runs the callback on this same result and its bucket list.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging;

public record struct MessagingDequeueResult<TKey, TBucketItem, TBucket>(LinkedList<TBucket> Buckets, Func<MessagingDequeueResult<TKey, TBucketItem, TBucket>, Task> ProcessHandler) : IDequeueResult where TBucketItem : class, IAggregatedActionRequest<TKey>
    where TBucket : AggregationBucket<TKey, TBucketItem>
{
    public async Task ProcessAsync()
    {
        await ProcessHandler.Invoke(this);
    }


    public override string ToString() => $"Buckets number: {Buckets?.Count}";
}
