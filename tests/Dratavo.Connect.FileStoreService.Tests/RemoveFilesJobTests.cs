using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Quartz.Listener;
using Xunit;
using Dratavo.Connect.FileStoreService.Jobs;

namespace Dratavo.Connect.FileStoreService.Tests;

[Collection(nameof(FileStoreHost))]
public class RemoveFilesJobTests(FileStoreHost host)
{
    private class RunListener : JobListenerSupport
    {
        public TaskCompletionSource<JobExecutionException> Ran { get; } = new();
        public override string Name => nameof(RunListener);

        public override Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken = default)
        {
            Ran.TrySetResult(jobException);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task RemoveFilesJob_IsScheduledEveryFiveMinutes_AndRunsThroughTheServiceProvider()
    {
        Assert.NotNull(host.App);
        var scheduler = await new StdSchedulerFactory().GetScheduler();
        var jobKey = new JobKey(nameof(RemoveFilesJob), SystemJobSchedulerService.SystemJobsGroupName);

        var trigger = (ICronTrigger)Assert.Single(await scheduler.GetTriggersOfJob(jobKey));
        Assert.Equal("0 0/5 * ? * * *", trigger.CronExpressionString);

        var listener = new RunListener();
        scheduler.ListenerManager.AddJobListener(listener, KeyMatcher<JobKey>.KeyEquals(jobKey));
        await scheduler.TriggerJob(jobKey);
        Assert.Null(await listener.Ran.Task.WaitAsync(System.TimeSpan.FromSeconds(30)));
    }
}
