/*
 * Declares the in-memory file cache contract and two eviction orders: smallest items first or
 * least recently accessed first.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.IoT.NGCommon.Caching
{
    public enum FileCacheEvictionPolicy
    {
        SmallestFilesFirst,
        LeastRecentlyUsed
    }
    public interface IFileCache
    {
        bool IsEnabled { get; }
        Task<Stream> GetOrAddAsync(string key, Func<Task<Stream>> addStreamFactory);
        void Stop();
        Task ClearAsync();
    }
}
