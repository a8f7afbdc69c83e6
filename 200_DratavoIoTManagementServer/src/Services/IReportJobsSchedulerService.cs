using Dratavo.IoT.ManagementServer.DataStructures.ScheduleEntities;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Service to manage report scheduling and job execution.
/// </summary>
public interface IReportJobsSchedulerService : IAsyncDisposable
{
    /// <summary>
    /// Runs the scheduled report.
    /// </summary>
    ValueTask Run();

    /// <summary>
    /// Starts the job for scheduled report.
    /// </summary>
    ValueTask StartScheduleJobAsync(ReportSchedule reportSchedule);

    /// <summary>
    /// Schedule all jobs on application startup.
    /// </summary>
    ValueTask ScheduleAllJobsOnStartup();

    /// <summary>
    /// Delete the scheduled jobs.
    /// </summary>
    ValueTask DeleteScheduledJobAsync(ReportSchedule reportSchedule);

    /// <summary>
    /// Update the scheduled jobs.
    /// </summary>
    ValueTask UpdateScheduledJobAsync(ReportSchedule reportSchedule);
}
