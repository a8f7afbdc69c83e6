/*
 * Creates a pooled-stream manager from Microsoft.IO with 4 KB blocks and large buffers in 1 MB
 * steps up to 16 MB. It keeps at most 32 MB of free small blocks and 64 MB of free large buffers.
 * Each call returns a new manager with its own pools.
 */
using Microsoft.IO;

namespace Dratavo.IoT.Common
{
    public static class RecyclableMemoryStreamManagers
    {
        public static RecyclableMemoryStreamManager CreateJsonManager()
        {
            return new RecyclableMemoryStreamManager(
                blockSize: 4 * 1024,    // 4 KB
                largeBufferMultiple: 1024 * 1024, // 1 MB
                maximumBufferSize: 16 * 1024 * 1024, // 16 MB
                maximumSmallPoolFreeBytes: 32 * 1024L * 1024L, // 32 MB
                maximumLargePoolFreeBytes: 64 * 1024L * 1024L) // 64 MB
            {
                AggressiveBufferReturn = true
            };
        }
    }
}
