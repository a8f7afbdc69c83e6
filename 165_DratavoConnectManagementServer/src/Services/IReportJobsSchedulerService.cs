/*
 * Async-disposable contract for scheduling report jobs: run the scheduler, schedule all jobs at
 * startup, and start, update or delete the job for one ReportSchedule.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ScheduleEntities;

namespace Dratavo.Connect.ManagementServer.Services;

public interface IReportJobsSchedulerService : IAsyncDisposable
{
    ValueTask Run();

    ValueTask StartScheduleJobAsync(ReportSchedule reportSchedule);

    ValueTask ScheduleAllJobsOnStartup();

    ValueTask DeleteScheduledJobAsync(ReportSchedule reportSchedule);

    ValueTask UpdateScheduledJobAsync(ReportSchedule reportSchedule);
}
