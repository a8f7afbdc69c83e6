/*
 * Quartz job that maintains cloud-link agent certificates in two passes over one database context
 * created per run. It first renews the certificates of agents that the database service reports as
 * expiring within the configured number of days, then deletes each certificate set that the
 * database service returns for deletion. Both passes await their calls one at a time. Exceptions
 * inside the run are logged and not rethrown to Quartz.
 */
using System.Reflection;
using Quartz;
using Serilog;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Services.CloudLink;
using Dratavo.IoT.ManagementServer.Services.Database;
using ILogger = Serilog.ILogger;

namespace Dratavo.IoT.ManagementServer.SchedulerJobs;

public class ClaCertificatesCheckJob : IJob
{
    /// <summary>
    /// Logger tagged with the declaring type, so each entry shows which job wrote it.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

    public ClaCertificatesCheckJob(IMsDbContextFactory msDbContextFactory,
                                   ICloudLinkService cloudLinkService,
                                   ICloudLinkDatabaseService cloudLinkDatabaseService)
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
        Log.Debug("Executing ClaCertificatesCheckJob");

        try
        {
            // Both passes and every service call share this context, which is disposed when
            // execution leaves the try block.
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();
            var requiringRenewCertLinkAgents = await CloudLinkDatabaseService.GetCloudLinkAgentsNeedCertRenewAsync(context,
                MSParameterInfo.CloudLinkCertRenewDaysBefore).ConfigureAwait(false);
            if (requiringRenewCertLinkAgents.Count > 0)
            {
                Log.Information("Found {ClasCount} CLAs that has certs expiring in {CloudLinkCertRenewDaysBefore} days",
                    requiringRenewCertLinkAgents.Count, MSParameterInfo.CloudLinkCertRenewDaysBefore);
                foreach (var renewLinkAgent in requiringRenewCertLinkAgents)
                {
                    // An exception from any renewal ends this loop and also skips the deletion
                    // pass until the next run.
                    await CloudLinkService.RenewCloudLinkAgentCertificatesAsync(context, renewLinkAgent).ConfigureAwait(false);
                }
            }

            // Delete the certs now
            var toBeDeletedCerts = await CloudLinkDatabaseService.GetCertificateSetsToDeleteAsync(context).ConfigureAwait(false);
            if (toBeDeletedCerts.Count > 0)
            {
                Log.Information("Found {Count} certificate sets to be deleted", toBeDeletedCerts.Count);
                foreach (var toBeDeleted in toBeDeletedCerts)
                {
                    await CloudLinkService.DeleteCloudLinkAgentCertificatesAsync(context, toBeDeleted).ConfigureAwait(false);
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when executing ClaCertificatesCheckJob");
        }
    }
}
