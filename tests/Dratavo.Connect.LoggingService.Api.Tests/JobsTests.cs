using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.LoggingService.SelfHost;
using Xunit;

namespace Dratavo.Connect.LoggingService.Api.Tests;

public class JobsTests
{
    [Fact]
    public async Task MaintenanceJobsAreScheduledAndRunThroughTheServices()
    {
        await using var host = await LoggingServiceHost.StartAsync();
        using (var scope = host.App.Services.CreateScope())
        {
            await Program.InitializeJobsAsync(scope.ServiceProvider);
        }
        // Relies on the default factory returning the same named scheduler that
        // InitializeJobsAsync registered the jobs with.
        var scheduler = await new StdSchedulerFactory().GetScheduler();
        try
        {
            var triggers = await Task.WhenAll((await scheduler.GetTriggerKeys(GroupMatcher<TriggerKey>.GroupEquals("LoggingService-System-Jobs")))
                .Select(key => scheduler.GetTrigger(key)));
            var schedule = triggers.Cast<ICronTrigger>().ToDictionary(t => t.JobKey.Name, t => t.CronExpressionString);
            // Quartz cron starts with seconds: second 0 of every 10th minute here, and of every
            // 5th minute for the sync job.
            Assert.Equal("0 0/10 * ? * * *", schedule["DatabaseMaintenanceJob"]);
            Assert.Equal("0 0/5 * ? * * *", schedule["SyncHttpCertificateJob"]);

            // A new HTTPS certificate activated in the database is taken over by the sync job.
            var activated = TestCertificates.IssueServer("ls-activated");
            host.Database.ActiveCertificate = activated;
            await scheduler.TriggerJob(new JobKey("SyncHttpCertificateJob", "LoggingService-System-Jobs"));
            var storage = host.App.Services.GetRequiredService<CertificateInMemoryStorage>();
            var deadline = DateTime.UtcNow.AddSeconds(10);
            // TriggerJob only queues a run, so the thumbprint is polled for up to 10 seconds.
            while (storage.HttpServerCertificateThumbprint != activated.Thumbprint && DateTime.UtcNow < deadline)
            {
                await Task.Delay(100);
            }
            Assert.Equal(activated.Thumbprint, storage.HttpServerCertificateThumbprint);
        }
        finally
        {
            // Shut down even when an assertion fails, so the scheduler does not outlive the test.
            await scheduler.Shutdown();
        }
    }
}
