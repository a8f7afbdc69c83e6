using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Blocking queue that hands out items by priority: all High items first, then Intermediate
    /// (between High and Medium, as local work items of messages already running), then Medium,
    /// each level in arrival order. The priority of a message is its
    /// <see cref="MessageHeader.Priority"/>; other items count as Medium.
    /// </summary>
    public class ConcurrentPriorityQueue<T> : IPriorityQueue<T>
    {
        private const int Levels = 3;
        private static readonly int[] TakeOrder =
        {
            (int)MessageHeader.MessagePriority.High,
            (int)MessageHeader.MessagePriority.Intermediate,
            (int)MessageHeader.MessagePriority.Medium
        };
        private readonly ConcurrentQueue<T>[] levels = Enumerable.Range(0, Levels).Select(_ => new ConcurrentQueue<T>()).ToArray();
        private readonly object syncRoot = new object();
        private readonly BlockingCollection<T> queue;
        private int count;

        public ConcurrentPriorityQueue()
        {
            queue = new BlockingCollection<T>(this);
        }

        /// <summary>
        /// Zero or less means no limit.
        /// </summary>
        public int MaxQueueCapacity { get; set; }

        /// <summary>
        /// Blocking view of this queue; adding and taking through it keeps the priority order.
        /// </summary>
        public BlockingCollection<T> Queue => queue;

        public int Count => Volatile.Read(ref count);

        public bool IsSynchronized => true;

        public object SyncRoot => syncRoot;

        public int GetCount(int priority)
        {
            return levels[priority].Count;
        }

        /// <summary>
        /// False when the queue is full or no longer accepts items.
        /// </summary>
        public bool Enqueue(T item)
        {
            if (MaxQueueCapacity > 0 && Count >= MaxQueueCapacity)
            {
                return false;
            }
            try
            {
                return queue.TryAdd(item);
            }
            catch (InvalidOperationException)
            {
                return false; // completed for adding
            }
        }

        /// <summary>
        /// Waits up to <paramref name="millisecondsTimeout"/> (negative: no limit) for an item.
        /// </summary>
        public bool Dequeue(out T item, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            return queue.TryTake(out item, millisecondsTimeout, cancellationToken);
        }

        public void Clear()
        {
            while (queue.TryTake(out _))
            {
            }
        }

        bool IProducerConsumerCollection<T>.TryAdd(T item)
        {
            levels[PriorityOf(item)].Enqueue(item);
            Interlocked.Increment(ref count);
            return true;
        }

        bool IProducerConsumerCollection<T>.TryTake(out T item)
        {
            foreach (var priority in TakeOrder)
            {
                if (levels[priority].TryDequeue(out item))
                {
                    Interlocked.Decrement(ref count);
                    return true;
                }
            }
            item = default;
            return false;
        }

        public T[] ToArray()
        {
            return TakeOrder.SelectMany(p => levels[p].ToArray()).ToArray();
        }

        public void CopyTo(T[] array, int index)
        {
            ToArray().CopyTo(array, index);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ToArray().CopyTo(array, index);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            queue.Dispose();
        }

        private static int PriorityOf(T item)
        {
            var priority = item is MessageHeader header ? (int)header.Priority : (int)MessageHeader.MessagePriority.Medium;
            return priority >= 0 && priority < Levels ? priority : (int)MessageHeader.MessagePriority.Medium;
        }
    }
}
