/*
 * Periodically refreshes the LDAP user/group cache by scheduling LdapCachePreloadJob with Quartz.
 * The interval is derived from the cache expiration time so that preloading happens before entries
 * expire. ScheduleJobOnStartupAsync creates the scheduler, RunAsync starts it, and DisposeAsync
 * shuts it down. TriggerJob can force an extra run at any time. When the expiration is under five
 * minutes, no scheduler is created, so all the later calls do nothing.
 */
using System.Reflection;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Serilog;
using Dratavo.Connect.ManagementServer.SchedulerJobs;
using Dratavo.Connect.ManagementServer.Services.Ldap;

namespace Dratavo.Connect.ManagementServer.Services;

public class LdapCachePreloadSchedulerService : ILdapCachePreloadSchedulerService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly IJobFactory jobFactory;
    private IScheduler scheduler;

    private const string LdapCachePreloadJobGroupName = "Connect-LdapCachePreload-Job";
    private const string LdapCachePreloadJobName = "LdapCachePreloadJob";
        
    public LdapCachePreloadSchedulerService(IJobFactory jobFactory)
    {
        this.jobFactory = jobFactory;
    }

    public async Task RunAsync()
    {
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
        var jobName = LdapCachePreloadJobName;
        var intervalMinutes = CalculateInterval(MSParameterInfo.LdapUserGroupCacheExpirationMinutes);
        // This check catches the -1 that CalculateInterval returns for expirations under five
        // minutes.
        if (intervalMinutes <= 0)
        {
            Log.Information("{JobName} was not scheduled as the interval in minutes is too small = {LdapUserGroupCacheExpirationMinutes}", jobName, MSParameterInfo.LdapUserGroupCacheExpirationMinutes);
            return;
        }

        Log.Debug("Scheduling {JobName} for every {IntervalMinutes} minutes", jobName, intervalMinutes);

        scheduler = await new StdSchedulerFactory().GetScheduler();
        scheduler.JobFactory = jobFactory;
            
        var jobDetail = new JobDetailImpl(jobName, LdapCachePreloadJobGroupName, typeof(LdapCachePreloadJob));
        var intervalSchedule = CalendarIntervalScheduleBuilder.Create().WithIntervalInMinutes(intervalMinutes);
        var trigger = TriggerBuilder
            .Create()
            .WithIdentity(jobName, LdapCachePreloadJobGroupName)
            .WithSchedule(intervalSchedule)
            .ForJob(jobName, LdapCachePreloadJobGroupName)
            .StartAt(DateTimeOffset.UtcNow.AddMinutes(1))
            .Build();
        await scheduler.ScheduleJob(jobDetail, trigger);
    }

    public void TriggerJob()
    {
        // An on-demand run is ignored unless the scheduler exists, has been started and has not
        // been shut down.
        if (scheduler is null || !scheduler.IsStarted || scheduler.IsShutdown) return;

        var job = new JobKey(LdapCachePreloadJobName, LdapCachePreloadJobGroupName);
        // This fires the scheduled job once, immediately, using the same job key, and leaves its
        // regular trigger unchanged.
        scheduler.TriggerJob(job);
    }

    /// <summary>
    /// Returns the larger of expiration minus ten and floor(90% of expiration). For example, 60
    /// gives max(50, 54) = 54, 120 gives max(110, 108) = 110, 5 gives max(-5, 4) = 4, and 4 gives
    /// -1.
    /// </summary>
    private static int CalculateInterval(int cacheExpirationInMinutes)
    {
        const int minInterval = 5;
        const double ratio = 0.9;
        const int minus10 = 10;

        if(cacheExpirationInMinutes < minInterval) return -1; // negative value is to indicate error
        var ratioInterval = (int)Math.Floor(cacheExpirationInMinutes * ratio);
        return Math.Max(cacheExpirationInMinutes - minus10, ratioInterval);
    }
}
