/*
 * Disposable job scheduler contracts; the system variant also schedules system jobs.
 */
namespace Dratavo.IoT.Common.JobSchedule;

public interface IJobSchedulerService:IDisposable
{
	Task RunAsync();
}

public interface ISystemJobSchedulerService : IJobSchedulerService
{
	Task ScheduleSystemJobsAsync();
}
