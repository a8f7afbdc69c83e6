/*
 * Runs and schedules system jobs asynchronously, and is disposed asynchronously through
 * IAsyncDisposable.
 */
namespace Dratavo.IoT.ManagementServer.Services;

public interface ISystemJobSchedulerServiceSync : IAsyncDisposable
{
    ValueTask RunAsync();
    ValueTask ScheduleSystemJobsAsync();
}
