using System;
using System.Net.Sockets;
using System.Collections.Concurrent;
namespace Dratavo.ERG.Server.MemorySync
{
    /// <summary>
    /// SocketAsyncEventArgsPool which holds SocketAsyncEventArgs.
    /// </summary>
    public sealed class SocketAsyncEventArgsPool
    {
        /// <summary>
        /// The queue also serves as the lock target for Pop and Push. Count reads it without taking
        /// that lock.
        /// </summary>
        private volatile ConcurrentQueue<SocketAsyncEventArgs> pool;

        /// <summary>
        /// Constructor
        /// </summary>
        internal SocketAsyncEventArgsPool()
        {
            pool = new ConcurrentQueue<SocketAsyncEventArgs>();
        }

        /// <summary>
        /// Remove a SocketAsyncEventArgs instance from the pool.
        /// </summary>
        /// <returns>
        /// Returns SocketAsyncEventArgs removed from the pool.
        /// </returns>
        internal SocketAsyncEventArgs Pop()
        {
            SocketAsyncEventArgs args;
            // Monitor object will be used to lock the SocketAsyncEventArgs objects in the pool.
            lock (pool)
            {
                // The Count check and TryDequeue run under the same lock as Push. An empty pool
                // returns null at once instead of waiting for an item.
                if (pool.Count > 0)
                {
                    pool.TryDequeue(out args);
                    return args;
                }
                return null;
            }
        }

        /// <summary>
        /// The number of SocketAsyncEventArgs instances in the pool.
        /// </summary>
        internal int Count
        {
            get { return pool.Count; }
        }

        /// <summary>
        /// Add a SocketAsyncEventArgs instance to the pool.
        /// </summary>
        /// <param name="item">SocketAsyncEventArgs instance added to the pool.</param>
        internal void Push(SocketAsyncEventArgs item)
        {
            // Null items are rejected, so a null from Pop can only mean the pool was empty.
            if (item == null) { throw new ArgumentNullException("Items added to a SocketAsyncEventArgsPool cannot be null"); }

            // Monitor object will be used to lock the SocketAsyncEventArgs objects in the pool.
            lock (pool)
            {
                pool.Enqueue(item);
            }
        }
    }
}
