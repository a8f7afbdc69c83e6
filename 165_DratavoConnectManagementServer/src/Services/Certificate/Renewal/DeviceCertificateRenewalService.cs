/*
 * Renews device certificates by firing a generate, or generate-and-deploy, global action, then
 * records each outcome in the database from a background worker. The two public entry points check
 * the requested certificate ids against the database, the device cache and the user's permissions.
 * They group the accepted certificates into actions and subscribe a result callback that only
 * queues each result and reports that delivery will continue later. One loop, started by
 * Initialize, drains that queue in pages of up to 2500 and saves finished certificates as renewed
 * or failed, retrying on errors. After each page it resumes the callback chain for every queued
 * item. Until Initialize runs, results pile up in the queue unprocessed.
 */
using System.Threading.Channels;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Actions.Global;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.AuditLogging;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.LogicDistribution;
using Dratavo.Connect.ManagementServer.Services.UiNotifications;
using Polly;

namespace Dratavo.Connect.ManagementServer.Services.Certificate.Renewal
{
    public class DeviceCertificateRenewalService : IDeviceCertificateRenewalService, IDisposable
    {
        /// <summary>
        /// One queued action result, kept together with the continuation that must be resumed after
        /// its page has been processed.
        /// </summary>
        protected record DelayedResultProcessingPageItem(
            IActionResultCallbackInfo Callback,
            ActionResultContext ResultContext,
            IResultsDeliveryContinuation Continuation);

        private const int MaxSyncPageSize = 2500;
        /// <summary>
        /// Polly counts these as retries after the first attempt, so a page gets up to six attempts
        /// in total, one second apart.
        /// </summary>
        private const int MaxRetries = 5;
        private const int RetryDelayMs = 1000;
        private ICertificateManagementService certificateManagementService;
        private ICacheManagerDevice cacheManagerDevice;
        private IUserRolesFilteringHelper userRolesFilteringHelper;
        private IGlobalActionFiringService globalActionFiringService;
        private Actions.Global.IGlobalActionService globalActionService;
        private IMsDbContextFactory msDbContextFactory;
        private ActionBrowserNotificationHelper actionBrowserNotificationHelper;
        private CertificateGenerationAndDeploymentAuditLoggingHelper certificateAuditLoggingHelper;
        /// <summary>
        /// Created in Initialize. Cancelling it through Dispose ends the background loop.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private Task backgroundTask;

        /// <summary>
        /// Written by any number of result callbacks and read only by the background loop.
        /// </summary>
        private Channel<DelayedResultProcessingPageItem> renewedCertificatesQueue;

        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

        public DeviceCertificateRenewalService(
            ICertificateManagementService certificateManagementService,
            ICacheManagerDevice cacheManagerDevice,
            IUserRolesFilteringHelper userRolesFilteringHelper,
            IGlobalActionFiringService globalActionFiringService,
            IGlobalActionService globalActionService,
            IMsDbContextFactory msDbContextFactory,
            IBrowserNotificationService browserNotificationService,
            IAuditLoggingService auditLoggingService)
        {
            this.certificateManagementService = certificateManagementService;
            this.cacheManagerDevice = cacheManagerDevice;
            this.userRolesFilteringHelper = userRolesFilteringHelper;
            this.globalActionFiringService = globalActionFiringService;
            this.globalActionService = globalActionService;
            this.msDbContextFactory = msDbContextFactory;
            this.actionBrowserNotificationHelper = new ActionBrowserNotificationHelper(browserNotificationService, this.cacheManagerDevice, this.globalActionService);
            this.certificateAuditLoggingHelper = new CertificateGenerationAndDeploymentAuditLoggingHelper(this.globalActionService, auditLoggingService, this.cacheManagerDevice);

            // SingleReader matches the one background loop. SingleWriter is false because
            // callbacks for different devices may arrive concurrently.
            var channelOptions = new UnboundedChannelOptions { SingleReader = true, SingleWriter = false };
            this.renewedCertificatesQueue = Channel.CreateUnbounded<DelayedResultProcessingPageItem>(channelOptions);
        }

