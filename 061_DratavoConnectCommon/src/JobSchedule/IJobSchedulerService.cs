namespace Dratavo.Connect.Common.JobSchedule;

/// <summary>
///     Simple job scheduler service. run once on initialization.
///     Custom concurrent scheduler. no external dependencies required.
/// </summary>
public interface IJobSchedulerService : IDisposable
{
    /// <summary>
    /// Entry point to start the job scheduler - needed to schedule the jobs after all services are initialized 
    /// </summary>
    Task RunAsync();
}
