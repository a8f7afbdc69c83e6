using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Owns the system job scheduler, so dispose it asynchronously to stop the scheduled jobs.
/// </summary>
public interface ISystemJobSchedulerServiceSync : IAsyncDisposable
{
    /// <summary>
    /// Setup and start the System Job Scheduler service.
    /// This will setup the system job scheduler service and start the scheduled jobs.
    /// </summary>
    ValueTask RunAsync();

    /// <summary>
    /// This will update the System Job schedules by querying the database after bringing the schedules into the original state.
    /// </summary>
    public ValueTask ScheduleSystemJobsAsync();
}
