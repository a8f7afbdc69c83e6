/*
 * Quartz job that renews the device certificates whose IDs are stored in its job data. It splits
 * the IDs into batches and hands each batch, along with one shared database context, to the
 * renewal service. After every batch succeeds, it asks the scheduler service to plan the next
 * auto-renewal jobs. Any exception is logged and swallowed, which also skips that rescheduling.
 */
using Quartz;

using Serilog;

using System.Diagnostics;
using System.Reflection;

using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Certificate.Renewal;
using Dratavo.Connect.ManagementServer.Services.Database;

namespace Dratavo.Connect.ManagementServer.SchedulerJobs.CertificateAutoRenewal;

public class CertificateRenewJob(
    IMsDbContextFactory msDbContextFactory,
    IDeviceCertificateRenewalService deviceCertificateRenewalService,
    IDeviceCertificateDatabaseService deviceCertificateDatabaseService,
    ICertificateJobSchedulerService certificateJobSchedulerService)
    : IJob
{
    /// <summary>
    /// The key used in Quartz.NET's JobDataMap to store a CSV list of certificate IDs.
    ///
    /// Example:
    /// 42, 8, 105
    ///
    /// Read more: https://www.quartz-scheduler.net/documentation/quartz-3.x/tutorial/using-job-data-maps.html
    /// </summary>
    public const string CertificateIdsKey = "CertificateIds";

    /// <summary>
    /// Tags every log entry with CertificateRenewJob as its source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    private IMsDbContextFactory MsDbContextFactory { get; } = msDbContextFactory;
    private IDeviceCertificateRenewalService deviceCertificateRenewalService { get; } = deviceCertificateRenewalService;
    private ICertificateJobSchedulerService CertificateJobSchedulerService { get; } = certificateJobSchedulerService;

    /// <summary>
    /// Quartz Scheduler job to renew certificates.
    /// </summary>
    public async Task Execute(IJobExecutionContext context)
    {
        Log.Information("Executing CertificateRenewJob");

        // The IDs are materialized once, so the emptiness check, the batching and the progress
        // totals all use the same list.
        var certIds = context.JobDetail.JobDataMap.GetEnumerable<int>(CertificateIdsKey).ToList();

        // An empty list ends the run here, before the step that schedules the next renewal jobs.
        if (!certIds.Any())
        {
            Log.Information("No certificate assigned for renewal");
            return;
        }

        await RenewCertificatesAsync(certIds).ConfigureAwait(false);
    }

    
    /// <summary>
    /// Handles the certificate renewal.
    /// It also schedules the next renewal job when it is finished.
    /// </summary>
    private async Task RenewCertificatesAsync(List<int> certIds)
    {
        try
        {
            var sw = Stopwatch.StartNew();

            // Renew certs by chunks of {MSParameterInfo.CertificateAutoRenewalParallelRenew}
            var batches = certIds.SliceBatches(MSParameterInfo.CertificateAutoRenewalParallelRenew);
            int processedCount = 0;

            // One context serves every batch and is disposed before the next jobs are scheduled.
            using (var dbContext = MsDbContextFactory.CreateNewApplicationDbContext())
            {
                var swBatch = Stopwatch.StartNew();

                foreach (var batch in batches)
                {
                    // Each batch is awaited before the next one starts, so batches never overlap.
                    await deviceCertificateRenewalService.InvokeRenewAndDeployCertificatesAsync(dbContext, batch);
                    // With 5 IDs in batches of 2, 2 and 1, the log reads 2/5, then 4/5, then 5/5.
                    processedCount += batch.Count;
                    Log.Information("Processed renew of {ProcessedCount}/{CertIdsCount} certs in {SwBatchElapsed}",
                        processedCount, certIds.Count, swBatch.Elapsed);
                    // The restart makes each progress line report only that batch's duration.
                    swBatch.Restart();
                }
            }

            Log.Information("Finished {CertificateRenewJobName} for {CertIdsCount} cert(s) in {SwElapsed}.",
                nameof(CertificateRenewJob), certIds.Count, sw.Elapsed);

            // This line runs only if every batch finished without throwing.
            await CertificateJobSchedulerService.ScheduleAutoRenewJobsAsync(addDelayBeforeJobExecution: true).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Because the exception is swallowed, Execute still completes normally as far as
            // Quartz can tell.
            Log.Error(e, "Exception when renewing certificates");
        }
    }
}
