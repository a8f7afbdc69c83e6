using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Represents a blocking priority queue.
    /// </summary>
    public interface IPriorityQueue<T> : IProducerConsumerCollection<T>, IDisposable
    {
        /// <summary>
        /// Gets or sets the maximum capacity of the queue
        /// </summary>
        int MaxQueueCapacity { get; set; }

        /// <summary>
        /// Gets the underlying blocking collection
        /// </summary>
        BlockingCollection<T> Queue { get; }

        /// <summary>
        /// Gets the number of items in queue with the given priority level
        /// </summary>
        int GetCount(int priority);

        /// <summary>
        /// Clears the collection
        /// </summary>
        void Clear();

        /// <summary>
        /// Enqueues a new item in the end of the queue
        /// </summary>
        bool Enqueue(T item);

        /// <summary>
        /// Dequeues the item from the queue of given priority. This method will work until
        /// there are items in the queue or the thread cancelled or the timeout expired.
        /// </summary>        
        bool Dequeue(out T item, int millisecondsTimeout, CancellationToken cancellationToken);
    }
}
