using System.IO;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Caching;
using Xunit;

namespace Dratavo.Connect.Common.Tests;

public class FileCacheTests
{
    [Fact]
    public async Task A_failed_read_does_not_keep_the_file_out_of_the_cache()
    {
        // Periodic GC is off, so only the requests below decide what is in the cache.
        var cache = new FileCache(true, 1000, 1000, 0, FileCacheEvictionPolicy.LeastRecentlyUsed, enablePeriodicGC: false);
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, [1, 2, 3]);
        Task<CachedData<string>> Readable() => Task.FromResult(new CachedData<string>("m", new MemoryStream([1, 2, 3])));

        await cache.GetOrAddAsync("k", Readable); // a file is cached on its second request
        // A write-only stream cannot be read, so the second request's read fails.
        using (var unreadable = new FileStream(path, FileMode.Open, FileAccess.Write))
            await cache.GetOrAddAsync("k", () => Task.FromResult(new CachedData<string>("m", unreadable)));
        // After the failed read, a readable request must still get the file cached.
        await cache.GetOrAddAsync("k", Readable);
        File.Delete(path);

        Assert.True(cache.TryGet("k", out _));
    }
}
