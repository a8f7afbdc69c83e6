using System;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services
{
    /// <summary>
    ///     Interface to async scheduler service.
    /// </summary>
    public interface IAsyncSchedulerService : IAsyncDisposable
    {
        /// <summary>
        ///     Run scheduler.
        /// </summary>
        Task RunAsync();

        /// <summary>
        ///     Schedule job on startup.
        /// </summary>
        Task ScheduleJobOnStartupAsync();
    }
}
