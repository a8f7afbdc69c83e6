using System.Threading;

namespace Dratavo.Connect.Common.ProcessingPriorities
{
    /// <summary>
    /// Represents a Priority Queue whose reader blocks until an item is available.
    /// Writing is synchronized; the queue is intended for a single reader.
    /// </summary>
    public class SingleReaderBlockingPriorityQueue<T>
    {
        /// <summary>
        /// Releasing after the lock keeps the semaphore count no higher than the number of queued
        /// items, so a woken reader always finds one.
        /// </summary>
        public void Enqueue(T item, Priorities priority)
        {
            lock (locker)
            {
                queue.Enqueue(item, priority);
            }

            semaphore.Release();
        }

        /// <summary>
        /// Blocks until an item exists. If the token is cancelled while waiting, Wait throws
        /// OperationCanceledException and nothing is removed.
        /// </summary>
        public (PriorityQueueItem<T> item, int remainingItemsCount) Dequeue(CancellationToken cancellationToken)
        {
            semaphore.Wait(cancellationToken);
            PriorityQueueItem<T> item = default;

            lock (locker)
            {
                item = queue.Dequeue();
            }

            // The count is the number of items left after this removal.
            return (item, queue.ItemsCount);
        }

        #region private

        /// <summary>
        /// Starts at 0; each Enqueue adds one permit and each Dequeue consumes one.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(0);
        private PriorityQueueThreadNotSafe<T> queue = new PriorityQueueThreadNotSafe<T>();
        private object locker = new object();

        #endregion
    }
}
