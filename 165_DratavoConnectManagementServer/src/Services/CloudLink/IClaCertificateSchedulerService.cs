/*
 * Declares a scheduler for cloud link agent certificate work that can run on demand, schedule
 * itself at startup and be disposed asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.CloudLink;

public interface IClaCertificateSchedulerService : IAsyncDisposable
{
    Task RunAsync();

    ValueTask ScheduleJobOnStartup();
}
