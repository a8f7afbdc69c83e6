/*
 * Runs a recurring Quartz job, ActivityTrackingDbSyncJob, at a fixed interval of seconds taken
 * from MSParameterInfo.ActivityTrackingDbSyncIntervalSeconds. ScheduleJobOnStartupAsync must be
 * called first because it creates the scheduler. RunAsync then starts it, and DisposeAsync shuts
 * it down. Until the scheduler exists, both of those calls return without doing anything.
 */
using System.Reflection;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Serilog;
using Dratavo.Connect.ManagementServer.SchedulerJobs;

namespace Dratavo.Connect.ManagementServer.Services
{
    public class ActivityTrackingDbSyncSchedulerService : IActivityTrackingDbSyncSchedulerService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IJobFactory jobFactory;
        private IScheduler scheduler;
        private const string ActivityTrackingDbSyncJobGroupName = "Connect-ActivityTrackingDbSync-Job";
        private const string ActivityTrackingDbSyncJobName = "ActivityTrackingDbSyncJob";
        
        public ActivityTrackingDbSyncSchedulerService(IJobFactory jobFactory)
        {
            this.jobFactory = jobFactory;
        }

        public async Task RunAsync()
        {
            // This is a no-op if ScheduleJobOnStartupAsync has not yet created the scheduler.
            if (scheduler is null) { return; }
            await scheduler.Start();
        }
        
        public async ValueTask DisposeAsync()
        {
            if (scheduler is null) { return; }
            await scheduler.Shutdown();
        }
        public async Task ScheduleJobOnStartupAsync()
        {
            Log.Debug("Scheduling {ActivityTrackingDbSyncJobName} for every {ActivityTrackingDbSyncIntervalSeconds} seconds", ActivityTrackingDbSyncJobName, MSParameterInfo.ActivityTrackingDbSyncIntervalSeconds);

            scheduler = await new StdSchedulerFactory().GetScheduler();
            // Jobs are instantiated through the injected factory, so ActivityTrackingDbSyncJob can
            // receive its dependencies from it.
            scheduler.JobFactory = jobFactory;

            var jobDetail = new JobDetailImpl(ActivityTrackingDbSyncJobName, ActivityTrackingDbSyncJobGroupName, typeof(ActivityTrackingDbSyncJob));
            var intervalSchedule = CalendarIntervalScheduleBuilder.Create().WithIntervalInSeconds(MSParameterInfo.ActivityTrackingDbSyncIntervalSeconds);
            // The trigger uses the same name and group as the job detail. For example, if it is
            // scheduled at 10:00:00 UTC with a 300-second interval, it fires at 10:01:00, then
            // 10:06:00, and so on.
            var trigger = TriggerBuilder
                .Create()
                .WithIdentity(ActivityTrackingDbSyncJobName, ActivityTrackingDbSyncJobGroupName)
                .WithSchedule(intervalSchedule)
                .ForJob(ActivityTrackingDbSyncJobName, ActivityTrackingDbSyncJobGroupName)
                .StartAt(DateTimeOffset.UtcNow.AddMinutes(1))
                .Build();
            // Registration alone does not fire anything; the job first runs after RunAsync starts
            // the scheduler.
            await scheduler.ScheduleJob(jobDetail, trigger);
        }
    }
}
