/*
 * Deploys certificates to the devices associated with them, for the certificate ids that Quartz
 * passes in the job data map. Execute reads the ids and hands them to DeployCertificatesAsync.
 * That method walks the ids in batches on one database context, groups each batch's device
 * associations by certificate thumbprint and category, and fires one deploy action per group. Each
 * deploy action carries a result callback. When DeployCallbackHandlerAsync sees a final failed
 * deployment, SetDeviceStatusErrorAsync fires a cached global Set State action that turns the
 * device Red, with the error text as its comment.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Quartz;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Actions.Global;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.Database;

namespace Dratavo.Connect.ManagementServer.SchedulerJobs.CertificateAutoRenewal
{
    public class CertificateAutoDeployJob : IJob
    {
        /// <summary>
        /// Job data map key under which the scheduler stores this job's certificate ids; Execute
        /// reads them as a sequence of ints.
        /// </summary>
        public const string CertificateIdsKey = "CertificateIds";

        public CertificateAutoDeployJob(
            IMsDbContextFactory msDbContextFactory,
            ICertificateActionFiringService certificateActionFiringService,
            IDeviceCertificateDatabaseService deviceCertificateDatabaseService,
            IGlobalActionFiringService globalActionFiringService,
            IActionCreationService actionCreationService)
        {
            MsDbContextFactory = msDbContextFactory;
            CertificateActionFiringService = certificateActionFiringService;
            DeviceCertificateDatabaseService = deviceCertificateDatabaseService;
            GlobalActionFiringService = globalActionFiringService;
            ActionCreationService = actionCreationService;
        }

        private IMsDbContextFactory MsDbContextFactory { get; }
        private ICertificateActionFiringService CertificateActionFiringService { get; }
        private IDeviceCertificateDatabaseService DeviceCertificateDatabaseService { get; }
        private IGlobalActionFiringService GlobalActionFiringService { get; }
        private IActionCreationService ActionCreationService { get; }

        /// <summary>
        /// One logger shared by every instance, with the declaring class as its source context.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public async Task Execute(IJobExecutionContext context)
        {
            Log.Information("Executing CertificateAutoDeployJob");
            // The ids are materialized once, so the empty check, the total count in the logs and
            // the batching all use the same list.
            var certIds = context.JobDetail.JobDataMap.GetEnumerable<int>(CertificateIdsKey).ToList();

            // An empty id list ends the run after a log line, before any database context is
            // opened.
            if (!certIds.Any())
            {
                Log.Information("No certificate assigned for auto deployment");
                return;
            }

            await DeployCertificatesAsync(certIds).ConfigureAwait(false);
        }

        /// <summary>
        /// Processes the ids batch by batch and logs the elapsed time for each batch and for the
        /// whole run.
        /// </summary>
        private async Task DeployCertificatesAsync(List<int> certIds)
        {
            var sw = Stopwatch.StartNew();
            var batchSize = MSParameterInfo.CertificateAutoDeployBatchSize;
            // Each association lookup below covers only one batch, whose size comes from
            // MSParameterInfo.CertificateAutoDeployBatchSize.
            var batches = certIds.SliceBatches(batchSize);
            Log.Information("Deploying certificate for {CertIdsCount} devices", certIds.Count);
            // A single context serves every batch lookup and every deploy trigger, and it is
            // disposed only after the last batch.
            using (var dbContext = MsDbContextFactory.CreateNewApplicationDbContext())
            {
                var swBatch = Stopwatch.StartNew();
                var processedCount = 0;
                foreach (var batch in batches)
                {
                    var associations = await DeviceCertificateDatabaseService.GetDeviceAssociationsByCertificateIdsAsync(dbContext, batch).ConfigureAwait(false);
                    // A batch with no associations continues before the progress counter and the
                    // delay, so processedCount can end below certIds.Count.
                    if (!associations.Any())
                    {
                        Log.Information("{BatchCount} cert(s) has no device associated for deployment", batch.Count);
                        continue;
                    }

                    // Associations that share a thumbprint and a category become one group and one
                    // deploy action. For example, (device 1, A, X), (device 2, A, X) and (device
                    // 3, B, X) give two groups, and devices 1 and 2 share the first. An
                    // association without a Certificate yields a null thumbprint in the key.
                    var certGroups = associations.GroupBy(x => (x.Certificate?.Thumbprint, x.Certificate?.Category));
                    foreach (var certGroup in certGroups)
                    {
                        var devices = certGroup.Select(x => x.Device);

                        // Groups with a null or blank thumbprint are logged and skipped; this
                        // includes the group of associations that have no certificate.
                        if (string.IsNullOrWhiteSpace(certGroup.Key.Thumbprint))
                        {
                            Log.Warning("Skipping deployment: association group {GroupThumbprint}, {GroupCategory} has no certificate thumbprint.", certGroup.Key.Thumbprint, certGroup.Key.Category);
                            continue;
                        }

                        if (devices.Any())
                        {
                            // The callback is created for the group's device ids so that each
                            // device's result reaches DeployCallbackHandlerAsync.
                            var callback = ActionResultCallback.Create(devices.Select(x => x.Id), DeployCallbackHandlerAsync);
                            // The deploy is fired with no rule, no user and no data collection;
                            // the category and thumbprint come from the group key.
                            await CertificateActionFiringService.TriggerCertificateDeployActionAsync(dbContext, 
                                certGroup.Key.Category, devices, callback, ruleId: null, collectData: false, userId: null, thumbprint: certGroup.Key.Thumbprint).ConfigureAwait(false);
                        }
                    }

                    // Progress counts the certificate ids in the batch, not devices or groups.
                    processedCount += batch.Count;
                    Log.Information("Processed renew of {ProcessedCount}/{CertIdsCount} certs in {SwBatchElapsed}", processedCount, certIds.Count, swBatch.Elapsed);
                    // The run pauses for MSParameterInfo.CertificateAutoDeployDelayMs after every
                    // batch that had associations, including the last one.
                    await Task.Delay(MSParameterInfo.CertificateAutoDeployDelayMs).ConfigureAwait(false);
                    // Restarted after the pause, so the next batch's logged time does not include
                    // the delay.
                    swBatch.Restart();
                }
            }

            Log.Information("Finished executing {CertificateAutoDeployJobName} for {CertIdsCount} cert(s) in {SwElapsed}",
                nameof(CertificateAutoDeployJob), certIds.Count, sw.Elapsed);
        }

        /// <summary>
        /// Acts only on a final result that holds a DeviceCertificateResultItem with status
        /// DeploymentFailed. Intermediate results, other result types and other statuses are
        /// ignored. AssociatedId is used as the device id.
        /// </summary>
        private async Task DeployCallbackHandlerAsync(IActionResultCallbackInfo callback, ActionResultContext resultContext)
        {
            if (resultContext.Final &&
                resultContext.Results.TryGet(out DeviceCertificateResultItem certificateResults) &&
                certificateResults.Result.DeploymentStatus == DeploymentStatus.DeploymentFailed)
            {
                await SetDeviceStatusErrorAsync(resultContext.AssociatedId, certificateResults.Result.ErrorMessage);
            }
        }

        /// <summary>
        /// Builds a Global_SetStatus action that sets one device to Red, with the error message
        /// passed through TruncateTo(245) as the comment.
        /// </summary>
        private async Task SetDeviceStatusErrorAsync(int deviceId, string errorMessage)
        {
            var paramDictionary = new Dictionary<string, string>
            {
                { "Status", DeviceStatus.Red.ToString() },
                { "Comment", errorMessage.TruncateTo(245) }
            };
            var actions = ActionCreationService.CreateAction("Global_SetStatus", "Set State", paramDictionary);
            // Runs the action for the single device through the cached global action path, with an
            // empty rule run context.
            await GlobalActionFiringService.ExecuteGlobalActionCached([deviceId], actions, null, new RuleRunCtxOptional(null, null, null));
        }
    }
}
