/*
 * Declares a scheduler with two ValueTask entry points that is released through IAsyncDisposable.
 */
namespace Dratavo.Connect.ManagementServer.Services;

public interface IDeviceConnectionStatusSchedulerService : IAsyncDisposable
{
    ValueTask ScheduleConnectionStatusCheckJob();

    ValueTask Run();
}
