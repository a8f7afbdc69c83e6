/*
 * Hosts a Quartz scheduler and registers a recurring CloudLink agent certificate check job on it.
 * RunAsync creates the scheduler, attaches the injected job factory and starts it.
 * ScheduleJobOnStartup then adds the job through ReadyScheduler, so RunAsync must finish first.
 * DisposeAsync shuts the scheduler down only if it was created.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Serilog;
using Dratavo.Connect.ManagementServer.SchedulerJobs;

namespace Dratavo.Connect.ManagementServer.Services.CloudLink;

public class ClaCertificateSchedulerService : IClaCertificateSchedulerService, IAsyncDisposable
{
    private const string JobGroupName = "Connect-ClaCertificate-Jobs";
    private IScheduler? scheduler;

    /// <summary>
    /// Until RunAsync has assigned the scheduler, any access throws instead of working on a null
    /// scheduler.
    /// </summary>
    private IScheduler ReadyScheduler => scheduler ?? throw new Exception("The service is not started");
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly IJobFactory jobFactory;

    public ClaCertificateSchedulerService(IJobFactory jobFactory)
    {
        this.jobFactory = jobFactory;
    }

    public async Task RunAsync()
    {
        var schedulerFactory = new StdSchedulerFactory();
        scheduler = await schedulerFactory.GetScheduler();
        // Set before Start so job instances come from the injected factory.
        scheduler.JobFactory = jobFactory;

        await scheduler.Start();
    }

    public async ValueTask DisposeAsync()
    {
        if (scheduler is not null)
        {
            await scheduler.Shutdown();
        }
    }

    public async ValueTask ScheduleJobOnStartup()
    {
        var job = new JobDetailImpl(
            $"{nameof(ClaCertificatesCheckJob)}",
            JobGroupName,
            typeof(ClaCertificatesCheckJob));

        // The day count comes from configuration. With a value of 7, the job fires one minute
        // after scheduling and then every 7 calendar days.
        var schedule = CalendarIntervalScheduleBuilder.Create().WithIntervalInDays(MSParameterInfo.CloudLinkCertRenewJobFrequencyDays);
        var trigger = TriggerBuilder.Create()
            .WithIdentity($"{nameof(ClaCertificatesCheckJob)}", JobGroupName)
            .WithSchedule(schedule)
            .StartAt(DateTimeOffset.Now.AddMinutes(1))
            .ForJob(job)
            .Build();

        await ReadyScheduler.ScheduleJob(job, trigger);
    }
}
