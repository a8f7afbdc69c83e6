/*
 * Makes the priority queue usable across threads: a lock guards the inner queue, and a semaphore
 * counts the items available. Enqueue releases the semaphore after adding, so Dequeue blocks until
 * at least one item exists and then removes the highest-priority one.
 */
namespace Dratavo.IoT.Common.ProcessingPriorities;

using System.Threading;

using Serilog;

using Dratavo.IoT.Common.Diagnostics;

public class SingleReaderBlockingPriorityQueue<T>
{
    public void Enqueue(T item, Priorities priority)
    {
        lock (locker)
        {
            queue.Enqueue(item, priority);
        }
        semaphore.Release();
    }

    public (PriorityQueueItem<T> item, int queueSize) Dequeue(CancellationToken cancellationToken)
    {
        // On cancellation this throws OperationCanceledException before anything is removed.
        semaphore.Wait(cancellationToken);
        var resultItem = new PriorityQueueItem<T>();
        lock (locker)
        {
            resultItem = queue.Dequeue();
        }
        var priority = resultItem.Priority;
        var item = resultItem.Item;
        // The size returned is the count left after this removal.
        var size = queue.ItemsCount;
        return (new PriorityQueueItem<T>(item, priority), size);
    }

    private readonly SemaphoreSlim semaphore = new(0);
    private PriorityQueueThreadNotSafe<T> queue = new();
    private object locker = new();
}
