using System.Threading.Tasks;
using System;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Schedules certificate renewal and deletion jobs; it must be disposed asynchronously.
/// </summary>
public interface ICertificateJobSchedulerService : IAsyncDisposable
{
    /// <summary>
    /// Add job to re-schedule. To be run according a scheduled interval.
    /// </summary>
    ValueTask RunAsync();
    /// <summary>
    /// Add job to Run on Startup
    /// </summary>
    ValueTask ScheduleJobOnStartupAsync();
    /// <summary>
    /// Passing skipRenew = true schedules the jobs without renewing any certificates right away.
    /// Passing addDelayBeforeJobExecution = true starts the renew and notify jobs a minute later instead of now.
    /// </summary>
    Task ScheduleAutoRenewJobsAsync(bool skipRenew = false, bool addDelayBeforeJobExecution = false);
    Task DeleteCertificatesScheduledForDeletion();

}
