/*
 * Sets a Yellow status on the devices linked to the certificate ids that Quartz passes in the job
 * data map. Execute reads the ids and, if there are any, calls NotifyExpiryByDeviceStatusAsync.
 * That method builds one Set State action whose comment comes from the translation service, then
 * works batch by batch on one database context. For each batch it loads the linked devices, fires
 * the global action for them, and clears the certificates' auto-deploy date.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Quartz;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.Global;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.Database;

namespace Dratavo.Connect.ManagementServer.SchedulerJobs.CertificateAutoRenewal
{
    public class CertificateExpiryNotifyJob : IJob
    {
        /// <summary>
        /// Job data map key for the certificate ids; it has the same value as the deploy job's key.
        /// </summary>
        public const string CertificateIdsKey = "CertificateIds";
        /// <summary>
        /// Translation key whose translated value becomes the status comment.
        /// </summary>
        private const string DeviceStatusCommentTranslationKey = "DeviceCertificateExpiring";

        public CertificateExpiryNotifyJob(IMsDbContextFactory msDbContextFactory,
            IGlobalActionFiringService globalActionFiringService,
            IDeviceCertificateDatabaseService deviceCertificateDatabaseService,
            IActionCreationService actionCreationService,
            ITranslationService translationService)
        {
            MsDbContextFactory = msDbContextFactory;
            GlobalActionFiringService = globalActionFiringService;
            DeviceCertificateDatabaseService = deviceCertificateDatabaseService;
            ActionCreationService = actionCreationService;
            TranslationService = translationService;
        }

        private IMsDbContextFactory MsDbContextFactory { get; }
        private IGlobalActionFiringService GlobalActionFiringService { get; }
        private IDeviceCertificateDatabaseService DeviceCertificateDatabaseService { get; }
        private IActionCreationService ActionCreationService { get; }
        private ITranslationService TranslationService { get; }

        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public async Task Execute(IJobExecutionContext context)
        {
            Log.Information("Executing CertificateExpiryNotifyJob");
            // The ids are materialized once, so the empty check, the counts and the batches all
            // use the same list.
            var certIds = context.JobDetail.JobDataMap.GetEnumerable<int>(CertificateIdsKey).ToList();

            // With no ids the job only logs; it never opens a context or builds the action.
            if (!certIds.Any())
            {
                Log.Information("No certificate assigned for expiry notification");
                return;
            }

            await NotifyExpiryByDeviceStatusAsync(certIds).ConfigureAwait(false);
        }

        private async Task NotifyExpiryByDeviceStatusAsync(List<int> certIds)
        {
            var sw = Stopwatch.StartNew();
            TranslationService.TryGetTranslatedValue(DeviceStatusCommentTranslationKey, out string comment);
            // The action is built once before the loop, and every batch reuses the same Yellow
            // status and comment.
            var paramDictionary = new Dictionary<string, string>
            {
                { "Status", DeviceStatus.Yellow.ToString() },
                { "Comment", comment }
            };
            var setStatusAction = ActionCreationService.CreateAction("Global_SetStatus", "Set State", paramDictionary);
            // Batches use the same size setting as the deploy job,
            // MSParameterInfo.CertificateAutoDeployBatchSize.
            var batches = certIds.SliceBatches(MSParameterInfo.CertificateAutoDeployBatchSize);
            // One context is shared by the device lookups and the date clearing in every batch.
            using (var dbContext = MsDbContextFactory.CreateNewApplicationDbContext())
            {
                var swBatch = Stopwatch.StartNew();
                var processedCount = 0;
                // Unlike the deploy job, this loop has no delay between batches.
                foreach (var batch in batches)
                {
                    List<IDevice> devices = await DeviceCertificateDatabaseService.GetDevicesByCertificateIds(dbContext,
                        batch).ConfigureAwait(false);
                    // Applies the Yellow status to every device returned for this batch.
                    await GlobalActionFiringService.ExecuteGlobalAction(devices, setStatusAction, null, new RuleRunCtxOptional(null, null, null));
                    await DeviceCertificateDatabaseService.ClearCertificatesAutoDeployDateAsync(dbContext, certIds)
                        .ConfigureAwait(false);

                    // Progress counts the certificate ids in the batch, not the affected devices.
                    processedCount += batch.Count;
                    Log.Information("Processed renew of {ProcessedCount}/{CertIdsCount} certs in {SwBatchElapsed}", processedCount, certIds.Count, swBatch.Elapsed);
                    swBatch.Restart();
                }
            }

            Log.Information("Finished executing {CertificateExpiryNotifyJobName} for {CertIdsCount} cert(s) in {SwElapsed}",
                nameof(CertificateExpiryNotifyJob), certIds.Count, sw.Elapsed);
        }
    }
}
