/*
 * Schedules auto-enrollment jobs. A startup call schedules all jobs, single schedules can be
 * started, and discovery jobs are scheduled by schedule, protocol and protocol adapter id. Jobs
 * tied to a rule are updated or deleted through a caller-supplied database context, and owners
 * dispose the service asynchronously.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services;

public interface IAutoEnrollmentJobsSchedulerService : IAsyncDisposable
{
    ValueTask RunAsync();

    /// <summary>
    /// Add job to Run on Startup.
    /// </summary>
    Task ScheduleAllJobsOnStartupAsync();
    Task StartScheduleAsync(AutoEnrollmentSchedule autoEnrollmentSchedule);
    Task ScheduleDiscoveryJobAsync(int autoEnrollmentScheduleId, int protocolId, int protocolAdapterId);
    Task UpdateScheduledJobsAsync(ApplicationDbContext context, int ruleId, InputEnrollmentRuleView inputRuleInputEnrollmentRuleView);
    Task DeleteScheduledJobsAsync(ApplicationDbContext context, int ruleId);
}
