/*
 * Quartz job that checks CloudLink agent certificates in two passes over one newly created
 * application database context. It first asks the database service for agents whose certificates
 * fall within the configured renewal window and renews each one through the CloudLink service. It
 * then fetches the certificate sets due for deletion and deletes each one. Both passes share the
 * same context, and renewals always run before deletions. Any exception from either pass is logged
 * and swallowed, so Quartz sees the run as completed and the rest of that run's items are skipped.
 */
namespace Dratavo.Connect.ManagementServer.SchedulerJobs
{
    using System;
    using System.Reflection;
    using System.Threading.Tasks;
    using Dratavo.Connect.ManagementServer.Database;
    using Dratavo.Connect.ManagementServer.Services.CloudLink;
    using Dratavo.Connect.ManagementServer.Services.Database;
    using Quartz;
    using Serilog;

    public class ClaCertificatesCheckJob : IJob
    {
        /// <summary>
        /// Logger scoped to the declaring type, which reflection finds from the static initializer.
        /// </summary>
        private static readonly ILogger Log =
            Serilog.Log.ForContext(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public ClaCertificatesCheckJob(IMsDbContextFactory msDbContextFactory, ICloudLinkService cloudLinkService, ICloudLinkDatabaseService cloudLinkDatabaseService)
        {
            MsDbContextFactory = msDbContextFactory;
            CloudLinkService = cloudLinkService;
            CloudLinkDatabaseService = cloudLinkDatabaseService;
        }

        private IMsDbContextFactory MsDbContextFactory { get; }

        private ICloudLinkService CloudLinkService { get; }

        private ICloudLinkDatabaseService CloudLinkDatabaseService { get; }

        public async Task Execute(IJobExecutionContext jobContext)
        {
            Log.Debug($"Executing {nameof(ClaCertificatesCheckJob)}");

            try
            {
                // The context is disposed when Execute leaves, including on the exception path, so
                // every call below must finish before then.
                using var context = MsDbContextFactory.CreateNewApplicationDbContext();

                // MSParameterInfo.CloudLinkCertRenewDaysBefore is the look-ahead in days, and the
                // same value appears in the log message below.
                var cloudLinkAgentsToRenew =
                    await CloudLinkDatabaseService
                        .GetCloudLinkAgentsNeedCertRenewAsync(context, MSParameterInfo.CloudLinkCertRenewDaysBefore)
                        .ConfigureAwait(false);

                if (cloudLinkAgentsToRenew.Count > 0)
                {
                    Log.Information(
                        "Found {ClasCount} CLAs that has certs expiring in {CloudLinkCertRenewDaysBefore} days",
                        cloudLinkAgentsToRenew.Count, MSParameterInfo.CloudLinkCertRenewDaysBefore);

                    // Renewals run one at a time. A failure on one agent ends this loop and skips
                    // the deletion pass through the catch below.
                    foreach (var agent in cloudLinkAgentsToRenew)
                    {
                        await CloudLinkService.RenewCloudLinkAgentCertificatesAsync(context, agent)
                            .ConfigureAwait(false);
                    }
                }

                // The deletion pass runs whether or not any renewals were found.
                var certSetsToDelete = await CloudLinkDatabaseService.GetCertificateSetsToDeleteAsync(context)
                    .ConfigureAwait(false);

                if (certSetsToDelete.Count > 0)
                {
                    Log.Information("Found {Count} certificate sets to be deleted", certSetsToDelete.Count);

                    foreach (var certSet in certSetsToDelete)
                    {
                        await CloudLinkService.DeleteCloudLinkAgentCertificatesAsync(context, certSet)
                            .ConfigureAwait(false);
                    }

                    return;
                }
            }
            catch (Exception e)
            {
                // The error is logged, not rethrown, so the scheduler does not see this run as
                // failed.
                Log.Error(e, $"Exception when executing {nameof(ClaCertificatesCheckJob)}");
            }
        }
    }
}
