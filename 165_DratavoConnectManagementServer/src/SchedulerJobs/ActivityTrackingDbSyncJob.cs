/*
 * Quartz job that, on each trigger, hands control to the injected activity-tracking database
 * synchronizer and awaits its sync loop; the job keeps no state of its own.
 */
namespace Dratavo.Connect.ManagementServer.SchedulerJobs
{
    using System.Threading.Tasks;
    using Dratavo.Connect.ManagementServer.Services.ActivityTracking;
    using Quartz;

    public class ActivityTrackingDbSyncJob : IJob
    {
        public ActivityTrackingDbSyncJob(IActivityTrackingDbSynchronizer activityTrackingDbSynchronizer)
        {
            ActivityTrackingDbSynchronizer = activityTrackingDbSynchronizer;
        }

        private IActivityTrackingDbSynchronizer ActivityTrackingDbSynchronizer { get; set; }

        public async Task Execute(IJobExecutionContext jobExecutionContext)
        {
            // The job completes only when the synchronizer's loop returns, and any exception from
            // it goes to Quartz.
            await ActivityTrackingDbSynchronizer.SyncLoopAsync();
        }
    }
}
