/*
 * Owns a Quartz scheduler and registers the server's system jobs on it. RunAsync must be called
 * first: it creates the scheduler, attaches the injected job factory and starts it; until then
 * ReadyScheduler throws. ScheduleSystemJobsAsync then adds three jobs in one group: two on
 * minute-based cron schedules and a license check on a calendar interval, which also runs once
 * right away. DisposeAsync shuts the scheduler down.
 */
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;
using Quartz.Spi;
using Dratavo.IoT.ManagementServer.SchedulerJobs;

namespace Dratavo.IoT.ManagementServer.Services;

public class SystemJobSchedulerServiceSync : ISystemJobSchedulerServiceSync, IAsyncDisposable
{
    /// <summary>
    /// Each job and its trigger use this group and the job class name as their key.
    /// </summary>
    private const string SystemJobsGroupName = "Connect-System-Jobs";

    private IScheduler scheduler;

    /// <summary>
    /// Every scheduling call goes through this guard, so scheduling before RunAsync or after
    /// DisposeAsync throws.
    /// </summary>
    private IScheduler ReadyScheduler => scheduler ?? throw new Exception("The service is not started");

    public SystemJobSchedulerServiceSync(IJobFactory jobFactory)
    {
        JobFactory = jobFactory;
    }

    private IJobFactory JobFactory { get; }

    public async ValueTask ScheduleSystemJobsAsync()
    {
        // Add jobs to platform schedule here:
        await ScheduleDatabaseTruncationJobAsync();
        // Jobs are scheduled one after another, so a failure stops the ones after it.
        await ScheduleLicenseValidityCheckJobAsync();
        await ScheduleRefreshRemotePaUpdateStatusJobAsync();
    }

    public async ValueTask RunAsync()
    {
        var stdSchedulerFactory = new StdSchedulerFactory();
        var sched = await stdSchedulerFactory.GetScheduler();
        this.scheduler = sched;
        // The job factory is set before Start so that every job instance is created through it.
        this.scheduler.JobFactory = JobFactory;

        await this.scheduler.Start();
    }

    public async ValueTask DisposeAsync()
    {
        // The field is cleared before shutdown, so later scheduling fails at the guard, and a
        // second dispose does nothing.
        var sched = this.scheduler;
        this.scheduler = null;

        if (sched != null)
        {
            await sched.Shutdown();
        }
    }

    private async ValueTask ScheduleDatabaseTruncationJobAsync()
    {
        var job = new JobDetailImpl(nameof(DatabaseMaintenanceJob), SystemJobsGroupName, typeof(DatabaseMaintenanceJob));
        // Quartz cron fields are seconds, minutes, hours, day of month, month, day of week and
        // year, so this fires at second 0 of minutes 0, 10, 20, 30, 40 and 50 of every hour.
        var tiggerSchedule = CronScheduleBuilder.CronSchedule("0 0/10 * ? * * *");

        ITrigger trigger = TriggerBuilder.Create()
            .WithIdentity(nameof(DatabaseMaintenanceJob), SystemJobsGroupName)
            .WithSchedule(tiggerSchedule)
            .ForJob(nameof(DatabaseMaintenanceJob), SystemJobsGroupName)
            .Build();

        await ReadyScheduler.ScheduleJob(job, trigger);
    }

    private async ValueTask ScheduleLicenseValidityCheckJobAsync()
    {
        var job = new JobDetailImpl(nameof(LicenseValidityCheckJob), SystemJobsGroupName, typeof(LicenseValidityCheckJob));

        const int DefaultLicenseCheckTaskHourOfDay = 8;
        const int MinLicenseCheckTaskHourOfDay = 0;
        const int MaxLicenseCheckTaskHourOfDay = 23;

        const int DefaultLicenseCheckTaskFrequencyInDays = 1;
        const int MinLicenseCheckTaskFrequencyInDays = 1;
        const int MaxLicenseCheckTaskFrequencyInDays = 30;

        int licenseCheckTaskHourOfDay = MSParameterInfo.LicenseCheckTaskHourOfDay;

        // A configured hour outside 0 to 23 falls back to 8; for example, 24 becomes 8.
        if (licenseCheckTaskHourOfDay > MaxLicenseCheckTaskHourOfDay || licenseCheckTaskHourOfDay < MinLicenseCheckTaskHourOfDay)
        {
            licenseCheckTaskHourOfDay = DefaultLicenseCheckTaskHourOfDay;
        }

        int licenseCheckTaskFrequencyInDays = MSParameterInfo.LicenseCheckTaskFrequencyInDays;

        // A frequency outside 1 to 30 days falls back to 1; for example, 0 or 31 becomes 1.
        if (licenseCheckTaskFrequencyInDays > MaxLicenseCheckTaskFrequencyInDays || licenseCheckTaskFrequencyInDays < MinLicenseCheckTaskFrequencyInDays)
        {
            licenseCheckTaskFrequencyInDays = DefaultLicenseCheckTaskFrequencyInDays;
        }

        var calendarIntervalScheduleBuilder = CalendarIntervalScheduleBuilder.Create().WithIntervalInDays(licenseCheckTaskFrequencyInDays);

        // Today's UTC date at the chosen hour; the offset of UtcNow is zero.
        var startTime = new DateTimeOffset(DateTimeOffset.UtcNow.Year, DateTimeOffset.UtcNow.Month, DateTimeOffset.UtcNow.Day,
            licenseCheckTaskHourOfDay, 0, 0, DateTimeOffset.UtcNow.Offset);

        // The first scheduled run is pushed one interval ahead. With hour 8 and frequency 3 on the
        // 10th, it first fires on the 13th at 08:00 UTC and then every 3 days.
        startTime = startTime.AddDays(licenseCheckTaskFrequencyInDays);

        ITrigger trigger = TriggerBuilder.Create()
            .WithIdentity(nameof(LicenseValidityCheckJob), SystemJobsGroupName)
            .WithSchedule(calendarIntervalScheduleBuilder)
            .StartAt(startTime)
            .ForJob(nameof(LicenseValidityCheckJob), SystemJobsGroupName)
            .Build();

        await ReadyScheduler.ScheduleJob(job, trigger);

        // A run is fired at once, so a license check happens at startup instead of waiting for the
        // first scheduled time.
        await ReadyScheduler.TriggerJob(job.Key);
    }

    private async ValueTask ScheduleRefreshRemotePaUpdateStatusJobAsync()
    {
        var job = new JobDetailImpl(nameof(RefreshRemotePaUpdateStatusJob), SystemJobsGroupName, typeof(RefreshRemotePaUpdateStatusJob));
        // This fires at second 0 of minutes 0, 15, 30 and 45 of every hour.
        var tiggerSchedule = CronScheduleBuilder.CronSchedule("0 0/15 * ? * * *");

        ITrigger trigger = TriggerBuilder.Create()
            .WithIdentity(nameof(RefreshRemotePaUpdateStatusJob), SystemJobsGroupName)
            .WithSchedule(tiggerSchedule)
            .ForJob(nameof(RefreshRemotePaUpdateStatusJob), SystemJobsGroupName)
            .Build();

        await ReadyScheduler.ScheduleJob(job, trigger);
    }
}
