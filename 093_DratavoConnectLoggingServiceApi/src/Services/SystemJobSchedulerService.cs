/*
 * Schedules the service's two recurring system jobs under the LoggingService-System-Jobs group,
 * using the scheduling logic of the base class with a Quartz job factory.
 */
using System;
using System.Threading.Tasks;
using Quartz.Spi;
using Dratavo.Connect.Common.JobSchedule;
using Dratavo.Connect.LoggingService.Api.Jobs;

namespace Dratavo.Connect.LoggingService.Api.Services
{
    public class SystemJobSchedulerService : JobSchedulerServiceBase, ISystemJobSchedulerService
    {
        private const string SystemJobsGroupName = "LoggingService-System-Jobs";

        protected override string JobsGroupName => SystemJobsGroupName;

        public SystemJobSchedulerService(IJobFactory jobFactory) : base(jobFactory)
        {
        }

        /// <inheritdoc />
        public async Task ScheduleSystemJobsAsync()
        {
            // Quartz cron fields start with seconds: this fires at second 0 of every tenth minute,
            // e.g. 12:00:00 and 12:10:00.
            const string everyTenMinutesCron = "0 0/10 * ? * * *";
            const string everyFiveMinutesCron = "0 0/5 * ? * * *";
            await ScheduleJobInternalAsync(nameof(DatabaseMaintenanceJob), typeof(DatabaseMaintenanceJob), everyTenMinutesCron, default);
            // Certificate sync runs every five minutes; each job is scheduled only after the
            // previous one has been awaited.
            await ScheduleJobInternalAsync(nameof(SyncHttpCertificateJob), typeof(SyncHttpCertificateJob), everyFiveMinutesCron, default);
        }
    }
}
