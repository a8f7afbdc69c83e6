/*
 * Lets the cache hand its flushing logic to an external scheduler.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Cache
{
    public interface ICacheSyncScheduler
    {
        Task ScheduleCacheFlushingAsync(Func<Task> flushingLogic);
    }
}
