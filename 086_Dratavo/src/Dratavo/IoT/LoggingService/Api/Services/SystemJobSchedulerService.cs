/*
 * Schedules two recurring Quartz jobs under one group name. DatabaseMaintenanceJob runs every ten
 * minutes and SyncHttpCertificateJob every five minutes, both at second zero.
 */
using System.Threading.Tasks;
using Quartz.Spi;
using Dratavo.IoT.Common.JobSchedule;
using Dratavo.IoT.LoggingService.Api.Jobs;

namespace Dratavo.IoT.LoggingService.Api.Services;

public class SystemJobSchedulerService(IJobFactory jobFactory) : JobSchedulerServiceBase(jobFactory), ISystemJobSchedulerService
{
    private const string SystemJobsGroupName = "LoggingService-System-Jobs";
    protected override string JobsGroupName => SystemJobsGroupName;

    public async Task ScheduleSystemJobsAsync()
    {
        await base.ScheduleJobInternalAsync("DatabaseMaintenanceJob", typeof(DatabaseMaintenanceJob), "0 0/10 * ? * * *");
        await base.ScheduleJobInternalAsync("SyncHttpCertificateJob", typeof(SyncHttpCertificateJob), "0 0/5 * ? * * *");
    }
}
