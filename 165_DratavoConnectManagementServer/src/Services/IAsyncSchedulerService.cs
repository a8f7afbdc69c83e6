using System;
using System.Threading.Tasks;

using Dratavo.Connect.ManagementServer.Utilities;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Quartz;
using Quartz.Impl.Matchers;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Disposal is asynchronous so that the scheduler can stop before the service goes away.
/// </summary>
public interface IAsyncSchedulerService : IAsyncDisposable
{
    /// <summary>
    /// Starts the scheduler.
    /// </summary>
    /// <returns>Async task.</returns>
    Task RunAsync();

    /// <summary>
    /// Schedules jobs on startup according to rules.
    /// </summary>
    /// <returns>Task awaiter.</returns>
    Task ScheduleJobOnStartupAsync();
}
