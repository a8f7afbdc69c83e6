/*
 * Runs a Quartz scheduler for three recurring system jobs: database maintenance, license validity
 * checks and a refresh of remote update status. RunAsync must finish before
 * ScheduleSystemJobsAsync, because every scheduling call goes through ReadyScheduler, which throws
 * while no scheduler exists. The injected job factory is set on the scheduler before it starts,
 * and DisposeAsync shuts it down.
 */
using System;
using System.Threading.Tasks;

using Quartz;
using Quartz.Impl;
using Quartz.Spi;

using Serilog;

using Dratavo.Connect.ManagementServer.SchedulerJobs;
using Quartz.Impl.Matchers;

namespace Dratavo.Connect.ManagementServer.Services;

public class SystemJobSchedulerServiceSync : ISystemJobSchedulerServiceSync, IAsyncDisposable
{
    public SystemJobSchedulerServiceSync(IJobFactory jobFactory) => JobFactory = jobFactory;

    public async ValueTask ScheduleSystemJobsAsync()
    {
        await ScheduleDatabaseTruncationJobAsync();
        await ScheduleLicenseValidityCheckJobAsync();
        await ScheduleRefreshRemotePaUpdateStatusJobAsync();
    }

    public async ValueTask RunAsync()
    {
        scheduler = await new StdSchedulerFactory().GetScheduler();
        // The job factory is assigned before Start, so jobs run from the start onward are created
        // through it.
        scheduler.JobFactory = JobFactory;

        await scheduler.Start();
    }

    public async ValueTask DisposeAsync()
    {
        // The field is cleared before shutdown. A second dispose then finds null and returns, and
        // later scheduling calls throw through ReadyScheduler.
        var s = scheduler;
        scheduler = null;

        if (s is not null)
        {
            await s.Shutdown();
        }
    }

    private IScheduler scheduler;

    private IScheduler ReadyScheduler => scheduler ?? throw new Exception("The service is not started");

    private async ValueTask ScheduleDatabaseTruncationJobAsync()
    {
        var databaseTruncationJob = new JobDetailImpl(
            "DatabaseMaintenanceJob",
            SystemJobsGroupName,
            typeof(DatabaseMaintenanceJob));

        // Quartz cron fields are seconds, minutes, hours, day of month, month, day of week and
        // year. Here "0/10" in the minutes field fires at second 0 of minutes 0, 10, 20 and so on,
        // every hour.
        const string cronExpression = "0 0/10 * ? * * *";
        var cronScheduleBuilder = CronScheduleBuilder.CronSchedule(cronExpression);

        var databaseMaintenanceJobTrigger = TriggerBuilder.Create()
            .WithIdentity("DatabaseMaintenanceJob", SystemJobsGroupName)
            .WithSchedule(cronScheduleBuilder)
            .ForJob("DatabaseMaintenanceJob", SystemJobsGroupName)
            .Build();

        await ReadyScheduler.ScheduleJob(databaseTruncationJob, databaseMaintenanceJobTrigger);
    }

    private async ValueTask ScheduleLicenseValidityCheckJobAsync()
    {
        var job = new JobDetailImpl(
            "LicenseValidityCheckJob",
            SystemJobsGroupName,
            typeof (LicenseValidityCheckJob));

        // An hour outside 0 to 23 falls back to 8, and a frequency outside 1 to 30 days falls back
        // to 1.
        var taskHourOfDay = MSParameterInfo.LicenseCheckTaskHourOfDay;
        if (taskHourOfDay > 23 || taskHourOfDay < 0)
        {
            taskHourOfDay = 8;
        }

        var taskFrequencyInDays = MSParameterInfo.LicenseCheckTaskFrequencyInDays;
        if (taskFrequencyInDays > 30 || taskFrequencyInDays < 1)
        {
            taskFrequencyInDays = 1;
        }

        var calendarSchedulerBuilder = CalendarIntervalScheduleBuilder.Create()
            .WithIntervalInDays(taskFrequencyInDays);

        // The start is today at the chosen hour in UTC, then moved forward by the frequency.
        // Example: with hour 8 and frequency 3, a call at 14:00 on day D first fires at 08:00 on
        // day D+3, then every 3 days.
        var startAt = new DateTimeOffset(DateTimeOffset.UtcNow.Year, DateTimeOffset.UtcNow.Month, DateTimeOffset.UtcNow.Day, taskHourOfDay, 0, 0, DateTimeOffset.UtcNow.Offset);
        startAt = startAt.AddDays(taskFrequencyInDays);

        var licenseValidityCheckJobTrigger = TriggerBuilder.Create()
            .WithIdentity("LicenseValidityCheckJob", SystemJobsGroupName)
            .WithSchedule(calendarSchedulerBuilder)
            .StartAt(startAt)
            .ForJob("LicenseValidityCheckJob", SystemJobsGroupName)
            .Build();

        await ReadyScheduler.ScheduleJob(job, licenseValidityCheckJobTrigger);
        // Besides the schedule, the job is fired once right away, so a check runs at startup
        // without waiting for the first trigger.
        await ReadyScheduler.TriggerJob(job.Key);
    }

    private async ValueTask ScheduleRefreshRemotePaUpdateStatusJobAsync()
    {
        var refreshRemotePaUpdateStatusJob = new JobDetailImpl(
            "RefreshRemotePaUpdateStatusJob",
            SystemJobsGroupName,
            typeof(RefreshRemotePaUpdateStatusJob));

        // Same cron form as the maintenance job, but "0/15" fires at second 0 every 15 minutes.
        const string cronExpression = "0 0/15 * ? * * *";
        var cronScheduleBuilder = CronScheduleBuilder.CronSchedule(cronExpression);

        var cronScheduleTrigger = TriggerBuilder.Create()
            .WithIdentity("RefreshRemotePaUpdateStatusJob", SystemJobsGroupName)
            .WithSchedule(cronScheduleBuilder)
            .ForJob("RefreshRemotePaUpdateStatusJob", SystemJobsGroupName)
            .Build();

        await ReadyScheduler.ScheduleJob(refreshRemotePaUpdateStatusJob, cronScheduleTrigger);
    }

    private IJobFactory JobFactory { get; } 

    private const string SystemJobsGroupName = "Connect-System-Jobs";
}
