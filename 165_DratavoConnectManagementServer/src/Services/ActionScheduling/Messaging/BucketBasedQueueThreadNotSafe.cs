/*
 * A FIFO queue of buckets, where items that share a key join the newest open bucket for that key.
 * The index holds only buckets that still accept items, and a bucket leaves it once it reaches the
 * size limit or is dequeued. The buckets themselves stay in the queue in creation order. There is
 * no locking, so callers must serialize every call.
 */
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging;

public class BucketBasedQueueThreadNotSafe<TKey, TBucketItem, TBucket>
        where TBucketItem : class, IAggregatedActionRequest<TKey>
        where TBucket : AggregationBucket<TKey, TBucketItem>
{
    #region members
    private Queue<TBucket> queue;
    /// <summary>
    /// Maps a key to its open bucket; full buckets drop out of this map but stay queued.
    /// </summary>
    private Dictionary<TKey, TBucket> index;

    private Func<TKey, TBucketItem, TBucket> bucketBuilder;
    private int? bucketSizeLimit;
    #endregion members

    #region properties
    /// <summary>
    /// This counts buckets in the queue, not the items inside them.
    /// </summary>
    public int ItemsCount => queue.Count;
    public IEnumerable<TBucket> BucketsCollection => queue;
    #endregion properties

    #region constructors
    public BucketBasedQueueThreadNotSafe(Func<TKey, TBucketItem, TBucket> bucketBuilder)
    {
        this.bucketBuilder = bucketBuilder;
        queue = new();
        index = new();
    }
    #endregion constructors

    #region methods
    public void Configure(int? bucketSizeLimit)
    {
        this.bucketSizeLimit = bucketSizeLimit;
    }

    public bool Enqueue(TKey key, TBucketItem item)
    {
        var newBucket = false;
        var removeKey = false;
        // The factory runs only for a missing key, so the flags it sets mark a new bucket, which
        // is built with the first item and appended to the tail.
        var bucket = index.GetOrAdd(key, k =>
        {
            newBucket = true;
            // With a limit of 1, a new bucket is full at once and is never reopened.
            removeKey = bucketSizeLimit == 1;
            var createdBucket = bucketBuilder(key, item);
            queue.Enqueue(createdBucket);
            return createdBucket;
        });

        if (!newBucket)
        {
            var itemsInBucket = bucket.Put(item);
            // A null limit makes this comparison false, so buckets stay open until dequeued; with
            // a limit of 3, the Put that returns 3 closes the bucket, and the next item for that
            // key starts a new bucket.
            removeKey = itemsInBucket >= bucketSizeLimit;
        }

        if (removeKey)
        {
            index.Remove(key);
        }

        return newBucket;
    }

    public bool TryPeek(out TBucket? item)
    {
        return queue.TryPeek(out item);
    }

    public TBucket? Dequeue()
    {
        if (queue.TryDequeue(out var bucket))
        {
            // Dropping the key means later items for it start a fresh bucket instead of joining
            // one already taken off the queue.
            index.Remove(bucket.Key);
            return bucket;
        }

        return default;
    }
    #endregion methods
}
