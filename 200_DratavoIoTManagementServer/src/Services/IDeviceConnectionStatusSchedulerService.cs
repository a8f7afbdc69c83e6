/*
 * Declares scheduling and running of device connection status checks, with asynchronous disposal
 * through IAsyncDisposable.
 */
namespace Dratavo.IoT.ManagementServer.Services;

public interface IDeviceConnectionStatusSchedulerService: IAsyncDisposable
{
    ValueTask ScheduleConnectionStatusCheckJob();

    ValueTask Run();
}
