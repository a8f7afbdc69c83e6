/*
 * Quartz job that on each scheduled run awaits the injected activity-tracking synchronizer's sync
 * loop, so a run completes only when that loop returns or throws.
 */
using Quartz;
using Dratavo.IoT.ManagementServer.Services.ActivityTracking;

namespace Dratavo.IoT.ManagementServer.SchedulerJobs;

public class ActivityTrackingDbSyncJob : IJob
{
    public ActivityTrackingDbSyncJob(IActivityTrackingDbSynchronizer activityTrackingDbSynchronizer)
    {
        ActivityTrackingDbSynchronizer = activityTrackingDbSynchronizer;
    }

    private IActivityTrackingDbSynchronizer ActivityTrackingDbSynchronizer { get; set; }

    public async Task Execute(IJobExecutionContext jobExecutionContext)
    {
        await ActivityTrackingDbSynchronizer.SyncLoopAsync();
    }
}
