/*
 * Schedules certificate jobs: running them, scheduling at startup and disposing asynchronously.
 */
namespace Dratavo.IoT.ManagementServer.Services.CloudLink
{
    public interface IClaCertificateSchedulerService: IAsyncDisposable
    {
        Task RunAsync();
        ValueTask ScheduleJobOnStartup();
    }
}
