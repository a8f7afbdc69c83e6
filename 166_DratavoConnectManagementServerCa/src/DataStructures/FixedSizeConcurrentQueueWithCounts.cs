namespace Dratavo.Connect.Common.DataStructures;

/// <summary>
/// Thread-safe queue of at most maxSize items that also counts how often each item is in it. When
/// full, enqueuing drops the oldest item and its count.
/// </summary>
public class FixedSizeConcurrentQueueWithCounts<T>
    where T : notnull
{
    private readonly int maxSize;
    private readonly Queue<T> queue = new();
    private readonly Dictionary<T, int> counts = new();
    private readonly object sync = new();

    public FixedSizeConcurrentQueueWithCounts(int maxSize)
    {
        this.maxSize = maxSize;
    }

    public void Enqueue(T item)
    {
        lock (sync)
        {
            queue.Enqueue(item);
            counts[item] = counts.GetValueOrDefault(item) + 1;

            while (queue.Count > maxSize)
            {
                var oldest = queue.Dequeue();
                if (--counts[oldest] == 0)
                {
                    counts.Remove(oldest);
                }
            }
        }
    }

    /// <summary>
    /// How many times the item is in the queue now.
    /// </summary>
    public int CountOccurrence(T item)
    {
        lock (sync) return counts.GetValueOrDefault(item);
    }
}
