/*
 * Handles REST API requests for devices, with a bulk path that groups batchable requests by API
 * instance, message ID and shared payload text and sends each group as one HTTP call of at most
 * MaxDevicesPerBatchRequest devices. A group is sent when it fills up or when its own timer fires,
 * whichever comes first, and whichever path removes it from BulkActionAccumulator is the one that
 * executes it. BulkActionAccumulatorSemaphore guards every add and removal on that dictionary.
 * Each request is registered with MessageExpirationHandler before it is sent, and any failure
 * becomes one error response per device. The constructor starts the periodic job and firmware
 * checker, Init builds the new-device helpers before base.Init, and Close disposes all of them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.RateLimiting;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.TasksTools;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.JsonParser;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Stacks.Rest.StateMachines;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Protocols.Utilities.PACommon.RateLimiting;
using Dratavo.PrintServer.Common.LanguageConverter;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>, IMessageHandler<WebhookAsyncResponseData>, IMessageHandler<PresenceRegistrationMsg>, IPicMessagesSender
    {
        private NetworkScannerProcessor currentNetworkScannerProcessor;

        /// <summary>
        /// Read from the shared settings on every access, so a changed setting applies to the next
        /// bulk message; it is both the chunk size and the fill level that triggers an immediate
        /// send.
        /// </summary>
        private static int MaxDevicesPerBatchRequest => RestStateObject.Instance.BulkActionSettings.MaxDevicesPerBatchRequest;

        private static int MaxAccumulationTimePerBatchRequestMs => RestStateObject.Instance.BulkActionSettings.MaxAccumulationTimePerBatchRequestMs;

        private static int BulkImportBatchSize => RestStateObject.Instance.NewDeviceSettings.BulkImportBatchSize;

        private RestHttpConnection HttpConnection { get; set; }

        private WebhookReceiverHandler WhrHandler { get; set; }

        private PicPeriodicJob PicPeriodicJob { get; set; }

        protected override int ExpectedNumberOfCertificates => 3;

        private FileFromDeviceDownloader fileFromDeviceDownloader { get; }

        private WhrHealthCheck WhrHealthCheck { get; } = new();

        private BaseFirmwareUpdateChecker<ReqRespDefinition> FwUpdateChecker { get; }

        private CustomCertificateDeployOrchestrator CustomCertificateDeployOrchestrator { get; set; }

        private SemaphoreSlim BulkImportDevicesSemaphore { get; } = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Maps a key made of API ID, instance ID, message ID and common payload text to a manager
        /// holding pending request and device IDs plus a timer; an entry leaves the dictionary
        /// either on reaching the batch limit or when its timer fires.
        /// </summary>
        private ConcurrentDictionary<RestBulkActionDictionaryKey, RestBulkActionManager> BulkActionAccumulator { get; } =
            new ConcurrentDictionary<RestBulkActionDictionaryKey, RestBulkActionManager>();
        /// <summary>
        /// Makes the get-add-count-remove sequence atomic between ProcessBulkMessageAsync and the
        /// timer callback, which the concurrent dictionary alone does not; a SemaphoreSlim is used
        /// because the holders await.
        /// </summary>
        private SemaphoreSlim BulkActionAccumulatorSemaphore { get; } = new SemaphoreSlim(1, 1);
        private object currentNetworkScannerProcessLocker = new object();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public RestMessageHandler() : base(RestStateObject.Instance)
        {
            // The periodic job receives this handler as its message sender, along with the system
            // clock.
            PicPeriodicJob = new PicPeriodicJob(RestStateObject.Instance, this, TimeProvider.System, new MultiTaskTrackerFactory(), StatisticsService.Instance);
            fileFromDeviceDownloader = new FileFromDeviceDownloader(RestStateObject.Instance.FileDownloadFromDeviceSettings);
            FwUpdateChecker = new BaseFirmwareUpdateChecker<ReqRespDefinition>();
            // Check interval and timeout come from the firmware settings; version lookups are
            // routed to CheckFirmwareAsync and completions to OnFwUpdateCompleted.
            FwUpdateChecker.Start(RestStateObject.Instance.FirmwareUpdateSettings.UpdateCheckIntervalSeconds,
                RestStateObject.Instance.FirmwareUpdateSettings.UpdateCheckTimeoutSeconds);
            FwUpdateChecker.OnGetFwVersionStringAsync += CheckFirmwareAsync;
            FwUpdateChecker.OnFwUpdateCompleted += OnFwUpdateCompleted;
        }

        /// <inheritdoc />
        public override void Init()
        {
            // The helper and notifier are stored on the shared state object and assigned before
            // base.Init runs.
            RestStateObject.Instance.NewDeviceHelper = BuildNewDeviceHelper();
            RestStateObject.Instance.NewDeviceNotifier = BuildNewDeviceNotifier();
            base.Init();
        }

        /// <summary>
        /// Frees the handler resources.
        /// </summary>
        public override void Close()
        {
            // Disposes what the constructor and Init created; the helper and notifier use
            // null-conditional calls because they stay null if Init never ran.
            PicPeriodicJob.Dispose();
            FwUpdateChecker.Dispose();
            RestStateObject.Instance.NewDeviceHelper?.Dispose();
            RestStateObject.Instance.NewDeviceNotifier?.Dispose();
            base.Close();
        }

        private NewDeviceHelper BuildNewDeviceHelper()
        {
            // Each message the helper produces is forwarded to TEConnection with this handler as
            // sender.
            return new NewDeviceHelper(RestStateObject.Instance.NewDeviceSettings,
                message =>
                {
                    TEConnection.Send(message, this);
                }, TimeProvider.System);
        }

        private NewDeviceNotifier BuildNewDeviceNotifier()
        {
            return new NewDeviceNotifier(RestStateObject.Instance.NewDeviceSettings,
                message =>
                {
                    TEConnection.Send(message, this);
                }, TimeProvider.System);
        }

        /// <summary>
        /// Sets the webhook receiver handler.
        /// </summary>
        public void SetWebhookReceiverHandler(WebhookReceiverHandler handler)
        {
            // While this stays null, the health check reports the webhook receiver as unavailable.
            WhrHandler = handler;
        }

        /// <inheritdoc />
        protected override bool CanMessageBeProcessedInBulk(InputNG batchMsg)
        {
            // Messages with no API ID are never batched.
            if (string.IsNullOrWhiteSpace(batchMsg.ApiId))
            {
                return false;
            }

            // A missing API definition or message definition makes the chain null, and the pattern
            // then yields false, so only definitions flagged IsBatchable go to the bulk path.
            var messageDefinition = RestStateObject.Instance.GetApiDefinitions(batchMsg.ApiId)?.GetMessageDefinition(batchMsg.MessageId);
            return messageDefinition is {IsBatchable: true};
        }

        /// <inheritdoc />
        protected override bool CanHandleRequest(InputNG request)
        {
            // Only APIs with known definitions and a pull connection type are handled.
            var apiDefinitions = RestStateObject.Instance.GetApiDefinitions(request.ApiId);
            if (apiDefinitions == null)
            {
                return false;
            }

            return apiDefinitions.ConnectionType == ConnectionType.Pull;
        }

        /// <summary>
        /// Validates the batch, registers expiration for each request, sends every full chunk at
        /// once, then adds the remainder to the accumulated group whose common payload matches.
        /// </summary>
        protected override async Task ProcessBulkMessageAsync(InputNG batchMsg, IList<uint> requestIds, IList<string> deviceIds)
        {
            var (valid, apiDefinitions, messageDefinition, settings, failureMessage) = ValidateRestBulkActionRequirements(batchMsg.ApiId, batchMsg.ApiInstanceId, batchMsg.MessageId, requestIds, deviceIds);

            if (!valid)
            {
                // Invalid input produces an error response for every request, and nothing is
                // registered for expiration.
                await SendErrorResponsesForBulkActionFailureAsync(batchMsg, failureMessage, requestIds, deviceIds, batchMsg.Connection, batchMsg.DeviceType, batchMsg.ApiId, batchMsg.ApiInstanceId).ConfigureAwait(false);
                return;
            }

            for (var ind = 0; ind < requestIds.Count; ind++)
            {
                // The callback given to the expiration info returns a rate-limit token when shared
                // lease clearing is configured, so the capacity taken for that device can be
                // freed.
                var restBatchMessageExpirationInfo = new RestBulkActionRequestExpirationInfo(batchMsg.UnixTransactionExpiryTime, batchMsg.Connection, deviceIds[ind], batchMsg.DeviceType, batchMsg.ApiId, batchMsg.ApiInstanceId, apiDefinitions.ConnectionStatusPropertyPath, apiDefinitions.ConnectionStatusPropertyValue, messageDefinition,
                    () =>
                    {
                        // Return the token when shared lease clearing is used
                        if (apiDefinitions.RateLimitingOptions is MaxDeviceRequestsInProgressRateLimitingOptions { UseSharedLeaseClearing: true })
                        {
                            RestStateObject.Instance.RateLimitingModule.SignalTokenReturn(batchMsg.ApiId, batchMsg.ApiInstanceId);
                        }
                    });
                MessageExpirationHandler.Add(requestIds[ind], restBatchMessageExpirationInfo);
            }

            var remainingRequestIds = requestIds;
            var remainingDeviceIds = deviceIds;

            // If there are enough requests to immediately send, chunk them up and send them right away
            if (requestIds.Count >= MaxDevicesPerBatchRequest)
            {
                // Integer division counts the full chunks; for example, with a limit of 50 and 130
                // requests, 130 / 50 = 2 chunks are sent right away, covering skip 0 and skip 50.
                var numRequestsToExecuteImmediately = requestIds.Count / MaxDevicesPerBatchRequest;
                // Chunk up the request IDs into groups of MaxDevicesPerBatchRequest and immediately send them off for execution 
                for (var i = 0; i < numRequestsToExecuteImmediately; i++)
                {
                    var skipAmount = i * MaxDevicesPerBatchRequest;
                    var bulkRequestObject = new RestBulkRequestObject();
                    bulkRequestObject.AddRequests(requestIds.Skip(skipAmount).Take(MaxDevicesPerBatchRequest).ToList(), deviceIds.Skip(skipAmount).Take(MaxDevicesPerBatchRequest).ToList());
                    // Chunks are awaited one after another, so they go out in order.
                    await ExecuteBulkActionRequestAsync(batchMsg, bulkRequestObject).ConfigureAwait(false);
                }

                // Get the remainder of IDs that are outside the normal chunk size
                remainingRequestIds = requestIds.Skip(numRequestsToExecuteImmediately * MaxDevicesPerBatchRequest).ToList();
                // Continuing the example, Skip(100) leaves 30 IDs; when the count is an exact
                // multiple of the limit nothing remains, and the method returns.
                remainingDeviceIds = deviceIds.Skip(numRequestsToExecuteImmediately * MaxDevicesPerBatchRequest).ToList();

                // If there are no remaining ids, return early
                if (remainingRequestIds.Count == 0)
                {
                    return;
                }
            }

            // Build the common payload that identifies which accumulated bulk action the requests belong to
            var allParamObjects = new List<BaseParserObject>() { batchMsg, settings, new RestBulkRequestObject() };
            // The payload is built with an empty bulk request object, so the text holds only the
            // fields shared by all requests; equal text means the requests can share one HTTP
            // call.
            var commonPayloadWithoutRequestAndDeviceIds = JsonParserUtilsNG.GetPayload(
                allParamObjects,
                messageDefinition.PayloadParams,
                messageDefinition.PayloadTemplate,
                messageDefinition.PayloadHandlingFlag);
            var dictionaryKey = new RestBulkActionDictionaryKey(batchMsg.ApiId, batchMsg.ApiInstanceId, batchMsg.MessageId, commonPayloadWithoutRequestAndDeviceIds);

            bool canExecuteRequestImmediately = false;
            RestBulkActionManager restBulkActionManager;
            // The semaphore is held across lookup, add and possible removal, so the timer callback
            // cannot take this entry while it is being changed.
            await BulkActionAccumulatorSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Add requests to the correct bulk action in the dictionary
                restBulkActionManager = BulkActionAccumulator.GetOrAdd(dictionaryKey, _ => new RestBulkActionManager(batchMsg, commonPayloadWithoutRequestAndDeviceIds, () => OnBulkActionTimerElapsedAsync(dictionaryKey)));
                // The returned index is used as the number of remaining IDs taken into the group;
                // for example, a group already holding 40 with a limit of 50 would take 10 of 30,
                // leaving 20.
                var index = restBulkActionManager.AddRequestsUpToLimit(remainingRequestIds, remainingDeviceIds);

                // If this request is exhausting the accumulated list, remove the list and mark the message for timeout so it will be immediately executed
                if (restBulkActionManager.BulkRequestObject.RequestIds.Count >= MaxDevicesPerBatchRequest)
                {
                    BulkActionAccumulator.TryRemove(dictionaryKey, out _);
                    restBulkActionManager.DisposeTimer();

                    // If there's still remaining request IDs after taking up to the batch limit, accumulate them into the next batch dictionary
                    if (index < remainingRequestIds.Count)
                    {
                        // The overflow is always smaller than the limit, because the remainder
                        // left after full chunks is below it, so it fits in a single new entry
                        // under the same key.
                        BulkActionAccumulator.GetOrAdd(dictionaryKey, _ => new RestBulkActionManager(batchMsg, commonPayloadWithoutRequestAndDeviceIds, () => OnBulkActionTimerElapsedAsync(dictionaryKey))).BulkRequestObject.AddRequests(remainingRequestIds.Skip(index).ToList(), remainingDeviceIds.Skip(index).ToList());
                    }

                    canExecuteRequestImmediately = true;
                }
            }
            finally
            {
                // Released in finally so an exception cannot leave the accumulator locked.
                BulkActionAccumulatorSemaphore.Release();
            }

            // If there's enough request in the dictionary, take them all and send them off to execute
            if (canExecuteRequestImmediately)
            {
                // Executed outside the semaphore so the HTTP call does not block further
                // accumulation.
                await ExecuteBulkActionRequestAsync(batchMsg, restBulkActionManager.BulkRequestObject).ConfigureAwait(false);
            }
        }

        // Helper method to validate the necessary API and message definitions exist for batched REST action execution
        private static RestBulkActionValidationResult ValidateRestBulkActionRequirements(string apiId, string apiInstanceId, string messageId, IList<uint> requestIds, IList<string> deviceIds)
        {
            // Checks run in order, and the first failure returns its message with all definition
            // fields null.
            if (requestIds.Count != deviceIds.Count)
            {
                return new RestBulkActionValidationResult(Success: false, null, null, null, ErrorMessage: $"Number of request IDs and device IDs do not match ({requestIds.Count} requests, {deviceIds.Count} devices)");
            }

            var apiDefinitions = RestStateObject.Instance.GetApiDefinitions(apiId);
            if (apiDefinitions == null)
            {
                return new RestBulkActionValidationResult(Success: false, null, null, null, ErrorMessage: $"Failed to find API definitions for API ID {apiId}");
            }

            var messageDefinition = apiDefinitions.GetMessageDefinition(messageId);
            if (messageDefinition == null)
            {
                return new RestBulkActionValidationResult(Success: false, null, null, null, ErrorMessage: $"Failed to find message definition for message ID {messageId}");
            }

            var settings = RestStateObject.Instance.GetSettings(apiId, apiInstanceId);
            if (settings == null)
            {
                return new RestBulkActionValidationResult(Success: false, null, null, null, ErrorMessage: $"Failed to find registration settings for API ID {apiId} and API instance ID {apiInstanceId}");
            }

            return new RestBulkActionValidationResult(Success: true, apiDefinitions, messageDefinition, settings, ErrorMessage: null);
        }

        /// <summary>
        /// async void so it can serve as the timer's callback delegate; the execute call catches
        /// its own exceptions.
        /// </summary>
        private async void OnBulkActionTimerElapsedAsync(RestBulkActionDictionaryKey dictionaryKey)
        {
            Log.Debug("Bulk action timer event elapsed");
            await BulkActionAccumulatorSemaphore.WaitAsync().ConfigureAwait(false);
            RestBulkActionManager bulkActionManager;
            try
            {
                // If the action manager doesn't exist here, it means it has already been removed by another thread and is being executed
                if (!BulkActionAccumulator.TryRemove(dictionaryKey, out bulkActionManager))
                {
                    Log.Warn($"A bulk request for API instance {dictionaryKey.ApiInstanceId}, message ID {dictionaryKey.MessageId}, and common payload length {dictionaryKey.CommonPayloadText.Length} is already being executed");
                    return;
                }

                // Dispose of the timer now that the action manager has been removed
                bulkActionManager.DisposeTimer();
            }
            finally
            {
                BulkActionAccumulatorSemaphore.Release();
            }

            Log.Debug("Executing bulk action request from timer event");
            // The message that created the entry supplies the connection, device type and API
            // fields for every request in the group.
            await ExecuteBulkActionRequestAsync(bulkActionManager.StoredActionInfo, bulkActionManager.BulkRequestObject).ConfigureAwait(false);
            Log.Info("Finished executing bulk action request from timer event");
        }

        private async Task ExecuteBulkActionRequestAsync(InputNG storedActionInfo, RestBulkRequestObject bulkRequestObject)
        {
            RateLimitLease rateLimitLease = null;
            try
            {
                // An empty group is logged and skipped; no responses are sent.
                if (bulkRequestObject.RequestIds.Count == 0)
                {
                    Log.Warn("No request IDs found in bulk request object, unable to execute bulk action request");
                    return;
                }

                // Definitions and settings are looked up again here, so the send uses the ones
                // current at that moment.
                var (valid, apiDefinitions, messageDefinition, settings, failureMessage) = ValidateRestBulkActionRequirements(storedActionInfo.ApiId, storedActionInfo.ApiInstanceId, storedActionInfo.MessageId, bulkRequestObject.RequestIds, bulkRequestObject.DeviceIds);

                if (!valid)
                {
                    await SendErrorResponsesForBulkActionFailureAsync(storedActionInfo, failureMessage, bulkRequestObject.RequestIds, bulkRequestObject.DeviceIds, storedActionInfo.Connection, storedActionInfo.DeviceType, storedActionInfo.ApiId, storedActionInfo.ApiInstanceId).ConfigureAwait(false);
                    return;
                }

                var allParamObjects = new List<BaseParserObject>() { storedActionInfo, settings, bulkRequestObject };

                // ApiDefinitions.RateLimitingOptions is used as a flag to say this is specifically a relevant endpoint to use RateLimiting on
                if (apiDefinitions.RateLimitingOptions != null)
                {
                    // Permits are requested for the group's Total; a null or unacquired lease
                    // fails every request in the group.
                    rateLimitLease = await RestStateObject.Instance.RateLimitingModule.AcquireLeaseAsync(storedActionInfo.ApiId, storedActionInfo.ApiInstanceId, bulkRequestObject.Total).ConfigureAwait(false);
                    if (rateLimitLease == null || !rateLimitLease.IsAcquired)
                    {
                        await SendErrorResponsesForBulkActionFailureAsync(storedActionInfo, "Failed to acquire rate limiting lease", bulkRequestObject.RequestIds, bulkRequestObject.DeviceIds, storedActionInfo.Connection, storedActionInfo.DeviceType, storedActionInfo.ApiId, storedActionInfo.ApiInstanceId).ConfigureAwait(false);
                        return;
                    }
                }

                // A null result also counts as a failure, and its null message is passed on to the
                // error responses.
                var result = await HttpConnection.ExecuteRequestAsync(apiDefinitions, settings, messageDefinition, allParamObjects, null).ConfigureAwait(false);
                if (result is {IsError: false})
                {
                    Log.Info($"Bulk action request for {bulkRequestObject.DeviceIds.Count} devices succeeded");
                }
                else
                {
                    await SendErrorResponsesForBulkActionFailureAsync(storedActionInfo, result?.Result, bulkRequestObject.RequestIds, bulkRequestObject.DeviceIds, storedActionInfo.Connection, storedActionInfo.DeviceType, storedActionInfo.ApiId, storedActionInfo.ApiInstanceId).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                var exceptionMsg = "Exception when executing bulk action: " + ex.Message;
                // Error responses are sent only when both inputs are present, since their IDs and
                // connection are needed.
                if (storedActionInfo != null && bulkRequestObject != null)
                {
                    await SendErrorResponsesForBulkActionFailureAsync(storedActionInfo, exceptionMsg, bulkRequestObject.RequestIds, bulkRequestObject.DeviceIds, storedActionInfo.Connection, storedActionInfo.DeviceType, storedActionInfo.ApiId, storedActionInfo.ApiInstanceId).ConfigureAwait(false);
                }
            }
            finally
            {
                // The lease is disposed in finally so its permits are returned on every path,
                // including early returns and exceptions.
                rateLimitLease?.Dispose();
            }
        }

        private async Task SendErrorResponsesForBulkActionFailureAsync(InputNG msg, string message, IList<uint> requestIds, IList<string> deviceIds, IConnectionInfo connection, string deviceType, string apiId, string apiInstanceId)
        {
            // Logs the failure once for the whole group, then sends a separate error response for
            // each request.
            Log.Error($"Bulk action failed for {requestIds.Count} requests and devices with message: {message}");
            try
            {
                var outMsgList = new List<InputNG>(requestIds.Count);
                for (var ind = 0; ind < requestIds.Count; ind++)
                {
                    var requestId = requestIds[ind];
                    // Each error is filled with its own request ID and matching device ID; the
                    // lists are paired by index.
                    var outInputMessage = Error(message);
                    outInputMessage.AssignMissingProperties(connection, requestId, deviceId: deviceIds[ind], deviceType, apiId, apiInstanceId);
                    outMsgList.Add(outInputMessage);

                    // Disposing the expiration entry stops the same request from also being
                    // reported as expired later.
                    MessageExpirationHandler.DisposeInfoAndCheckIfExpired(requestId, out _);
                }

                // Send the error message for each device asynchronously out to the parser
                await Parallel.ForEachAsync(outMsgList, ParallelOptions, async (rmsg, ct) =>
                {
                    SendResponseToServerConnectionHandler(rmsg, msg, this);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("Exception when sending bulk action failure messages", ex);
            }
        }

        /// <inheritdoc />
        protected override async Task<ConcurrentDictionary<string, HealthCheckState>> FinalizeBuildingHealthCheckStateAsync(ConcurrentDictionary<string, HealthCheckState> state)
        {
            // With a webhook handler set, its callback URL is checked; otherwise a failed entry is
            // written.
            if (WhrHandler != null)
            {
                await WhrHealthCheck.PerformWHRHealthCheckAsync(RestStateObject.Instance, WhrHandler.CallbackUrl, state).ConfigureAwait(false);
            }
            else
            {
                // The key joins the component type and the webhook address, and the assignment
                // overwrites any entry already under that key.
                var stateKey = $"{ComponentType.WebhookReceiver}-{RestStateObject.Instance.WhrAddress}";
                var stateValue = new HealthCheckState
                {
                    Status = false,
                    ComponentType = ComponentType.WebhookReceiver,
                    ComponentId = RestStateObject.Instance.ComponentId,
                    Name = null,
                    ErrorMessage = "Not available",
                    Address = RestStateObject.Instance.WhrAddress,
                };
                state[stateKey] = stateValue;
            }

            return state;
        }

        /// <inheritdoc />
        protected override async Task<InputNG> ProcessAssignedDeviceChangeAsync(ClusterAssignedDeviceInfoMessage assignedDeviceInfo)
        {
            // Always answers with success.
            return Success("Assigned device change received successfully");
        }
    }
}
