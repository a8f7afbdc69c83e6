/*
 * Declares an asynchronously disposable scheduler contract whose members start, schedule, update
 * and delete jobs; update and delete take the caller's ApplicationDbContext and a rule id, while
 * discovery scheduling takes three ints.
 */
using Quartz;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IAutoEnrollmentJobsSchedulerService : IAsyncDisposable
{
    ValueTask RunAsync();

    Task ScheduleAllJobsOnStartupAsync();

    Task StartScheduleAsync(AutoEnrollmentSchedule autoEnrollmentSchedule);

    Task ScheduleDiscoveryJobAsync(int autoEnrollmentScheduleId, int protocolId, int protocolAdapterId);

    Task UpdateScheduledJobsAsync(ApplicationDbContext context, int ruleId, InputEnrollmentRuleView inputRuleInputEnrollmentRuleView);

    Task DeleteScheduledJobsAsync(ApplicationDbContext context, int ruleId);
}
