/*
 * Turns stored report schedules into Quartz jobs and triggers, each named after the schedule Id in
 * one shared job group, and removes or replaces them when a schedule is deleted or changed. Run
 * must be called first because it creates and starts the scheduler that every other public method
 * reaches through ReadyScheduler or the scheduler field. For each schedule, a cron or
 * calendar-interval schedule is built in the schedule's time zone, and the trigger's first fire
 * time is moved forward to come after the current time. Scheduling failures are logged and not
 * rethrown, so a single bad schedule does not stop the others during startup.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Quartz.Spi;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ScheduleEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.SchedulerJobs;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Rules.TimeConditions;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services;

public class ReportJobsSchedulerService : IReportJobsSchedulerService, IAsyncDisposable
{
    /// <summary>
    /// Every job and trigger created here is placed in this group, and deletion only searches this
    /// group.
    /// </summary>
    private const string ReportScheduleJobsGroupName = "Connect-ReportSchedule-Jobs";
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    private IScheduler? scheduler;

    /// <summary>
    /// Reading this before Run has completed throws; inside StartScheduleJobAsync that exception is
    /// caught by the general handler and only logged.
    /// </summary>
    private IScheduler ReadyScheduler
        => scheduler ?? throw new Exception("The service is not started");

    public ReportJobsSchedulerService(IJobFactory jobFactory, IMsDbContextFactory msDbContextFactory, IReportScheduleDatabaseService reportScheduleDatabaseService)
    {
        JobFactory = jobFactory;
        MsDbContextFactory = msDbContextFactory;
        ReportScheduleDatabaseService = reportScheduleDatabaseService;
    }

    private IJobFactory JobFactory { get; }
    private IReportScheduleDatabaseService ReportScheduleDatabaseService { get; }
    private IMsDbContextFactory MsDbContextFactory { get; }

    public async ValueTask StartScheduleJobAsync(ReportSchedule reportSchedule)
    {
        Log.Debug("Start report scheduling for report with Id {ReportScheduleReportId}", reportSchedule.ReportId);

        // The job detail is built outside the try block so that its name is still available to the
        // duplicate-job warning below.
        var jobDetail = CreateReportScheduleJobDetail(reportSchedule);

        try
        {
            // The schedule is built before the trigger, and CreateReportTrigger rewrites
            // reportSchedule.StartDate in place, so the cron fields use the stored start time.
            var schedule = CreateReportSchedule(reportSchedule);
            var trigger = CreateReportTrigger(reportSchedule, schedule, jobDetail);

            await ReadyScheduler.ScheduleJob(jobDetail, trigger);
        }
        catch (InvalidArgumentException e)
        {
            Log.Error(e, "Error occurred while creating report schedule.");
        }
        catch (ObjectAlreadyExistsException)
        {
            Log.Warning("Error scheduling report schedule job. Job is already scheduled with name {JobDetailName}", jobDetail.Name);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error scheduling report schedule job.");
        }
    }

    public async ValueTask ScheduleAllJobsOnStartup()
    {
        Log.Debug("Starting report schedules.");

        var msDatabase = MsDbContextFactory.CreateNewApplicationDbContext();
        // The full list is loaded before any job is scheduled, and each schedule is handled in
        // turn; failures are logged inside StartScheduleJobAsync, so the loop keeps going.
        var reportSchedules = ReportScheduleDatabaseService.GetAllReportSchedules(msDatabase).ToList();

        foreach (var reportSchedule in reportSchedules)
        {
            await StartScheduleJobAsync(reportSchedule);
        }
    }

    public async ValueTask DeleteScheduledJobAsync(ReportSchedule reportSchedule)
    {
        Log.Debug("Deleting report schedule job with associated report Id {ReportScheduleReportId}.", reportSchedule.ReportId);

        await DeleteJobsWithPrefixAsync($"{nameof(ReportScheduleJob)}-{reportSchedule.Id}");
    }

    public async ValueTask UpdateScheduledJobAsync(ReportSchedule reportSchedule)
    {
        Log.Debug("Updating report schedule job with associated report Id {ReportScheduleReportId}.", reportSchedule.ReportId);

        // The old job is deleted before the new one is added, because otherwise ScheduleJob would
        // hit the existing name and only log a warning.
        await DeleteJobsWithPrefixAsync($"{nameof(ReportScheduleJob)}-{reportSchedule.Id}");
        await StartScheduleJobAsync(reportSchedule);
    }

    public async ValueTask Run()
    {
        // The scheduler is created only once, so a second call to Run just starts the existing
        // instance again.
        if (scheduler == null)
        {
            ISchedulerFactory schedulerFactory = new StdSchedulerFactory();
            scheduler = await schedulerFactory.GetScheduler();
            // Jobs are built by the injected factory rather than by Quartz's default one, which
            // lets ReportScheduleJob receive its dependencies.
            scheduler.JobFactory = JobFactory;
        }

        await scheduler.Start();
    }

    public async ValueTask DisposeAsync()
    {
        if (scheduler is not null)
        {
            await scheduler.Shutdown();
        }
    }

    /// <summary>
    /// The trigger uses the job's name as its own identity, which gives exactly one trigger per
    /// job.
    /// </summary>
    private static ITrigger CreateReportTrigger(ReportSchedule reportSchedule, IScheduleBuilder schedule, JobDetailImpl jobDetail)
    {
        Log.Debug("Building report trigger for report {ReportScheduleReportId} that occurs {S}", reportSchedule.ReportId,
            reportSchedule.ReportScheduleOccurence.ToString());
        reportSchedule = UpdateStartDate(reportSchedule);

        if (reportSchedule.ReportScheduleOccurence == ReportScheduleOccurence.Weekly)
        {
            // With a frequency of 1 the cron expression already picks the weekday, so the start
            // date is used as it is. Otherwise the calendar interval counts weeks from StartAt, so
            // the start is moved to the requested weekday: for example, a Wednesday start with
            // DayOfWeek 1 moves ahead five days to the following Monday.
            var nextStartDate = reportSchedule.OccurenceFrequency == 1 ? reportSchedule.StartDate : new DateTimeOffset(GetNextDay(reportSchedule.StartDate.DateTime, reportSchedule.DayOfWeek), reportSchedule.StartDate.Offset);

            return TriggerBuilder.Create().WithIdentity(jobDetail.Name, ReportScheduleJobsGroupName)
                .WithSchedule(schedule)
                .StartAt(nextStartDate)
                .ForJob(jobDetail.Name, ReportScheduleJobsGroupName)
                .Build();
        }

        return TriggerBuilder.Create().WithIdentity(jobDetail.Name, ReportScheduleJobsGroupName)
            .WithSchedule(schedule)
            .StartAt(reportSchedule.StartDate)
            .ForJob(jobDetail.Name, ReportScheduleJobsGroupName)
            .Build();
    }

    /// <summary>
    /// Moves StartDate forward so that the first fire time is after now, and writes the result back
    /// into the same object it returns. StartDate's clock time is read as local time in the
    /// schedule's zone, using that zone's offset at that date.
    /// </summary>
    private static ReportSchedule UpdateStartDate(ReportSchedule inputReportSchedule)
    {
        var currentUtcTime = DateTimeOffset.UtcNow;

        var destinationTimeZone = TimeConditionEvaluator.GetDestinationTimeZone(inputReportSchedule.TimeZoneId) ?? TimeZoneInfo.Utc;

        var timeOffsetEventAt = new DateTimeOffset(inputReportSchedule.StartDate.DateTime, destinationTimeZone.GetUtcOffset(inputReportSchedule.StartDate));
        var eventAtWasInDaylight = destinationTimeZone.IsDaylightSavingTime(inputReportSchedule.StartDate);

        if (!TimeConditionEvaluator.TryConvertToLocalTime(currentUtcTime, inputReportSchedule.TimeZoneId, false, out var currentDestinationTime))
        {
            currentDestinationTime = currentUtcTime;
        }

        var currentTimeIsInDaylight = destinationTimeZone.IsDaylightSavingTime(currentDestinationTime);

        // When the start date and the present fall on different sides of a daylight-saving change,
        // the comparison value is shifted by one hour. This moves it to the present's offset
        // before it is compared with now.
        if (eventAtWasInDaylight && !currentTimeIsInDaylight)
        {
            timeOffsetEventAt = timeOffsetEventAt.AddHours(1);
        }
        else if (!eventAtWasInDaylight & currentTimeIsInDaylight)
        {
            timeOffsetEventAt = timeOffsetEventAt.AddHours(-1);
        }

        // A start that is still in the future keeps its date, and only its offset is set to the
        // zone's offset.
        if (timeOffsetEventAt.CompareTo(currentUtcTime) > 0)
        {
            inputReportSchedule.StartDate =
                new DateTimeOffset(inputReportSchedule.StartDate.DateTime, destinationTimeZone.GetUtcOffset(inputReportSchedule.StartDate));
            return inputReportSchedule;
        }

        // Past starts are moved ahead by whole days. The number of elapsed days is truncated and
        // then increased by one, so a start 10.5 days in the past moves forward 11 days and keeps
        // its time of day.
        var diff = (int)currentUtcTime.Subtract(timeOffsetEventAt).TotalDays + 1;

        inputReportSchedule.StartDate = inputReportSchedule.StartDate.AddDays(diff);
        inputReportSchedule.StartDate =
            new DateTimeOffset(inputReportSchedule.StartDate.DateTime, destinationTimeZone.GetUtcOffset(inputReportSchedule.StartDate));
        return inputReportSchedule;
    }

    private static DateTime GetNextDay(DateTime start, int day)
    {
        // This gives the number of days, from 0 to 6, until the next date whose weekday number
        // equals day; if start already falls on that day, the result is 0 and the date does not
        // change.
        var result = ((day - (int)start.DayOfWeek) + 7) % 7;
        return start.AddDays(result);
    }

    private static IScheduleBuilder CreateReportSchedule(ReportSchedule reportSchedule)
    {
        Log.Debug("Building report schedule for report {ReportScheduleReportId} that occurs {S}", reportSchedule.ReportId,
            reportSchedule.ReportScheduleOccurence.ToString());

        switch (reportSchedule.ReportScheduleOccurence)
        {
            case ReportScheduleOccurence.Monthly:
                return ScheduleBuilderForMonthlyOccurence(reportSchedule);
            case ReportScheduleOccurence.Weekly:
                return ScheduleBuilderForWeeklyOccurence(reportSchedule);
            case ReportScheduleOccurence.Daily:
                return ScheduleBuilderForDailyOccurence(reportSchedule);
            default:
                throw new InvalidArgumentException(ErrorCode.ReportScheduleInvalidReportScheduleOccurence, nameof(ReportSchedule.ReportScheduleOccurence),
                    $"Invalid report schedule occurence {reportSchedule.ReportScheduleOccurence}. ");
        }
    }

    private static IScheduleBuilder ScheduleBuilderForDailyOccurence(ReportSchedule reportSchedule)
    {
        var destinationTimeZone = TimeConditionEvaluator.GetDestinationTimeZone(reportSchedule.TimeZoneId);

        var startDate = reportSchedule.StartDate;
        // Quartz cron fields are second, minute, hour, day-of-month, month and day-of-week, so
        // this fires every day at the start time in the schedule's zone.
        return CronScheduleBuilder.CronSchedule($"{startDate.Second} {startDate.Minute} {startDate.Hour} * * ?")
            .InTimeZone(destinationTimeZone);
    }

    private static IScheduleBuilder ScheduleBuilderForWeeklyOccurence(ReportSchedule reportSchedule)
    {
        var destinationTimeZone = TimeConditionEvaluator.GetDestinationTimeZone(reportSchedule.TimeZoneId);

        if (reportSchedule.OccurenceFrequency != 1)
        {
            // For frequencies other than 1, this fires every N weeks, counted from the trigger's
            // start time.
            return CalendarIntervalScheduleBuilder.Create().WithIntervalInWeeks(reportSchedule.OccurenceFrequency).InTimeZone(destinationTimeZone);
        }

        var startDate = reportSchedule.StartDate;

        // Quartz numbers the weekdays from 1 (Sunday) to 7, and DayOfWeek is one lower, as
        // GetNextDay shows. With "/7" the day fires once a week: DayOfWeek 1 produces "2/7", which
        // means Mondays.
        return CronScheduleBuilder.CronSchedule($"{startDate.Second} {startDate.Minute} {startDate.Hour} ? * {reportSchedule.DayOfWeek + 1}/7 *")
            .InTimeZone(destinationTimeZone);
    }


    private static IScheduleBuilder ScheduleBuilderForMonthlyOccurence(ReportSchedule reportSchedule)
    {
        var destinationTimeZone = TimeConditionEvaluator.GetDestinationTimeZone(reportSchedule.TimeZoneId);

        var startDate = reportSchedule.StartDate;

        // The "L" option fires on the last day of each month. The other options fire on
        // DayOfMonth.
        return reportSchedule.RelativeDay switch
        {
            RelativeDay.Custom => CronScheduleBuilder.CronSchedule($"{startDate.Second} {startDate.Minute} {startDate.Hour} {reportSchedule.DayOfMonth} * ? *")
                .InTimeZone(destinationTimeZone),
            RelativeDay.Last => CronScheduleBuilder.CronSchedule($"{startDate.Second} {startDate.Minute} {startDate.Hour} L * ? *")
                .InTimeZone(destinationTimeZone),
            _ => CronScheduleBuilder.CronSchedule($"{startDate.Second} {startDate.Minute} {startDate.Hour} {reportSchedule.DayOfMonth} * ? *")
                .InTimeZone(destinationTimeZone)
        };
    }

    private static JobDetailImpl CreateReportScheduleJobDetail(ReportSchedule reportSchedule)
    {
        // The job name joins the class name and the schedule Id; DeleteJobsWithPrefixAsync and
        // UpdateScheduledJobAsync rebuild this same string to find the job again.
        var jobDetail = new JobDetailImpl($"{nameof(ReportScheduleJob)}-{reportSchedule.Id}", ReportScheduleJobsGroupName, typeof(ReportScheduleJob));
        // ReportScheduleJob reads the report to run from the job data under this key.
        jobDetail.JobDataMap["ReportIdKey"] = reportSchedule.ReportId;
        return jobDetail;
    }

    private async ValueTask DeleteJobsWithPrefixAsync(string jobKeyPrefix)
    {
        var jobKeysToRemove = (await scheduler!.GetJobKeys(GroupMatcher<JobKey>.GroupEquals(ReportScheduleJobsGroupName)))
            .Where(key => key.Name == jobKeyPrefix || key.Name.StartsWith(jobKeyPrefix + "-"));

        foreach (var jobKeyToRemove in jobKeysToRemove)
        {
            Log.Debug("Deleting report job {JobKeyName}", jobKeyToRemove.Name);
            // Quartz deletes the job together with its triggers, so no trigger needs to be removed
            // separately.
            await scheduler.DeleteJob(jobKeyToRemove);
        }
    }
}
