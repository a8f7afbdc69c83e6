using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Dratavo.Connect.Common.JobSchedule;
using Dratavo.Connect.ManagementServer.Services;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class SystemJobSchedulerTests
{
    /// <summary>
    /// The system jobs the program schedules at start (database maintenance, licence validity,
    /// remote adapter update status); a licence check hour outside 0..23 falls back to 08:00.
    /// </summary>
    [Fact]
    public async Task SystemJobsAreScheduled()
    {
        // Hour 30 is out of range and must fall back to 08:00. These static settings are shared by
        // every test.
        MSParameterInfo.LicenseCheckTaskHourOfDay = 30;
        MSParameterInfo.LicenseCheckTaskFrequencyInDays = 3;
        await using var service = new SystemJobSchedulerServiceSync(new JobFactory(new ServiceCollection().BuildServiceProvider()));
        await service.RunAsync();
        await service.ScheduleSystemJobsAsync();

        // The jobs are read through the default scheduler, so the service must schedule on that
        // same scheduler.
        var scheduler = await new StdSchedulerFactory().GetScheduler();
        var jobs = await scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals("Connect-System-Jobs"));
        Assert.Equal(["DatabaseMaintenanceJob", "LicenseValidityCheckJob", "RefreshRemotePaUpdateStatusJob"], jobs.Select(j => j.Name).Order());

        var maintenance = (ICronTrigger)await scheduler.GetTrigger(new TriggerKey("DatabaseMaintenanceJob", "Connect-System-Jobs"));
        Assert.Equal("0 0/10 * ? * * *", maintenance!.CronExpressionString);
        var licence = (ICalendarIntervalTrigger)await scheduler.GetTrigger(new TriggerKey("LicenseValidityCheckJob", "Connect-System-Jobs"));
        Assert.Equal(3, licence!.RepeatInterval);
        // The first run is three days after today's UTC midnight at 08:00; for example, a run on
        // the 10th starts on the 13th at 08:00 UTC.
        Assert.Equal(DateTime.UtcNow.Date.AddDays(3).AddHours(8), licence.StartTimeUtc.UtcDateTime);
    }
}
