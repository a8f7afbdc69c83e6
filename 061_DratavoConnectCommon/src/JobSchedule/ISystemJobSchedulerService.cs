namespace Dratavo.Connect.Common.JobSchedule;

/// <summary>
///     system job scheduler service. only for use in the public NuGet package
/// </summary>
public interface ISystemJobSchedulerService : IJobSchedulerService
{
    /// <summary>
    /// Schedules the system jobs; the base RunAsync starts the scheduler after all services are
    /// initialized.
    /// </summary>
    Task ScheduleSystemJobsAsync();
}
