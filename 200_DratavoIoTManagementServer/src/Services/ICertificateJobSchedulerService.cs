/*
 * Declares an asynchronously disposable scheduler for certificate jobs; skipRenew in
 * ScheduleAutoRenewJobsAsync defaults to false.
 */
using Quartz;

namespace Dratavo.IoT.ManagementServer.Services;

public interface ICertificateJobSchedulerService : IAsyncDisposable
{
    ValueTask RunAsync();

    ValueTask ScheduleJobOnStartupAsync();

    Task ScheduleAutoRenewJobsAsync(bool skipRenew = false);

    Task DeleteCertificatesScheduledForDeletion();
}
