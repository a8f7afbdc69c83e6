/*
 * Wraps a Quartz scheduler that periodically runs DeviceConnectionStatusCheckJob. Run must come
 * first, since it creates and starts the scheduler with the injected job factory;
 * ScheduleConnectionStatusCheckJob then registers the job and its repeating trigger, and
 * DisposeAsync shuts the scheduler down if it was ever started.
 */
using System.Reflection;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Dratavo.Connect.ManagementServer.SchedulerJobs;
using Serilog;

namespace Dratavo.Connect.ManagementServer.Services;

public class DeviceConnectionStatusSchedulerService : IDeviceConnectionStatusSchedulerService, IAsyncDisposable
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    private IScheduler? scheduler;
    private const string DeviceConnectionStatusGroupName = "Connect-DeviceConnectionStatusCheck-Jobs";

    private IJobFactory JobFactory { get; }

    /// <summary>
    /// Throws a plain Exception if Run has not completed, so scheduling before Run fails.
    /// </summary>
    private IScheduler ReadyScheduler =>
        scheduler ?? throw new Exception("The service is not started");

    public DeviceConnectionStatusSchedulerService(IJobFactory jobFactory)
    {
        JobFactory = jobFactory;
    }

    public async ValueTask Run()
    {
        scheduler = await new StdSchedulerFactory().GetScheduler();
        // The factory is set before Start, so the scheduler builds job instances through it rather
        // than through its default factory.
        scheduler.JobFactory = JobFactory;
        await scheduler.Start();
    }

    public async ValueTask DisposeAsync()
    {
        // If Run was never called, disposal does nothing.
        if (scheduler is { } s)
        {
            await s.Shutdown();
        }
    }

    public async ValueTask ScheduleConnectionStatusCheckJob()
    {
        Log.Debug("Scheduling {DeviceConnectionStatusCheckJobName} for every {DeviceConnectionStatusTaskFrequencyInMinutes} minutes",
            nameof(DeviceConnectionStatusCheckJob), MSParameterInfo.DeviceConnectionStatusTaskFrequencyInMinutes);
        var job = new JobDetailImpl(
            name: nameof(DeviceConnectionStatusCheckJob),
            group: DeviceConnectionStatusGroupName,
            jobType: typeof(DeviceConnectionStatusCheckJob));

        var scheduleBuilder = CalendarIntervalScheduleBuilder.Create()
            .WithIntervalInMinutes(MSParameterInfo.DeviceConnectionStatusTaskFrequencyInMinutes);

        // The trigger and the job share the same name and group, and the trigger targets that job.
        // With a frequency of 5, the first run comes one minute after scheduling and then repeats
        // every 5 minutes.
        var builder = TriggerBuilder.Create()
            .WithIdentity(name: nameof(DeviceConnectionStatusCheckJob), group: DeviceConnectionStatusGroupName)
            .WithSchedule(scheduleBuilder)
            .ForJob(jobName: nameof(DeviceConnectionStatusCheckJob), jobGroup: DeviceConnectionStatusGroupName)
            .StartAt(DateTimeOffset.UtcNow.AddMinutes(1)) // Give a grace period of 1 minute so that the process can fully spin up before running the job
            .Build();

        await ReadyScheduler.ScheduleJob(job, builder);
    }
}
