using System;
using System.Threading.Tasks;
using Dratavo.IoT.NGCommon.JobSchedule;

namespace Dratavo.IoT.LoggingService.Api.Services //Converted to .net 6.0
{
    /// <summary>
    /// Service to schedule system jobs
    /// </summary>
    public interface ISystemJobSchedulerService : IJobSchedulerService, IDisposable
    {
        /// <summary>
        /// Schedules execution of all system jobs
        /// </summary>
        /// <returns>An asynchronous void method</returns>
        Task ScheduleSystemJobsAsync();
    }
}
