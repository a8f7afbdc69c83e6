/*
 * Keeps auto-enrollment schedules running as Quartz jobs in one scheduler group, so each job can
 * be found and deleted by name. RunAsync must be called first: it creates and starts the
 * scheduler, and every scheduling method throws through ReadyScheduler until then. On startup
 * every enabled schedule from the database becomes either a one-time trigger or a recurring search
 * trigger. For a recurring one, the first fire time is moved forward to the next boundary after
 * now. When an enrollment rule changes or is deleted, its search and discovery jobs are removed by
 * name prefix and, on change, created again from the stored schedule.
 */
using Microsoft.EntityFrameworkCore;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Quartz.Spi;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.SchedulerJobs.AutoEnrollment;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Services;

public class AutoEnrollmentJobsSchedulerService : IAutoEnrollmentJobsSchedulerService, IAsyncDisposable
{
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()?.DeclaringType);
    /// <summary>
    /// Stays null until RunAsync runs. DisposeAsync checks it before shutting down, so disposing a
    /// service that was never started does nothing.
    /// </summary>
    private IScheduler scheduler;
    /// <summary>
    /// All search and discovery jobs and triggers go into this group, and DeleteJobsWithPrefixAsync
    /// only lists keys from it.
    /// </summary>
    private const string AutoEnrollmentGroupName = "Connect-AutoEnrollment-Jobs";

    private IJobFactory JobFactory { get; }
    private IAutoEnrollmentScheduleDatabaseService AutoEnrollmentScheduleDatabaseService { get; }
    private IMsDbContextFactory MsDbContextFactory { get; }
    private IRulesDatabaseService RulesDatabaseService { get; }
    /// <summary>
    /// Any call that schedules or deletes a job before RunAsync fails here with "The service is not
    /// started".
    /// </summary>
    private IScheduler ReadyScheduler => scheduler ?? throw new Exception("The service is not started");

    public AutoEnrollmentJobsSchedulerService(
        IJobFactory jobFactory,
        IAutoEnrollmentScheduleDatabaseService autoEnrollmentScheduleDatabaseService,
        IMsDbContextFactory msDbContextFactory,
        IRulesDatabaseService rulesDatabaseService
    )
    {
        JobFactory = jobFactory;
        AutoEnrollmentScheduleDatabaseService = autoEnrollmentScheduleDatabaseService;
        MsDbContextFactory = msDbContextFactory;
        RulesDatabaseService = rulesDatabaseService;
    }

    public async ValueTask RunAsync()
    {
        scheduler = await new StdSchedulerFactory().GetScheduler();
        // The job factory is set before Start so that the scheduler builds every job instance
        // through it.
        scheduler.JobFactory = JobFactory;
        await scheduler.Start();
    }

    public async ValueTask DisposeAsync()
    {
        if (scheduler != null)
        {
            await scheduler.Shutdown();
        }
    }

    public async Task ScheduleAllJobsOnStartupAsync()
    {
        Log.Debug("Starting auto enrollment schedules");
        var autoEnrollmentSchedules = new List<AutoEnrollmentSchedule>();

        // The context is disposed once the list is materialised, so the scheduling loop below
        // holds no database context.
        await using (var context = MsDbContextFactory.CreateNewApplicationDbContext())
        {
            // Disabled schedules are dropped here. StartScheduleAsync would skip them too, but
            // only after building a job detail.
            autoEnrollmentSchedules = AutoEnrollmentScheduleDatabaseService.GetAllAutoEnrollmentSchedules(context).Where(schedule => !schedule.IsDisabled).ToList();
        }

        foreach (var autoEnrollmentSchedule in autoEnrollmentSchedules)
        {
            await StartScheduleAsync(autoEnrollmentSchedule).ConfigureAwait(false);
        }
    }

    public async Task StartScheduleAsync(AutoEnrollmentSchedule autoEnrollmentSchedule)
    {
        var jobDetail = CreateSearchJobDetail(autoEnrollmentSchedule);
        if (autoEnrollmentSchedule.IsDisabled)
        {
            Log.Debug("Not running auto enrollment schedule {Id} because it is disabled", autoEnrollmentSchedule.Id);
            return;
        }

        // A FrequencyInMinutes of zero marks a one-time schedule. Any other value takes the
        // recurring path.
        if (IsRunOnceSchedule(autoEnrollmentSchedule))
        {
            await StartOneTimeScheduleAsync(autoEnrollmentSchedule, jobDetail.Name, jobDetail).ConfigureAwait(false);
        }
        else
        {
            await StartPeriodicScheduleAsync(autoEnrollmentSchedule, jobDetail.Name, jobDetail).ConfigureAwait(false);
        }
    }

    public async Task ScheduleDiscoveryJobAsync(int autoEnrollmentScheduleId, int protocolId, int protocolAdapterId)
    {
        var jobDetail = CreateDiscoveryJobDetail(autoEnrollmentScheduleId, protocolId, protocolAdapterId);
        // The trigger has the same name as the job and fires once, five minutes after the call.
        // Each job name holds the schedule, protocol and adapter ids, so there is one pending
        // discovery per combination.
        var jobTrigger = TriggerBuilder.Create().WithIdentity(jobDetail.Name, AutoEnrollmentGroupName).StartAt(DateTimeOffset.UtcNow.AddMinutes(5)).ForJob(jobDetail.Name, AutoEnrollmentGroupName).Build();
        try
        {
            // Quartz throws ObjectAlreadyExistsException when a job with this key already exists.
            // A second request for the same combination is logged and leaves the first trigger in
            // place.
            await ReadyScheduler.ScheduleJob(jobDetail, jobTrigger).ConfigureAwait(false);
        }
        catch (ObjectAlreadyExistsException)
        {
            Log.Warning("Error scheduling discovery job. Job is already scheduled with name {JobDetailName}", jobDetail.Name);
        }
    }

    public async Task UpdateScheduledJobsAsync(ApplicationDbContext context, int ruleId, InputEnrollmentRuleView inputRuleInputEnrollmentRuleView)
    {
        Log.Debug("Updating auto enrollment jobs for enrollment rule {RuleId}", ruleId);
        var autoEnrollmentSchedule = AutoEnrollmentScheduleDatabaseService.GetAutoEnrollmentSchedule(context, ruleId);
        // The search job's name is fixed per schedule, so it must be deleted before
        // StartScheduleAsync schedules it again. Otherwise ScheduleJob would find the key already
        // taken.
        await DeleteJobsWithPrefixAsync($"{nameof(SearchJob)}-{autoEnrollmentSchedule.Id}").ConfigureAwait(false);
        // Discovery job names continue with "-{protocolId}-{adapterId}", so the dash rule in
        // DeleteJobsWithPrefixAsync catches every discovery job of this schedule.
        await DeleteJobsWithPrefixAsync($"DiscoveryJob-{autoEnrollmentSchedule.Id}").ConfigureAwait(false);
        // The schedule is read again from the database, so a rule that is now disabled stays
        // unscheduled after its jobs were deleted.
        await StartScheduleAsync(autoEnrollmentSchedule).ConfigureAwait(false);
    }

    public async Task DeleteScheduledJobsAsync(ApplicationDbContext context, int ruleId)
    {
        Log.Debug("Deleting auto enrollment jobs for enrollment rule {RuleId}", ruleId);
        var autoEnrollmentSchedule = AutoEnrollmentScheduleDatabaseService.GetAutoEnrollmentSchedule(context, ruleId);
        await DeleteJobsWithPrefixAsync($"{nameof(SearchJob)}-{autoEnrollmentSchedule.Id}").ConfigureAwait(false);
        await DeleteJobsWithPrefixAsync($"DiscoveryJob-{autoEnrollmentSchedule.Id}").ConfigureAwait(false);
    }

    /// <summary>
    /// The job data map carries the schedule id and the enrollment rule id for the SearchJob that
    /// runs.
    /// </summary>
    private static JobDetailImpl CreateSearchJobDetail(AutoEnrollmentSchedule autoEnrollmentSchedule) => new($"{nameof(SearchJob)}-{autoEnrollmentSchedule.Id}", AutoEnrollmentGroupName, typeof(SearchJob))
    {
        JobDataMap =
        {
            ["AutoEnrollmentScheduleId"] = autoEnrollmentSchedule.Id,
            ["EnrollmentRuleId"] = autoEnrollmentSchedule.EnrollmentRuleId
        }
    };

    /// <summary>
    /// Discovery jobs run ExecuteProtocolAdapterActionJob with the "DiscoverDevices" action key.
    /// The schedule id appears only in the name, where the prefix deletion uses it.
    /// </summary>
    private static JobDetailImpl CreateDiscoveryJobDetail(int autoEnrollmentScheduleId, int protocolId, int protocolAdapterId) => new($"DiscoveryJob-{autoEnrollmentScheduleId}-{protocolId}-{protocolAdapterId}", AutoEnrollmentGroupName, typeof(SchedulerJobs.ExecuteProtocolAdapterActionJob))
    {
        JobDataMap =
        {
            ["ProtocolId"] = protocolId,
            ["ProtocolAdapterId"] = protocolAdapterId,
            ["ActionIdKey"] = "DiscoverDevices"
        }
    };

    private async Task DeleteJobsWithPrefixAsync(string jobKeyPrefix)
    {
        // A name matches only when it equals the prefix or continues with a dash, so for schedule 1
        // the prefix "SearchJob-1" does not match "SearchJob-12".
        var jobs = (await ReadyScheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals(AutoEnrollmentGroupName)).ConfigureAwait(false)).Where(key => key.Name == jobKeyPrefix || key.Name.StartsWith(jobKeyPrefix + "-", StringComparison.Ordinal));
        foreach (var jobKey in jobs)
        {
            Log.Debug("Deleting auto enrollment job {JobKeyName}", jobKey.Name);
            await ReadyScheduler.DeleteJob(jobKey).ConfigureAwait(false);
        }
    }

    private async Task StartOneTimeScheduleAsync(AutoEnrollmentSchedule autoEnrollmentSchedule, string jobName, JobDetailImpl jobDetail)
    {
        // A one-time schedule that has already run is never scheduled again, even after a restart
        // or a rule update.
        if (autoEnrollmentSchedule.HasRun)
        {
            Log.Debug("One time auto enrollment schedule {Id} has already been run", autoEnrollmentSchedule.Id);
            return;
        }

        Log.Debug("Starting one time schedule {JobName} at {DateTimeOffset}", jobName, autoEnrollmentSchedule.StartDateTime);
        // With no schedule attached, the trigger fires once at StartDateTime.
        var jobTrigger = TriggerBuilder.Create().WithIdentity(jobName, AutoEnrollmentGroupName).StartAt(autoEnrollmentSchedule.StartDateTime).ForJob(jobName, AutoEnrollmentGroupName).Build();
        await ReadyScheduler.ScheduleJob(jobDetail, jobTrigger).ConfigureAwait(false);
    }

    private async Task StartPeriodicScheduleAsync(AutoEnrollmentSchedule autoEnrollmentSchedule, string jobName, JobDetailImpl jobDetail)
    {
        var startDateTime = autoEnrollmentSchedule.StartDateTime;
        // The stored start is replaced by the next boundary after now, so the recurring trigger
        // does not begin in the past.
        startDateTime = UpdateStartDate(autoEnrollmentSchedule);
        await ScheduleSearchJobAsync(autoEnrollmentSchedule, jobName, jobDetail, startDateTime).ConfigureAwait(false);
    }

    private async Task ScheduleSearchJobAsync(AutoEnrollmentSchedule autoEnrollmentSchedule, string jobName, JobDetailImpl jobDetail, DateTimeOffset startDateTime)
    {
        Log.Debug("Scheduling {JobName} at {DateTimeOffset} for every {FrequencyInMinutes} minutes", jobName, startDateTime, autoEnrollmentSchedule.FrequencyInMinutes);
        // A calendar interval repeats every FrequencyInMinutes from the start time given to the
        // trigger.
        var intervalSchedule = CalendarIntervalScheduleBuilder
            .Create()
            .WithIntervalInMinutes(autoEnrollmentSchedule.FrequencyInMinutes);

        var jobTrigger = TriggerBuilder.Create().WithIdentity(jobName, AutoEnrollmentGroupName).WithSchedule(intervalSchedule).StartAt(startDateTime).ForJob(jobName, AutoEnrollmentGroupName).Build();
        await ReadyScheduler.ScheduleJob(jobDetail, jobTrigger).ConfigureAwait(false);
    }

    private static bool IsRunOnceSchedule(AutoEnrollmentSchedule autoEnrollmentSchedule) => autoEnrollmentSchedule.FrequencyInMinutes == 0;

    /// <summary>
    /// Moves a past start forward by whole periods, then by one more period if the result is still
    /// before now. Example for OneHour: start 10:00, now 13:30. hours is 3.5, which truncates to 3,
    /// giving 13:00. Thirty minutes have passed since 13:00, so the result is 14:00. A start in the
    /// future, or a frequency that matches no case, is returned unchanged.
    /// </summary>
    private static DateTimeOffset UpdateStartDate(AutoEnrollmentSchedule autoEnrollmentSchedule)
    {
        var startDateTimeOffset = autoEnrollmentSchedule.StartDateTime;
        var elapsedTimeFromStart = DateTimeOffset.UtcNow.Subtract(startDateTimeOffset);
        var days = elapsedTimeFromStart.TotalDays;
        var hours = elapsedTimeFromStart.TotalHours;
        var updatedDateTimeOffset = startDateTimeOffset;

        // A start at or after now needs no change.
        if (elapsedTimeFromStart.TotalSeconds > 0)
        {
            // The frequency is compared with TimeFrequency values cast to int, so only those exact
            // minute counts are rolled forward.
            switch (autoEnrollmentSchedule.FrequencyInMinutes)
            {
                case (int)TimeFrequency.OneHour:
                    updatedDateTimeOffset = updatedDateTimeOffset.AddHours((int)hours);
                    updatedDateTimeOffset = AdjustDaylightSavings(startDateTimeOffset, updatedDateTimeOffset);

                    elapsedTimeFromStart = DateTimeOffset.UtcNow.Subtract(updatedDateTimeOffset);
                    if (elapsedTimeFromStart.TotalMinutes > 0)
                    {
                        updatedDateTimeOffset = updatedDateTimeOffset.AddHours(1);
                    }

                    break;
                case (int)TimeFrequency.SixHours:
                    // Six-hour example: start 10:00, now 23:00. 13 hours divided by 6 truncates to
                    // 2 periods, which is 12 hours, giving 22:00. That is still before now, so the
                    // result is 04:00 the next day.
                    updatedDateTimeOffset = updatedDateTimeOffset.AddHours((int)(hours / 6) * 6);
                    updatedDateTimeOffset = AdjustDaylightSavings(startDateTimeOffset, updatedDateTimeOffset);

                    elapsedTimeFromStart = DateTimeOffset.UtcNow.Subtract(updatedDateTimeOffset);
                    if (elapsedTimeFromStart.TotalMinutes > 0)
                    {
                        updatedDateTimeOffset = updatedDateTimeOffset.AddHours(6);
                    }

                    break;
                case (int)TimeFrequency.TwelveHours:
                    updatedDateTimeOffset = updatedDateTimeOffset.AddHours((int)(hours / 12) * 12);
                    updatedDateTimeOffset = AdjustDaylightSavings(startDateTimeOffset, updatedDateTimeOffset);

                    elapsedTimeFromStart = DateTimeOffset.UtcNow.Subtract(updatedDateTimeOffset);
                    if (elapsedTimeFromStart.TotalMinutes > 0)
                    {
                        updatedDateTimeOffset = updatedDateTimeOffset.AddHours(12);
                    }

                    break;
                case (int)TimeFrequency.OneDay:
                    updatedDateTimeOffset = updatedDateTimeOffset.AddHours((int)(hours / 24) * 24);
                    updatedDateTimeOffset = AdjustDaylightSavings(startDateTimeOffset, updatedDateTimeOffset);

                    elapsedTimeFromStart = DateTimeOffset.UtcNow.Subtract(updatedDateTimeOffset);
                    if (elapsedTimeFromStart.TotalMinutes > 0)
                    {
                        updatedDateTimeOffset = updatedDateTimeOffset.AddHours(24);
                    }

                    break;
                case (int)TimeFrequency.OneWeek:
                    // The weekly case counts whole days and applies no daylight-saving adjustment.
                    updatedDateTimeOffset = updatedDateTimeOffset.AddDays(7 * (int)(days / 7));

                    elapsedTimeFromStart = DateTimeOffset.UtcNow.Subtract(updatedDateTimeOffset);
                    if (elapsedTimeFromStart.TotalMinutes > 0)
                    {
                        updatedDateTimeOffset = updatedDateTimeOffset.AddDays(7);
                    }

                    break;
            }
        }

        return updatedDateTimeOffset;
    }

    /// <summary>
    /// Compares the clock times of both offsets against the machine's local time zone. If daylight
    /// saving time is in effect at one of the two times but not the other, the rolled-forward time
    /// moves by one hour toward the start's wall-clock time.
    /// </summary>
    private static DateTimeOffset AdjustDaylightSavings(DateTimeOffset startDateTimeOffset, DateTimeOffset updatedDateTimeOffset)
    {
        var currentTimeZone = TimeZone.CurrentTimeZone;
        var startIsDaylightSavings = currentTimeZone.IsDaylightSavingTime(startDateTimeOffset.DateTime);
        var updatedIsDaylightSavings = currentTimeZone.IsDaylightSavingTime(updatedDateTimeOffset.DateTime);
        if (startIsDaylightSavings && !updatedIsDaylightSavings)
        {
            updatedDateTimeOffset = updatedDateTimeOffset.AddHours(1);
        }

        if (!startIsDaylightSavings && updatedIsDaylightSavings)
        {
            updatedDateTimeOffset = updatedDateTimeOffset.AddHours(-1);
        }

        return updatedDateTimeOffset;
    }
}
