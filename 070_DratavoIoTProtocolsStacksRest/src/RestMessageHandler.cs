/*
 * Runs the REST protocol stack's message handling: bulk device actions, webhook receiver health
 * and settings, and installer arguments. Bulk actions are checked, each request is registered with
 * MessageExpirationHandler, full batches are sent at once, and leftovers wait in
 * BulkActionAccumulator until a batch fills or the manager's timer fires.
 * ExecuteBulkActionRequestAsync sends one HTTP request per batch, holding a rate-limiting lease
 * when options exist. On any failure, SendErrorResponsesForBulkActionFailureAsync routes one error
 * message per device. All reads and writes of BulkActionAccumulator happen while holding
 * BulkActionAccumulatorSemaphore, and every HTTP send runs after it is released.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.RateLimiting;
using BlushingPenguin.JsonPath;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.JsonXmlUtilities;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.TasksTools;
using Dratavo.IoT.Protocols.Utilities.Connections;
using Dratavo.IoT.Protocols.Utilities.JsonParser;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.RestUtilities;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.JsonParser;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;
using Dratavo.IoT.Protocols.Utilities.NetworkLocator;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;
using Dratavo.IoT.Protocols.Utilities.PACommon.ParserObjects;
using Dratavo.IoT.Protocols.Utilities.PACommon.RateLimiting;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;
using Dratavo.IoT.Protocols.Stacks.Rest.StateMachines;
using IRestConnection = Dratavo.IoT.Protocols.Stacks.Rest.Utilities.IRestConnection;
using RestConnection = Dratavo.IoT.Protocols.Stacks.Rest.Utilities.RestConnection;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    /// <summary>
    ///     Class responsible for managing REST API messages and interaction with the HTTP Server Agent
    /// </summary>
    public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>, IMessageHandler<WebhookAsyncResponseData>, IMessageHandler<PresenceRegistrationMsg>, IPicMessagesSender
    {
        /// <summary>
        /// Sends the batched HTTP requests in ExecuteBulkActionRequestAsync.
        /// </summary>
        private RestHttpConnection HttpConnection { get; set; }
        /// <summary>
        /// Stays null until SetWebhookReceiverHandler is called; while it is null, the health check
        /// reports the webhook receiver as not available.
        /// </summary>
        private WebhookReceiverHandler WhrHandler { get; set; }
        private PicPeriodicJob PicPeriodicJob { get; set; }
        /// <summary>
        /// The certificate count this stack reports to the base handler.
        /// </summary>
        protected override int ExpectedNumberOfCertificates => 3;
        private WhrHealthCheck WhrHealthCheck { get; } = new WhrHealthCheck();

        private const int NewDevicesMessageDelayMs = 100;
        private FileFromDeviceDownloader fileFromDeviceDownloader { get; }

        /// <summary>
        /// Read from RestStateObject on every access rather than cached, so a changed setting
        /// applies to the next batching decision.
        /// </summary>
        private static int MaxDevicesPerBatchRequest => RestStateObject.Instance.BulkActionSettings.MaxDevicesPerBatchRequest;
        private static int MaxAccumulationTimePerBatchRequestMs => RestStateObject.Instance.BulkActionSettings.MaxAccumulationTimePerBatchRequestMs;

        private BaseFirmwareUpdateChecker<ReqRespDefinition> FwUpdateChecker { get; }

        private const int BulkImportBatchSize = 5;
        private SemaphoreSlim BulkImportDevicesSemaphore { get; } = new SemaphoreSlim(1, 1);
        private NetworkScannerProcessor currentNetworkScannerProcessor;
        private object currentNetworkScannerProcessLocker = new object();
        /// <summary>
        /// Holds at most one pending RestBulkActionManager per key (API ID, instance ID, message
        /// ID, common payload). Although the dictionary is concurrent, each get-or-add, fill check
        /// and remove sequence runs under BulkActionAccumulatorSemaphore so these steps are atomic
        /// as a group.
        /// </summary>
        private ConcurrentDictionary<RestBulkActionDictionaryKey, RestBulkActionManager> BulkActionAccumulator { get; } = [];
        /// <summary>
        /// A count of one makes this an async mutex; unlike a lock, it can be awaited with
        /// WaitAsync.
        /// </summary>
        private SemaphoreSlim BulkActionAccumulatorSemaphore { get; } = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The periodic job and the file downloader take their settings from RestStateObject. The
        /// firmware checker is started with the interval and timeout from the firmware settings
        /// before its version-check and completion events are subscribed.
        /// </summary>
        public RestMessageHandler() : base(RestStateObject.Instance)
        {
            PicPeriodicJob = new PicPeriodicJob(RestStateObject.Instance, this, TimeProvider.System, new MultiTaskTrackerFactory(), StatisticsService.Instance);

            fileFromDeviceDownloader = new FileFromDeviceDownloader(RestStateObject.Instance.FileDownloadFromDeviceSettings);

            FwUpdateChecker = new BaseFirmwareUpdateChecker<ReqRespDefinition>();

            FwUpdateChecker.Start(RestStateObject.Instance.FirmwareUpdateSettings.UpdateCheckIntervalSeconds,
                                  RestStateObject.Instance.FirmwareUpdateSettings.UpdateCheckTimeoutSeconds);

            FwUpdateChecker.OnGetFwVersionStringAsync += CheckFirmwareAsync;
            FwUpdateChecker.OnFwUpdateCompleted += OnFwUpdateCompleted;
        }

        private CustomCertificateDeployOrchestrator CustomCertificateDeployOrchestrator { get; set; }

        /// <summary>
        /// Disposes the periodic job and the firmware checker before the base handler closes.
        /// </summary>
        public override void Close()
        {
            this.PicPeriodicJob.Dispose();
            FwUpdateChecker.Dispose();

            base.Close();
        }

        public void SetWebhookReceiverHandler(WebhookReceiverHandler handler)
        {
            WhrHandler = handler;
        }

        /// <summary>
        /// Returns true only when an API ID is given and that API defines the message as batchable;
        /// a missing API definition yields null through the null-conditional call, which also gives
        /// false.
        /// </summary>
        protected override bool CanMessageBeProcessedInBulk(InputNG batchMsg)
        {
            if (string.IsNullOrWhiteSpace(batchMsg.ApiId))
            {
                return false;
            }
            ReqRespDefinition messageDefinition = RestStateObject.Instance.GetApiDefinitions(batchMsg.ApiId)?.GetMessageDefinition(batchMsg.MessageId);
            return messageDefinition != null && messageDefinition.IsBatchable;
        }

        /// <summary>
        /// Example with MaxDevicesPerBatchRequest = 10 and 25 requests: two full batches (indices
        /// 0–9 and 10–19) are sent at once, and the last 5 are accumulated. With 20 requests both
        /// batches are sent and nothing is accumulated.
        /// </summary>
        protected override async Task ProcessBulkMessageAsync(InputNG batchMsg, IList<uint> requestIds, IList<string> deviceIds)
        {
            (bool isValid, RestAPI apiDefinitions, ReqRespDefinition messageDefinition, RestSettings settings, string validationError) =
                ValidateRestBulkActionRequirements(batchMsg.ApiId, batchMsg.ApiInstanceId, batchMsg.MessageId, requestIds, deviceIds);
            // Validation failure sends an error for every request before any of them is registered
            // for expiration tracking.
            if (!isValid)
            {
                await SendErrorResponsesForBulkActionFailureAsync(validationError, requestIds, deviceIds, batchMsg.Connection, batchMsg.DeviceType, batchMsg.ApiId, batchMsg.ApiInstanceId).ConfigureAwait(false);
                return;
            }
            // for each device in the incoming bulk action, add the request to the message expiration handler to track for timeouts
            for (int deviceIdx = 0; deviceIdx < requestIds.Count; deviceIdx++)
            {
                // The final callback signals a token return to the rate limiter, but only when the
                // API uses MaxDeviceRequestsInProgress options with UseSharedLeaseClearing set.
                RestBulkActionRequestExpirationInfo messageExpirationInfo = new RestBulkActionRequestExpirationInfo(
                   batchMsg.UnixTransactionExpiryTime,
                   batchMsg.Connection,
                   deviceIds[deviceIdx],
                   batchMsg.DeviceType,
                   batchMsg.ApiId,
                   batchMsg.ApiInstanceId,
                   apiDefinitions.ConnectionStatusPropertyPath,
                   apiDefinitions.ConnectionStatusPropertyValue,
                   messageDefinition,
                   () =>
                   {
                       if (((BaseApiDefinitions)apiDefinitions).RateLimitingOptions is
                           MaxDeviceRequestsInProgressRateLimitingOptions
                           {
                               UseSharedLeaseClearing: true,
                           })
                       {
                           RestStateObject.Instance.RateLimitingModule.SignalTokenReturn(
                               batchMsg.ApiId,
                               batchMsg.ApiInstanceId);
                       }
                   });

                // Tracked per request ID, so each device's request can time out on its own.
                MessageExpirationHandler.Add(requestIds[deviceIdx], messageExpirationInfo);
            }

            IList<uint> remainingRequestIds;
            IList<string> remainingDeviceIds;
            // if the bulk action was escalated due to a fully loaded batch (see HandleMessageAsync), the original requests will already include
            // at least MaxDevicesPerBatchRequest request IDs. Execute requests immediately for each full batch-worth of request IDs...
            if (requestIds.Count >= MaxDevicesPerBatchRequest)
            {
                // if more than one batch-worth of requests was provided...
                int numRequestsToExecuteImmediately = requestIds.Count / MaxDevicesPerBatchRequest;
                for (int i = 0; i < numRequestsToExecuteImmediately; i++)
                {
                    // For batch i the window starts at i * MaxDevicesPerBatchRequest, e.g. 10 for
                    // the second batch of size 10.
                    int skipSize = i * MaxDevicesPerBatchRequest;
                    RestBulkRequestObject bulkRequestObject = new RestBulkRequestObject();
                    bulkRequestObject.AddRequests(requestIds.Skip(skipSize).Take(MaxDevicesPerBatchRequest).ToList(),
                                                  deviceIds.Skip(skipSize).Take(MaxDevicesPerBatchRequest).ToList());
                    await ExecuteBulkActionRequestAsync(batchMsg, bulkRequestObject).ConfigureAwait(false);
                }

                // save off any remaining requests so they can be accumulated and sent with the next bulk action request
                remainingRequestIds = requestIds.Skip(numRequestsToExecuteImmediately * MaxDevicesPerBatchRequest).ToList();
                remainingDeviceIds = deviceIds.Skip(numRequestsToExecuteImmediately * MaxDevicesPerBatchRequest).ToList();

                if (remainingRequestIds.Count == 0)
                {
                    // if no requests remain to be accumulated, exit now.
                    // Otherwise, we'll check the accumulators in the next step.
                    return;
                }
            }
            else
            {
                // no requests to be executed immediately, so accumulate all provided requests
                remainingRequestIds = requestIds;
                remainingDeviceIds = deviceIds;
            }

            // any remaining requests will accumulate in a dictionary until there are either
            // enough to fill a batch request, or the maximum batch-accumulation time has elapsed.
            List<BaseParserObject> objects = new List<BaseParserObject> { batchMsg, settings, new RestBulkRequestObject() };
            // The payload is built with an empty RestBulkRequestObject, so the text has no request
            // or device IDs. Used in the key, it lets only actions with the same shared payload be
            // combined into one batch.
            string commonPayloadWithoutRequestAndDeviceIds = JsonParserUtilsNG.GetPayload(objects,
                                                                                         messageDefinition.PayloadParams,
                                                                                         messageDefinition.PayloadTemplate,
                                                                                         messageDefinition.PayloadHandlingFlag);
            RestBulkActionDictionaryKey dictionaryKey = new RestBulkActionDictionaryKey(batchMsg.ApiId,
                                                                                        batchMsg.ApiInstanceId,
                                                                                        batchMsg.MessageId,
                                                                                        commonPayloadWithoutRequestAndDeviceIds);

            // accessing the accumulator is not thread-safe, so use awaited semaphore to prevent multiple threads from
            // accessing or updating the accumulator at once. It's released in a finally block to ensure cleanup if an
            // exception occurs, since the bulk action request execution cannot be awaited in the protected segment
            bool canExecuteRequestImmediately = false;
            RestBulkActionManager manager;
            // Awaited so that the timer callback and other bulk messages cannot change the
            // accumulator at the same time.
            await BulkActionAccumulatorSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The manager's timer callback is bound to this exact key, so when it fires it
                // removes and sends this batch.
                manager = BulkActionAccumulator.GetOrAdd(dictionaryKey,
                    _ => new RestBulkActionManager(batchMsg, commonPayloadWithoutRequestAndDeviceIds, () => { OnBulkActionTimerElapsedAsync(dictionaryKey); }));

                // if this is a new batch, the timer starts ticking now...
                int approvedRequests = manager.AddRequestsUpToLimit(remainingRequestIds, remainingDeviceIds);
                // ... if incoming bulk action request count filled up the batch, remove it from the accumulator so that the timer event won't repeat it
                if (manager.BulkRequestObject.RequestIds.Count >= MaxDevicesPerBatchRequest)
                {
                    BulkActionAccumulator.TryRemove(dictionaryKey, out _);
                    manager.DisposeTimer();

                    // if, after filling up one batch-worth of requests, there remain requests remaining in this message, try to add more
                    // requests to fill up the next batch...
                    if (approvedRequests < remainingRequestIds.Count)
                    {
                        // The key was just removed, so GetOrAdd creates a fresh manager with its
                        // own timer, and AddRequests adds all leftovers to it. For example, if 3
                        // of 5 remaining were accepted, the last 2 start the next batch.
                        BulkActionAccumulator.GetOrAdd(dictionaryKey,
                            _ => new RestBulkActionManager(batchMsg, commonPayloadWithoutRequestAndDeviceIds, () => { OnBulkActionTimerElapsedAsync(dictionaryKey); }))
                            .BulkRequestObject.AddRequests(remainingRequestIds.Skip(approvedRequests).ToList(), remainingDeviceIds.Skip(approvedRequests).ToList());
                    }

                    // Only a flag is set here, so the HTTP request is sent after the semaphore is
                    // released and does not block other accumulation.
                    canExecuteRequestImmediately = true;
                }
            }
            finally
            {
                BulkActionAccumulatorSemaphore.Release();
            }

            // if the batch was full, execute it immediately before sending back to the caller
            if (canExecuteRequestImmediately)
            {
                // manager still refers to the full batch removed above, not to any replacement
                // added for leftovers.
                await ExecuteBulkActionRequestAsync(batchMsg, manager.BulkRequestObject).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure returns its message with null
        /// definitions and settings. Success returns all three lookups for the caller to
        /// deconstruct.
        /// </summary>
        private static RestBulkActionValidationResult ValidateRestBulkActionRequirements(
            string apiId,
            string apiInstanceId,
            string messageId,
            IList<uint> requestIds,
            IList<string> deviceIds)
        {
            // Request and device IDs are paired by index everywhere else, so their counts must
            // match.
            if (requestIds.Count != deviceIds.Count)
            {
                return new RestBulkActionValidationResult(false, null, null, null, $"Number of request IDs and device IDs do not match ({requestIds.Count} requests, {deviceIds.Count} devices)");
            }

            if (RestStateObject.Instance.GetApiDefinitions(apiId) is not { } apiDefinitions)
            {
                return new RestBulkActionValidationResult(false, null, null, null, $"Failed to find API definitions for API ID {apiId}");
            }

            if (apiDefinitions.GetMessageDefinition(messageId) is not { } messageDefinition)
            {
                return new RestBulkActionValidationResult(false, null, null, null, $"Failed to find message definition for message ID {messageId}");
            }

            if (RestStateObject.Instance.GetSettings(apiId, apiInstanceId) is not { } settings)
            {
                return new RestBulkActionValidationResult(false, null, null, null, $"Failed to find registration settings for API ID {apiId} and API instance ID {apiInstanceId}");
            }

            return new RestBulkActionValidationResult(true, apiDefinitions, messageDefinition, settings, null);
        }

        /// <summary>
        /// Runs from the manager's timer callback, which takes no return value, so this method is
        /// async void.
        /// </summary>
        private async void OnBulkActionTimerElapsedAsync(RestBulkActionDictionaryKey dictionaryKey)
        {
            Log.Debug("Bulk action timer event elapsed");
            RestBulkActionManager manager;
            // accessing accumulator must be thread-safe, so use a semaphore to guard it
            await BulkActionAccumulatorSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Fails when the full-batch path in ProcessBulkMessageAsync has already removed
                // this key; returning here keeps the batch from being sent twice.
                if (!BulkActionAccumulator.TryRemove(dictionaryKey, out manager))
                {
                    // this error case should never occur, but if it does, log and exit to prevent a NullReferenceException if we tried to send a bulk request
                    Log.Warn($"A bulk request for API instance {dictionaryKey.ApiInstanceId}, message ID {dictionaryKey.MessageId}, and common payload length {dictionaryKey.CommonPayloadText.Length} is already being executed");
                    return;
                }
                manager.DisposeTimer();
            }
            finally
            {
                BulkActionAccumulatorSemaphore.Release();
            }

            Log.Debug("Executing bulk action request from timer event");
            // Runs outside the semaphore and uses the InputNG stored when the manager was created
            // as the source of connection, device type and API identifiers.
            await ExecuteBulkActionRequestAsync(manager.StoredActionInfo, manager.BulkRequestObject).ConfigureAwait(false);
            Log.Info("Finished executing bulk action request from timer event");
        }

        /// <summary>
        /// Checks again because API definitions or settings may have changed while requests were
        /// accumulating. Any exception becomes per-device error responses, and the finally block
        /// releases the rate-limiting lease on every path, including the early returns.
        /// </summary>
        private async Task ExecuteBulkActionRequestAsync(InputNG storedActionInfo, RestBulkRequestObject bulkRequestObject)
        {
            RateLimitLease? rateLimitLease = null;
            try
            {
                // there can be no device IDs present if some were invalid or unreachable and got dropped. In that case, simply return now
                if (bulkRequestObject.RequestIds.Count == 0)
                {
                    Log.Warn("No request IDs found in bulk request object, unable to execute bulk action request");
                    return;
                }

                (bool isValid, RestAPI? apiDefinitions, ReqRespDefinition? messageDefinition, RestSettings? settings, string? validationError) =
                    ValidateRestBulkActionRequirements(
                        storedActionInfo.ApiId,
                        storedActionInfo.ApiInstanceId,
                        storedActionInfo.MessageId,
                        bulkRequestObject.RequestIds,
                        bulkRequestObject.DeviceIds);
                if (!isValid)
                {
                    await SendErrorResponsesForBulkActionFailureAsync(validationError, bulkRequestObject.RequestIds, bulkRequestObject.DeviceIds, storedActionInfo.Connection, storedActionInfo.DeviceType, storedActionInfo.ApiId, storedActionInfo.ApiInstanceId).ConfigureAwait(false);
                    return;
                }

                // execute all bulk action requests
                List<BaseParserObject> objects = new List<BaseParserObject> { storedActionInfo, settings, bulkRequestObject };

                #region RateLimiting
                if (((BaseApiDefinitions)apiDefinitions).RateLimitingOptions != null)
                {
                    // Asks for as many permits as the batch's Total, so a single bulk call counts
                    // as that many device requests against the limit.
                    rateLimitLease = await RestStateObject.Instance.RateLimitingModule.AcquireLeaseAsync(storedActionInfo.ApiId, storedActionInfo.ApiInstanceId, bulkRequestObject.Total).ConfigureAwait(false);

                    // Without a lease, no HTTP request is sent and every device in the batch gets
                    // an error.
                    if (rateLimitLease == null || !rateLimitLease.IsAcquired)
                    {
                        await SendErrorResponsesForBulkActionFailureAsync($"Failed to acquire rate limiting lease", bulkRequestObject.RequestIds, bulkRequestObject.DeviceIds, storedActionInfo.Connection, storedActionInfo.DeviceType, storedActionInfo.ApiId, storedActionInfo.ApiInstanceId).ConfigureAwait(false);
                        return;
                    }
                }
                #endregion

                TResult? response = await HttpConnection.ExecuteRequestAsync(apiDefinitions, settings, messageDefinition, objects).ConfigureAwait(false);

                // Success only writes a log entry; no per-device response is sent from here.
                if (response is { IsError: false })
                {
                    Log.Info($"Bulk action request for {bulkRequestObject.DeviceIds.Count} devices succeeded");
                    return;
                }

                // Reached when the response is null or flagged as an error; the response's Result
                // text, or null when there is no response, becomes each device's error message.
                await SendErrorResponsesForBulkActionFailureAsync(response?.Result, bulkRequestObject.RequestIds, bulkRequestObject.DeviceIds, storedActionInfo.Connection, storedActionInfo.DeviceType, storedActionInfo.ApiId, storedActionInfo.ApiInstanceId).ConfigureAwait(false);

            }
            catch (Exception e)
            {
                string errorMessage = $"Exception when executing bulk action: {e.Message}";
                // Errors can be sent only if both the stored message and the batch are present,
                // since they supply the IDs and connection.
                if (storedActionInfo != null && bulkRequestObject != null)
                {
                    await SendErrorResponsesForBulkActionFailureAsync(errorMessage, bulkRequestObject.RequestIds, bulkRequestObject.DeviceIds, storedActionInfo.Connection, storedActionInfo.DeviceType, storedActionInfo.ApiId, storedActionInfo.ApiInstanceId).ConfigureAwait(false);
                }
            }
            finally
            {
                rateLimitLease?.Dispose();
            }
        }

        /// <summary>
        /// Builds one error InputNG per request, removes each request from MessageExpirationHandler
        /// so it does not also time out, and then routes the messages in parallel. Exceptions are
        /// logged and not rethrown, so callers in catch or failure paths are not interrupted.
        /// </summary>
        private async Task SendErrorResponsesForBulkActionFailureAsync(string message, IList<uint> requestIds, IList<string> deviceIds, IConnectionInfo connection, string deviceType, string apiId, string apiInstanceId)
        {
            Log.Error($"Bulk action failed for {requestIds.Count} requests and devices with message: {message}");
            try
            {
                // generate the error-returning input NG messages for each device's bulk action. These will each be routed by the internal
                // TEConnectionHandler independently
                List<InputNG> messagesToSend = new List<InputNG>(requestIds.Count);
                for (int deviceIdx = 0; deviceIdx < requestIds.Count; deviceIdx++)
                {
                    uint requestId = requestIds[deviceIdx];
                    InputNG msg = Error(message, false);
                    // Fills in the routing details the bare error message lacks, so the message
                    // reaches the device that sent the request.
                    msg.AssignMissingProperties(connection, requestId, deviceIds[deviceIdx], deviceType, apiId, apiInstanceId);
                    messagesToSend.Add(msg);

                    // each message will be routed separately, so be sure to manually remove it from the expiration handler now
                    MessageExpirationHandler.DisposeInfoAndCheckIfExpired(requestId, out _);
                }

                // Uses the handler's shared ParallelOptions, which control how many messages are
                // routed at once.
                await Parallel.ForEachAsync(messagesToSend, ParallelOptions, async (rmsg, ct) =>
                {
                    SendToTEConnectionHandler(rmsg, this);
                }).ConfigureAwait(false);

            }
            catch (Exception e)
            {
                Log.Error($"Exception when sending bulk action failure messages", e);
            }
        }

        /// <summary>
        /// With a webhook receiver handler present, the check is delegated to WhrHealthCheck with
        /// the handler's callback URL. Otherwise one failed entry is written under the key "REST-"
        /// plus the current receiver address.
        /// </summary>
        protected override async Task<ConcurrentDictionary<string, HealthCheckState>> FinalizeBuildingHealthCheckStateAsync(ConcurrentDictionary<string, HealthCheckState> state)
        {
            if (WhrHandler != null)
            {
                await WhrHealthCheck.PerformWHRHealthCheckAsync(RestStateObject.Instance, WhrHandler.CallbackUrl, state).ConfigureAwait(false);
            }
            else
            {
                string key = $"{ComponentType.REST}-{RestStateObject.Instance.WhrAddress}";
                HealthCheckState value = new HealthCheckState
                {
                    Status = false,
                    ComponentType = ComponentType.REST,
                    ComponentId = RestStateObject.Instance.ComponentId,
                    Name = null,
                    ErrorMessage = "Not available",
                    Address = RestStateObject.Instance.WhrAddress
                };
                // The indexer replaces any earlier entry with the same key, so repeated checks
                // keep a single entry per address.
                state[key] = value;
            }
            return state;
        }

        /// <summary>
        /// Sends a success reply for an assigned-device change without taking any other action.
        /// </summary>
        protected override async Task<InputNG> ProcessAssignedDeviceChangeAsync(ClusterAssignedDeviceInfoMessage assignedDeviceInfo)
        {
            return await Task.FromResult(Success("Assigned device change received successfully"));
        }

        /// <summary>
        /// Reads the new address and a base64 certificate with its password from the message
        /// resource. The certificate is loaded before any setting is stored, so bad JSON, bad
        /// base64 or a wrong password returns an error and keeps the current address.
        /// </summary>
        private InputNG UpdateWebhookReceiverSettings(InputNG msg)
        {
            try
            {
                Log.Info("Updating Webhook Receiver settings for PA");
                UpdateWebhookReceiverSettingsMessage message =
                    JsonSerializer.Deserialize<UpdateWebhookReceiverSettingsMessage>(msg.Resource, JsonSerializerOptions);
                string webhookReceiverAddress = message.WebhookReceiverAddress;
                byte[] cert = message.WebhookReceiverServerCertificate.ContentFromBase64ToBytes();
                string certPassword = message.WebhookReceiverServerCertificatePassword;

                // Exportable allows the private key to be exported from the loaded certificate.
                X509Certificate2 whrCertificate = new X509Certificate2(cert, certPassword, X509KeyStorageFlags.Exportable);

                GlobalConfigHelper configHelper = GlobalConfigHelper.Instance;
                // Stores the address in global configuration under the "whr_url" key.
                configHelper.SetConfigValues(new Dictionary<string, string> { { "whr_url", webhookReceiverAddress } });
                UpdateWebhookReceiverHttpCert(whrCertificate, certPassword);

                // Updates both the state object and the static health address, so health checks
                // and installer arguments use the new address.
                RestStateObject.Instance.WhrAddress = webhookReceiverAddress;
                WebhookReceiverHandler.Health.Address = webhookReceiverAddress;

                Log.Info($"Successfully updated Webhook Receiver settings (new address: {webhookReceiverAddress}, new certificate thumbprint: {whrCertificate.Thumbprint})");
            }
            catch (Exception ex)
            {
                return Error($"Invalid Webhook Receiver certificate data: {ex.Message}", true);
            }

            return Success("Successfully stored new Webhook Receiver settings");
        }

        /// <summary>
        /// Adds the current webhook receiver address as -whrUrl to the base installer arguments.
        /// </summary>
        protected override string CreatePortableInstallerArgs(string connectRootCertificatePath, string connectRootCertificatePassword, string serverAddress, int serverPort, string lsAddress, int lsPort, int timeDelaySeconds)
        {
            return base.CreatePortableInstallerArgs(connectRootCertificatePath, connectRootCertificatePassword, serverAddress,
                                                    serverPort, lsAddress, lsPort, timeDelaySeconds) + $" -whrUrl={RestStateObject.Instance.WhrAddress}";
        }
    }
}
