namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Schedules the job that syncs activity tracking data to the database.
/// </summary>
public interface IActivityTrackingDbSyncSchedulerService : IAsyncDisposable
{
    Task RunAsync();

    Task ScheduleJobOnStartupAsync();
}
