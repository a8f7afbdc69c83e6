/*
 * Each call builds a new manager with its own pools: 4 KB blocks, 1 MB large-buffer steps up to 16
 * MB, and free pools capped at 32 MB and 64 MB.
 */
using Microsoft.IO;

namespace Dratavo.Connect.Common
{
    public static class RecyclableMemoryStreamManagers
    {
        public static RecyclableMemoryStreamManager CreateJsonManager()
            => new RecyclableMemoryStreamManager(new RecyclableMemoryStreamManager.Options(
                4096,
                1024 * 1024,
                16 * 1024 * 1024,
                32L * 1024 * 1024,
                64L * 1024 * 1024)
            {
                AggressiveBufferReturn = true
            });
    }
}
