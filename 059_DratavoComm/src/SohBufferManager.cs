using System;
using System.Collections.Concurrent;

namespace Dratavo.Comm
{
    /// <summary>
    /// Pool of equally sized buffers that stay below the large object heap threshold (85,000 bytes),
    /// so taking and returning them does not fragment the large object heap.
    /// </summary>
    public sealed class SohBufferManager : IBufferManager
    {
        private const int DefaultBufferSize = 80 * 1024;
        private const int DefaultMaxPooled = 256;

        private readonly ConcurrentBag<byte[]> pool = new ConcurrentBag<byte[]>();
        private readonly int maxPooled;

        public SohBufferManager(int bufferSize = DefaultBufferSize, int maxPooled = DefaultMaxPooled)
        {
            if (bufferSize <= 0 || bufferSize >= 85000)
            {
                throw new ArgumentOutOfRangeException(nameof(bufferSize));
            }
            BufferSize = bufferSize;
            this.maxPooled = maxPooled;
        }

        /// <summary>
        /// Shared instance used by message serialization.
        /// </summary>
        public static SohBufferManager Instance { get; } = new SohBufferManager();

        public int BufferSize { get; }

        public ArraySegment<byte> Take()
        {
            return new ArraySegment<byte>(pool.TryTake(out var buffer) ? buffer : new byte[BufferSize]);
        }

        /// <summary>
        /// Only whole buffers of this manager's size are kept; others are left to the collector.
        /// </summary>
        public bool Return(ArraySegment<byte> buffer)
        {
            if (buffer.Array == null || buffer.Array.Length != BufferSize || pool.Count >= maxPooled)
            {
                return false;
            }
            pool.Add(buffer.Array);
            return true;
        }

        public void Clear()
        {
            while (pool.TryTake(out _))
            {
            }
        }
    }
}
