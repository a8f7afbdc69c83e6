/*
 * Takes cache-flushing work as an async delegate to be scheduled.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Cache
{
    public interface ICacheSyncScheduler
    {
        Task ScheduleCacheFlushingAsync(Func<Task> flushingLogic);
    }
}
