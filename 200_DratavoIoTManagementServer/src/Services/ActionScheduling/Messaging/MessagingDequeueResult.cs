/*
 * Dequeue result holding the buckets taken from a messaging queue; ProcessAsync passes this value
 * to the stored handler, which in the messaging queue base sends the buckets and releases their
 * resources.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling.Messaging;

public record struct MessagingDequeueResult<TKey, TBucketItem, TBucket>(
    LinkedList<TBucket> Buckets,
    Func<MessagingDequeueResult<TKey, TBucketItem, TBucket>, Task> ProcessHandler
) : IDequeueResult
    where TBucketItem : class, IAggregatedActionRequest<TKey>
    where TBucket : AggregationBucket<TKey, TBucketItem>
{
    public async Task ProcessAsync()
    {
        await ProcessHandler(this);
    }

    public override string ToString()
    {
        return $"Buckets number: {Buckets?.Count}";
    }
}