        public void Initialize()
        {
            cancellationTokenSource = new CancellationTokenSource();
            // LongRunning gives the loop a dedicated thread to start on. The token passed here
            // only stops the task from starting if cancellation has already happened.
            backgroundTask = Task.Factory.StartNew(BackgroundWorkerLoopAsync, TaskCreationOptions.LongRunning, cancellationTokenSource.Token);
        }

        public void Dispose()
        {
            // Cancelling aborts a pending wait or ends the loop at its next check. The channel
            // itself is never completed.
            cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// On the UI path shouldThrow stays true. Any missing certificate, certificate without a
        /// device, unusable device or permission failure aborts the whole request before any action
        /// fires.
        /// </summary>
        public async Task InvokeRenewAndDeployCertificatesFromUiAsync(ApplicationDbContext context, IEnumerable<int> certIds, bool deploy, int? userId)
        {
            var certsToRenew = await BuildCertificateRenewalDataAsync(context, certIds);
            await BuildAndTriggerDeviceActionAsync(certsToRenew, deploy, userId);
        }

        /// <summary>
        /// The non-UI path never throws on bad input and always deploys, with no user id.
        /// Certificates that fail a check are skipped, except when ids are missing, as described
        /// below.
        /// </summary>
        public async Task InvokeRenewAndDeployCertificatesAsync(ApplicationDbContext context, IEnumerable<int> certIds)
        {
            var certsToRenew = await BuildCertificateRenewalDataAsync(context, certIds, false);
            await BuildAndTriggerDeviceActionAsync(certsToRenew, true, userId: null);
        }

        private async Task<CertificateRenewRawDataContainer> BuildCertificateRenewalDataAsync(ApplicationDbContext context, IEnumerable<int> certIds, bool shouldThrow = true)
        {
            var certificates = await certificateManagementService.GetDeviceCertificatesByIdAsync(context, certIds.ToList()).ConfigureAwait(false);
            CertificateRenewRawDataContainer certsToRenew = new();

            // Check the returned certs to see if any were not found in the db
            var missingCertIds = certIds.Except(certificates.Select(x => x.Id)).ToList();
            if (missingCertIds.Any())
            {
                Log.Error("Certificate Ids {Join} do not exist in db and cannot be fetched", string.Join(",", missingCertIds));
                if (shouldThrow)
                {
                    throw new EntityNotFoundException(WebEntities.ErrorCode.EntityNotFound, missingCertIds.First());
                }

                return certsToRenew;
            }

            foreach (var cert in certificates)
            {
                // Only the first device link of a certificate is used.
                var associatedDevice = cert.DeviceToCertificates.FirstOrDefault();
                if (associatedDevice is null)
                {
                    Log.Error("Certificate Id {CertId} has no associated device for re-generation", cert.Id);
                    if (shouldThrow)
                    {
                        throw new InvalidStateException(WebEntities.ErrorCode.CertificateNotAssociatedToDevice);
                    }

                    continue;
                }

                var device = cacheManagerDevice.GetDeviceById(associatedDevice.DeviceId);
                // A device that is deleted or not yet approved is treated the same as one absent
                // from the cache.
                if (device is null or { Deleted: true } or { Approved: false })
                {
                    Log.Error("Associated device id {AssociatedDeviceDeviceId} not found for {CertId}", associatedDevice.DeviceId, cert.Id);
                    if (shouldThrow)
                    {
                        throw new EntityNotFoundException(WebEntities.ErrorCode.NotFoundDevice);
                    }

                    continue;
                }

                // Permission is checked per device, so a caller can be refused on some
                // certificates of a batch and allowed on others.
                if (!await DeviceCertificatesProcessingHelper.UserHasPermissionToGenerateDeployOrRenewCertificatesAsync(this.userRolesFilteringHelper, context, device.Id))
                {
                    Log.Error("User does not have sufficient device action permissions to generate device certificates");
                    if (shouldThrow)
                    {
                        throw new ErrorHandling.Exceptions.UnauthorizedAccessException(WebEntities.ErrorCode.DeviceActionInsufficientUserPermissions, "User does not have sufficient device action permissions to generate device certificates");
                    }

                    continue;
                }

                certsToRenew.AddCertificateToRenew(cert.Id, cert.CertificateTemplate.Id, device);
            }

            return certsToRenew;
        }

        private async Task BuildAndTriggerDeviceActionAsync(CertificateRenewRawDataContainer certsToRenew, bool deploy, int? userId)
        {
            // The container calls the delegate once for each group it builds, passing a template
            // id, that group's devices and a map from device id to certificate id.
            await certsToRenew.SplitToActionsAsync(
                async (int templateId, IEnumerable<IDevice> devices, Dictionary<int, int> deviceIdToCertificateIdMapping) =>
                {
                    // The template id is passed to the action builders as a string.
                    var renewalOrGenerateAndDeployAction = deploy
                        ? globalActionService.BuildGenerateAndDeployCertificateAction(templateId.ToString())
                        : globalActionService.BuildGenerateCertificateAction(templateId.ToString());

                    var deviceIds = devices.Select(x => x.Id);

                    // The callback chain is built in layers: browser notifications, then audit
                    // logging, then this service's own handler. Each helper receives the previous
                    // callback and returns the one to pass on.
                    var callback =
                        actionBrowserNotificationHelper.SubscribeForResultsIfRequired(SubscriptionUseCases.DeviceCertificateRenewalService, renewalOrGenerateAndDeployAction, callback: null, deviceIds, userId);

                    callback = certificateAuditLoggingHelper.SubscribeForResultsIfRequired(
                        renewalOrGenerateAndDeployAction,
                        true,
                        userId,
                        callback,
                        deviceIds);

                    // The context bag item carries the user, the action name and the
                    // device-to-certificate map. SetRenewedFlagForAPageAsync relies on this map to
                    // turn each device result back into a certificate id.
                    callback = ActionResultCallback.Subscribe(callback, deviceIds, ActionResultInterruptibleCallbackHandlerAsync, null);
                    callback.RequestContext.Add(new CertificatesRenewalContextBagItem(userId, renewalOrGenerateAndDeployAction.Name, deviceIdToCertificateIdMapping));

                    await globalActionFiringService.ExecuteGlobalAction(devices, renewalOrGenerateAndDeployAction, callback, new RuleRunCtxOptional(null, null, userId));
                });
        }

        /// <summary>
        /// No database work happens here. The result is queued, and DelayedContinuation reports
        /// that delivery continues later, when the background loop calls the stored continuation.
        /// </summary>
        private async Task<CallbackNotificationResult> ActionResultInterruptibleCallbackHandlerAsync(
            IActionResultCallbackInfo callback,
            ActionResultContext resultContext,
            IResultsDeliveryContinuation continuation)
        {
            await EnqueuePageItemAsync(new DelayedResultProcessingPageItem(callback, resultContext, continuation));

            return CallbackNotificationResult.DelayedContinuation;
        }

        /// <summary>
        /// Virtual so a subclass can replace how items are queued. On this unbounded channel
        /// TryWrite only fails after the writer has been completed, and its result is ignored.
        /// </summary>
        protected virtual async ValueTask EnqueuePageItemAsync(DelayedResultProcessingPageItem pageItem)
        {
            renewedCertificatesQueue.Writer.TryWrite(pageItem);
        }

        private async Task BackgroundWorkerLoopAsync(object? state)
        {
            // Every exception thrown while saving a page is retried on a fixed one-second delay,
            // and each retry is logged with its attempt number.
            var pageProcessingRetryPolicy = Polly.Policy
                .Handle<Exception>()
                .WaitAndRetryAsync(MaxRetries, _ => TimeSpan.FromMilliseconds(RetryDelayMs), (exception, timespan, retryAttempt, context) =>
                {
                    Log.Error(exception, "Failed to update certificate renewal status, it was a try {retryAttempt}", retryAttempt);
                });

            while (!cancellationTokenSource.IsCancellationRequested)
            {
                List<DelayedResultProcessingPageItem> resultsPage = new();
                try
                {
                    // Returns false only once the channel is completed and empty. Cancellation
                    // instead throws, which the outer catch logs; the loop condition then ends the
                    // loop.
                    bool hasMore = await renewedCertificatesQueue.Reader.WaitToReadAsync(cancellationTokenSource.Token);
                    if (!hasMore)
                    {
                        Log.Debug("The background job to process certificate renewal results is stopped");
                        break;
                    }

                    // Takes whatever is already queued, up to 2500 items. Anything beyond that
                    // stays in the channel for the next pass.
                    while (renewedCertificatesQueue.Reader.TryRead(out var entry))
                    {
                        resultsPage.Add(entry);
                        if (resultsPage.Count >= MaxSyncPageSize)
                        {
                            break;
                        }
                    }

                    try
                    {
                        // When all attempts fail, the page's database update is dropped, but its
                        // continuations are still resumed below.
                        await pageProcessingRetryPolicy.ExecuteAsync(async _ => await SetRenewedFlagForAPageAsync(resultsPage), cancellationTokenSource.Token);
                    }
                    catch (Exception)
                    {
                        Log.Error("{MaxRetries} attempts to save a page of data were made, dropping the page", MaxRetries);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to update certificate renewal status");
                }

                // Runs after a successful save, an exhausted retry or an exception, so subscribers
                // waiting on these results are not left pending. An empty page does nothing.
                await ContinueCallbackProcessingAsync(resultsPage);
            }
        }

        protected virtual async Task SetRenewedFlagForAPageAsync(List<DelayedResultProcessingPageItem> resultsPage)
        {
            try
            {
                List<CertificateRenewedInfo> renewedInfos = new();
                foreach (var item in resultsPage)
                {
                    var callback = item.Callback;
                    var resultContext = item.ResultContext;

                    // Items missing the renewal context, a certificate result or a cached device
                    // are skipped without logging.
                    bool hasContext = callback.RequestContext.TryGet(out CertificatesRenewalContextBagItem? requestContext);
                    bool hasResult = resultContext.Results.TryGet(out DeviceCertificateResultItem? certificateResultItem);
                    bool hasDevice = cacheManagerDevice.GetDeviceById(resultContext.AssociatedId) is not null;

                    if (hasContext && hasResult && hasDevice)
                    {
                        int deviceId = resultContext.AssociatedId;
                        // The Final flag is passed along with the device id when mapping it back
                        // to its certificate. Devices not found in the map are logged and skipped.
                        if (!requestContext!.TryGetCertificateIdByDeviceId(deviceId, resultContext.Final, out int certificateId))
                        {
                            Log.Error("Unexpected device id: {deviceId}", deviceId);
                            continue;
                        }

                        // Only results marked GenerationFinalResult produce a record. Failed is
                        // the inverse of Success, so a result with Success false is stored as
                        // failed along with its description.
                        if (certificateResultItem!.GenerationFinalResult)
                        {
                            renewedInfos.Add(new CertificateRenewedInfo(certificateId, Failed: !resultContext.Success, resultContext.Description));
                        }
                    }
                }

                // A page with no final results never opens a database context. Otherwise a new
                // context is created for each page, because this runs outside any request.
                if (renewedInfos.Any())
                {
                    using var context = msDbContextFactory.CreateNewApplicationDbContext();
                    await certificateManagementService.SetCertificatesAreRenewedAsync(context, renewedInfos);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to save a page of certificate renewal update");
                // Rethrowing lets the retry policy in the background loop attempt the page again.
                throw;
            }
        }

        protected virtual async Task ContinueCallbackProcessingAsync(List<DelayedResultProcessingPageItem>? resultsPage)
        {
            if (resultsPage is null)
            {
                return;
            }

            foreach (var pageItem in resultsPage)
            {
                try
                {
                    // Each continuation is notified on its own. A failure is logged, and the
                    // remaining items are still notified.
                    await pageItem.Continuation.NotifySubscribersAsync();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to continue callback processing for {deviceId} (call back id: {callbackId})", pageItem.ResultContext.AssociatedId, pageItem.Callback.CallbackId);
                }
            }
        }
    }
}
