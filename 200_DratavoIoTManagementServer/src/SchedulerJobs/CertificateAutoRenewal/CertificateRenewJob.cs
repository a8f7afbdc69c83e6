/*
 * Quartz job that renews and deploys the device certificates whose ids were stored in its job
 * data. Execute reads the id list and stops early when it is empty. Otherwise
 * RenewCertificatesAsync slices the ids into batches and hands each batch to the certificate
 * action firing service, one batch at a time, over one shared database context. It logs progress
 * and timing, then asks the scheduler service to force a reschedule of the auto-renew jobs.
 * Exceptions during renewal or rescheduling are logged, not rethrown.
 */
using System.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Quartz;
using Dratavo.ManagementServer.Certificates;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Services;
using Dratavo.IoT.ManagementServer.Services.Certificate;
using Dratavo.IoT.ManagementServer.Services.Database;
using Dratavo.IoT.Common;
using Serilog;
using System.Reflection;

namespace Dratavo.IoT.ManagementServer.SchedulerJobs.CertificateAutoRenewal;

/// <summary>
/// Job to execute Renew and Deploy task on device certificates
/// </summary>
public class CertificateRenewJob : IJob
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

    /// <summary>
    /// Job data key under which the scheduler must store the certificate ids as an enumerable of
    /// int.
    /// </summary>
    public const String CertificateIdsKey = "CertificateIds";

    /// <summary>
    /// Initializes a new instance of <see cref="CertificateRenewJob"/>.
    /// </summary>
    public CertificateRenewJob(IMsDbContextFactory msDbContextFactory, ICertificateActionFiringService certificateActionFiringService, IDeviceCertificateDatabaseService deviceCertificateDatabaseService, ICertificateJobSchedulerService certificateJobSchedulerService)
    {
        MsDbContextFactory = msDbContextFactory;
        CertificateActionFiringService = certificateActionFiringService;
        DeviceCertificateDatabaseService = deviceCertificateDatabaseService;
        CertificateJobSchedulerService = certificateJobSchedulerService;
    }

    private IMsDbContextFactory MsDbContextFactory { get; }

    private ICertificateActionFiringService CertificateActionFiringService { get; }

    private IDeviceCertificateDatabaseService DeviceCertificateDatabaseService { get; }

    private ICertificateJobSchedulerService CertificateJobSchedulerService { get; }

    public async Task Execute(IJobExecutionContext context)
    {
        Log.Information($"Executing {nameof(CertificateRenewJob)}");

        // ToList materializes the ids once, so Any and the later Count calls do not enumerate the
        // source again.
        var certIds = context.JobDetail.JobDataMap.GetEnumerable<int>(CertificateIdsKey).ToList();
        if(!certIds.Any())
        {
            Log.Information("No certificate assigned for renewal");
            return;
        }

        await RenewCertificatesAsync(certIds).ConfigureAwait(false);
    }

    private async Task RenewCertificatesAsync(List<Int32> certIds)
    {
        try
        {
            var sw = Stopwatch.StartNew();

            // Batch size comes from the auto-renewal parallel-renew parameter.
            var batches = BatchingHelper.SliceBatches(certIds, MSParameterInfo.CertificateAutoRenewalParallelRenew);

            var processedCount = 0;
            // A single context serves every batch and is disposed only after the loop ends.
            using (var dbContext = MsDbContextFactory.CreateNewApplicationDbContext())
            {
                var swBatch = Stopwatch.StartNew();
                foreach (var batch in batches)
                {
                    // Each batch is awaited before the next starts, so batches never overlap on
                    // the shared context.
                    await CertificateActionFiringService.InvokeRenewAndDeployCertificatesAsync(dbContext, batch, false, null, false).ConfigureAwait(false);
                    processedCount += batch.Count;
                    Log.Information("Processed renew of {ProcessedCount}/{CertIdsCount} certs in {SwBatchElapsed}", processedCount, certIds.Count, swBatch.Elapsed);
                    swBatch.Restart();
                }
            }
            Log.Information("Finished {CertificateRenewJobName} for {CertIdsCount} cert(s) in {SwElapsed}.", nameof(CertificateRenewJob), certIds.Count, sw.Elapsed);
            // This runs only if every batch finished without throwing. A failed batch jumps to the
            // catch and skips the reschedule.
            await CertificateJobSchedulerService.ScheduleAutoRenewJobsAsync(forceReschedule: true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception when renewing certificates");
        }
    }
}
