using Quartz.Spi;
using Dratavo.Connect.Common.JobSchedule;

namespace Dratavo.Connect.FileStoreService.Jobs;

public class SystemJobSchedulerService(IJobFactory jobFactory) : JobSchedulerServiceBase(jobFactory), ISystemJobSchedulerService
{
    public const string SystemJobsGroupName = "FileStore-System-Jobs";

    /// <summary>
    /// The group this service's jobs go into.
    /// </summary>
    protected override string JobsGroupName => SystemJobsGroupName;

    public async Task ScheduleSystemJobsAsync()
    {
        // Quartz cron, seconds first: second 0 of every fifth minute.
        const string everyFiveMinutesCron = "0 0/5 * ? * * *";
        // The job is named after its class.
        await ScheduleJobInternalAsync(nameof(RemoveFilesJob), typeof(RemoveFilesJob), everyFiveMinutesCron);
    }
}
