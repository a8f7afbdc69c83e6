/*
 * Runs REST device actions for the message handler and turns each API reply into a message for TE.
 * A plain action acquires a rate-limit lease when one is configured, then calls the API through
 * HttpConnection. The reply is checked in a fixed order and ends as a success message, an error,
 * or null for alerts. Certificate deployment and firmware update are long-running flows. Each
 * keeps one entry per device in an orchestrator or in FwUpdateChecker and drives a state machine
 * built from the definition's LongRunningResponse. The firmware flow runs in the background and
 * stops after at most ten state transitions.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.RateLimiting;

using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;
using static Dratavo.IoT.Protocols.Stacks.Base.RestCustomStateMachines;
using ConnectionStatusEvent = Dratavo.IoT.Common.Definitions.ConnectionStatusEvent;
using Dratavo.IoT.Protocols.Stacks.Rest.StateMachines;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    /// <summary>
    /// The function of this class is to filter and format the incoming messages from TE (according to the ARest
    /// definition file), send it to a REST connection, and return the response to message system.
    /// </summary>
    public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>, IMessageHandler<WebhookAsyncResponseData>, IMessageHandler, IMessageHandler<PresenceRegistrationMsg>, IPicMessagesSender
    {
        #region Message Handling

        /// <summary>
        /// Returns the reply message for TE, or null when the definition is an Alert. Exceptions
        /// from the lease, the request or the response handling come back as an error result
        /// instead of being thrown.
        /// </summary>
        private async Task<InputNG> ProcessDeviceActionRequestAndHandleResponseAsync(
            InputNG msg,
            RestSettings settings,
            RestAPI apiDefinitions,
            ReqRespDefinition messageDefinition)
        {
            // Declared outside the try so that the finally block can dispose it on every exit,
            // including the early return for a refused lease and any exception.
            RateLimitLease rateLimitLease = null;
            try
            {
                // Both the incoming message and the settings go to the request builder as parser
                // objects.
                List<BaseParserObject> objList = [msg, settings];

                // Without RateLimitingOptions the request goes straight to the API.
                if (apiDefinitions.RateLimitingOptions != null)
                {
                    // Try acquire a token
                    rateLimitLease = await RestStateObject.Instance.RateLimitingModule.AcquireLeaseAsync(msg.ApiId, msg.ApiInstanceId).ConfigureAwait(false);
                    // Validate the rate limiting lease
                    if (rateLimitLease == null || !rateLimitLease.IsAcquired)
                    {
                        // Both a null lease and one that was not acquired stop here, before any
                        // HTTP call is made.
                        return Error("Failed to acquire rate limiting lease", true);
                    }
                }

                // Call Rest API if rate limit is acquired or rate limiting is not configured.
                TResult response = await HttpConnection.ExecuteRequestAsync(apiDefinitions, settings, messageDefinition, objList).ConfigureAwait(false);
                // The stopwatch starts only after the HTTP call returns, so these metrics time the
                // response handling and not the request.
                PAtoMSMessageMetrics metrics = new();
                metrics.SignalResponseOrAlertMessageProcessingStart();
                // Handle the response and notify message system
                InputNG msgResponse = await HandleDeviceActionResponseAsync(response, msg, settings, apiDefinitions, messageDefinition).ConfigureAwait(false);
                // Merge metrics to original request
                if (msgResponse != null)
                {
                    // Alert handling returns null, and in that case the measured time is dropped.
                    metrics.TransferStopwatchTo(msgResponse.PAtoMSMessageMetrics);
                }
                return msgResponse;
            }
            catch (Exception e)
            {
                // The finally block below still runs, so a lease acquired before the failure is
                // released.
                return Error("Exception when handling device action", e);
            }
            finally
            {
                // Releases the lease, if one was obtained, whether or not the request succeeded.
                rateLimitLease?.Dispose();
            }
        }

        /// <summary>
        /// Checks run in order: null reply, empty body, an "Unauthorized" body, shortcuts for
        /// ResponseStatusType.None, then parsing with RestDataParser. After parsing, the disconnect
        /// flag and parse errors are handled, and RequestProcessing decides the reply.
        /// </summary>
        private async Task<InputNG> HandleDeviceActionResponseAsync(
            TResult response,
            InputNG msg,
            RestSettings settings,
            RestAPI apiDefinitions,
            ReqRespDefinition messageDefinition)
        {
            try
            {
                // Starts as Unknown and is refined by the checks below. The final value goes into
                // the error or success message.
                ConnectionStatusEvent connectionStatusEvent = ConnectionStatusEvent.Unknown;
                if (response == null)
                {
                    // With no reply object at all, the status stays Unknown.
                    return Error("No response from the API", "APIServerError", connectionStatusEvent);
                }

                // An empty body counts as a failure only when the definition expects a response
                // status. With None, an empty body can still end as "Success" further down.
                if (string.IsNullOrEmpty(response.Result) && messageDefinition.Response.ResponseStatusType !=

                                                                        ResponseStatusType.None)
                {
                    // The empty-body case reports Connection_Failure, unlike the null reply, which
                    // stays Unknown.
                    connectionStatusEvent = ConnectionStatusEvent.Connection_Failure;
                    return Error("No response from the API", "APIServerError", connectionStatusEvent);
                }

                // The comparison is exact and case-sensitive, so a body such as "unauthorized" is
                // not caught here.
                if (response.Result == "Unauthorized")
                {
                    connectionStatusEvent = ConnectionStatusEvent.Connection_Failure;
                    return Error(response.Result, "Unauthorized", connectionStatusEvent);
                }

                // A definition of type None skips parsing when it has no Success parser input.
                // When it has one and the call did not fail, control falls through to the parser.
                if (messageDefinition.Response.ResponseStatusType == ResponseStatusType.None)
                {
                    // If this is a message with response type as none and there are no Success messages
                    // then no point in checking for errors as there is no Parser definition
                    // We just need to send Success response message to the TE as per the RequestProcessing type
                    if (string.IsNullOrEmpty(messageDefinition.Response.ParserInput?.Success) && !response.IsError)
                    {
                        // An empty body is reported as the literal text "Success".
                        if (string.IsNullOrEmpty(response.Result))
                        {
                            response.Result = "Success";
                        }

                        return Success(response.Result);
                    }

                    // Check if response contains errors
                    if (response.IsError)
                    {
                        // A server error takes priority over a transport timeout when both flags
                        // are set.
                        if (response.IsServerError)
                        {
                            connectionStatusEvent = ConnectionStatusEvent.Connection_Failure;
                            return Error(response.Result, "APIServerError", connectionStatusEvent);
                        }
                        if (response.IsTransportTimeout)
                        {
                            return Error(response.Result, ConnectionStatusEvent.Operation_Failure_Transport_Timeout, false);
                        }

                        // Errors that are neither server errors nor timeouts carry only the reply
                        // text, with no connection status event.
                        return Error(response.Result, false);
                    }
                }

                // The success message is created before parsing and passed in objList, so the
                // parser can fill it.
                InputNG rmsgForSuccess = new(messageDefinition.SuccessResponseMessageId);
                List<BaseParserObject> objList = [settings, rmsgForSuccess];
                // The returned state carries the result node, the error flag and text, and the
                // optional disconnect flag.
                var state = RestDataParser.Parse(response.Result, messageDefinition, objList, out _);

                // A null flag means the parser found no connection information, and the status is
                // left as it was.
                if (state.IsDeviceDisconnected.HasValue)
                {
                    if (state.IsDeviceDisconnected.Value)
                    {
                        connectionStatusEvent = ConnectionStatusEvent.Disconnected;
                        // The separate Disconnected message goes out before the error check, so it
                        // is sent even if this reply becomes an error or an Alert.
                        SendDisconnectedMessage(msg, state.Result, connectionStatusEvent);
                    }
                    else
                    {
                        connectionStatusEvent = ConnectionStatusEvent.Reconnected;
                    }
                }

                // check if response contains errors
                if (state.IsError)
                {
                    // A server error or transport timeout overrides the Disconnected or
                    // Reconnected status set above.
                    if (response.IsServerError)
                    {
                        connectionStatusEvent = ConnectionStatusEvent.Connection_Failure;
                    }
                    else if (response.IsTransportTimeout)
                    {
                        connectionStatusEvent = ConnectionStatusEvent.Operation_Failure_Transport_Timeout;
                    }

                    // The parser's error text is returned with the "Error" category and the status
                    // worked out so far.
                    return Error(state.ErrorMsg, "Error", connectionStatusEvent);
                }

                switch (messageDefinition.RequestProcessing)
                {
                    // Returning null also tells the caller to skip the metrics transfer.
                    case RequestProcessingFlag.Alert:
                        // No response sent back to TE
                        return null;
                    case RequestProcessingFlag.UpdateResource:
                    case RequestProcessingFlag.Reboot:
                        // Update and reboot replies are built from the parsed result by
                        // BuildSuccessMessage.
                        rmsgForSuccess = BuildSuccessMessage(rmsgForSuccess, apiDefinitions, messageDefinition, state, connectionStatusEvent);
                        break;
                    case RequestProcessingFlag.DownloadFile:
                        // Send intermediate success message to TE while the file is downloaded in background
                        rmsgForSuccess = BuildSuccessMessage(rmsgForSuccess, apiDefinitions, messageDefinition, state, connectionStatusEvent);
                        // The parsed result is turned into the download URL with ToString.
                        string url = state.Result.ToString();
                        // Fire-and-forget: this method returns before the download finishes, and
                        // nothing here observes the task's exceptions. The task works on the same
                        // message object that is returned below.
                        _ = Task.Run(async () =>
                        {
                            await DownloadFileAndSendToMsAsync(url, settings, apiDefinitions.AuthorizationType, messageDefinition, rmsgForSuccess);
                        });
                        break;
                    case RequestProcessingFlag.UpdateEqcSchedule:
                    case RequestProcessingFlag.UpdateEqcConfig:
                    case RequestProcessingFlag.UploadEqcLog:
                    case RequestProcessingFlag.DeleteEqcLog:
                    case RequestProcessingFlag.UploadEqcConfig:
                    case RequestProcessingFlag.DeleteEqcConfig:
                        // All six Eqc actions build their success message the same way as updates
                        // and reboots.
                        rmsgForSuccess = BuildSuccessMessage(rmsgForSuccess, apiDefinitions, messageDefinition, state, connectionStatusEvent);
                        break;
                    default:
                        // Any other RequestProcessing value, including ones the parser accepted,
                        // ends as an error that embeds the message text.
                        return Error("Unsupported device action message " + msg, false);
                }
                return rmsgForSuccess;
            }
            catch (Exception e)
            {
                return Error("Exception when handling device action response", e);
            }
        }

        /// <summary>
        /// Changes the passed message in place and returns the same instance, with its Resource and
        /// ConnectionStatusEvent set.
        /// </summary>
        private InputNG BuildSuccessMessage(
            InputNG rmsgForSuccess,
            RestAPI apiDefinitions,
            ReqRespDefinition messageDefinition,
            PayloadParser.ResponseState state,
            ConnectionStatusEvent connectionStatusEvent)
        {
            // The parsed status (Unknown, Reconnected, and so on) is adjusted for the API type
            // before it goes into the message.
            connectionStatusEvent = CalculateSuccessConnectionStatusEvent(apiDefinitions.ApiType, connectionStatusEvent);

            // A plain "Success" response carries the result as a string.
            rmsgForSuccess.Resource = messageDefinition.SuccessResponseMessageId == "Success" ? state.Result?.ToString() : state.Result;
            // This overwrites any status the parser may have set on the message.
            rmsgForSuccess.ConnectionStatusEvent = connectionStatusEvent;

            return rmsgForSuccess;
        }

        /// <summary>
        /// Unpacks the identifying fields of the request. A null msg yields null fields through the
        /// ?. operators.
        /// </summary>
        private void SendDisconnectedMessage(InputNG msg, JsonNode result, ConnectionStatusEvent connectionStatusEvent)
        {
            SendDisconnectedMessage(msg?.Connection, msg?.DeviceId, msg?.DeviceType, msg?.ApiId, msg?.ApiInstanceId, connectionStatusEvent, result);
        }

        /// <summary>
        /// Builds a "Disconnected" message with a new transaction id, the device and API
        /// identifiers, and the parsed result as its resource, then sends it to TE.
        /// </summary>
        private void SendDisconnectedMessage(IConnectionInfo connection, string deviceId, string deviceType, string apiId, string apiInstanceId, ConnectionStatusEvent connectionStatusEvent, JsonNode result)
        {
            try
            {
                Log.Info($"Sending disconnected message for device {deviceId}");
                var inputMsg = new InputNG("Disconnected", connection, connectionStatusEvent)
                {
                    TransactionId = TransactionHelper.GetTransactionId(),
                    DeviceId = deviceId,
                    DeviceType = deviceType,
                    ApiId = apiId,
                    ApiInstanceId = apiInstanceId,
                    Resource = result
                };

                // Failures while building or sending are logged and swallowed, so response
                // handling in the caller carries on.
                SendToTEConnectionHandler(inputMsg, this);
            }
            catch (Exception e)
            {
                Log.Error($"Exception when sending disconnected message for device {deviceId}", e);
            }
        }

        /// <summary>
        /// Combines the settings with their WhrSubscriberInfo and serializes them to a JsonNode
        /// with the handler's serializer options. That node is the payload of the API-registered
        /// message sent to TE.
        /// </summary>
        private void SendApiRegisteredMessage(string apiId, string apiInstanceId, RestSettings settings)
        {
            var registrationConfigs = new RestRegisterAPISettings(settings, settings.WhrSubscriberInfo);

            var restRegisterAPISettings = JsonSerializer.SerializeToNode(registrationConfigs, JsonSerializerOptions);
            SendApiRegisteredMessageToTE(apiId, apiInstanceId, restRegisterAPISettings);
        }

        /// <summary>
        /// Nothing is returned; every outcome is reported through SendOkAsync or SendErrAsync. The
        /// device is registered in CustomCertificateDeployOrchestrator and a certificate state
        /// machine is attached, starting at CheckStateStart. The machine is advanced once before
        /// the OK reply.
        /// </summary>
        private async Task ProcessCustomDeployCertificateAsync(InputNG msg, RestSettings settings, ReqRespDefinition messageDefinition)
        {
            StateMachine<EpsonCertificateState, EpsonCertificateCommand, JsonNode> st = null;
            try
            {
                var customResponse = messageDefinition.Response?.LongRunningResponse;

                if (customResponse == null)
                {
                    // Thrown inside the try, so the catch below turns it into an error reply.
                    throw new InvalidOperationException($"Cannot start because Long Running Response is not defined for '{messageDefinition.Name}'");
                }

                // The timeout is derived from the request's expiry time and may be null.
                TimeSpan? transportTimeout = RestStateObject.Instance.CalculateTransactionTransportTimeout(msg.UnixTransactionExpiryTime);

                var isAdded = this.CustomCertificateDeployOrchestrator.TryAddById(msg.DeviceId, msg.DeviceType,
                    msg.OperationId, msg.ApiId, settings, transportTimeout);

                // A false result means this device id already has a deployment running. The
                // existing entry is left untouched.
                if (!isAdded)
                {
                    await SendErrAsync($"Certificate Deployment for the device {msg.DeviceId} is already in progress", msg, ConnectionStatusEvent.Unknown);
                    return;
                }

                st = new(EpsonCertificateReplaceTransitions, customResponse, EpsonCertificateState.CheckStateStart);

                // The request's resource becomes the state machine's working data.
                st.SetData(msg.Resource);

                if (!this.CustomCertificateDeployOrchestrator.TrySetStateMachine(msg.DeviceId, st))
                {
                    // Removing the entry here keeps later deployments for this device from being
                    // refused as "already in progress".
                    this.CustomCertificateDeployOrchestrator.TryRemoveById(msg.DeviceId);
                    await SendErrAsync($"Cannot set certificate deploy state machine for device {msg.DeviceId}", msg, ConnectionStatusEvent.Unknown);
                    return;
                }

                // The OK reply below is sent only after this first step completes. An exception
                // here removes the entry and sends an error instead.
                await this.CustomCertificateDeployOrchestrator.MoveNextAsync(msg.DeviceId, msg.OperationId, customResponse.SuccessId);

                await SendOkAsync($"Certificate deployment started", msg, ConnectionStatusEvent.Unknown);
            }
            catch (Exception e)
            {
                string err = "Exception when handling certificate deployment";
                Log.Error(err, e);
                this.CustomCertificateDeployOrchestrator.TryRemoveById(msg.DeviceId);
                await SendErrAsync(err, msg, ConnectionStatusEvent.Unknown);

                return;
            }
        }

        /// <summary>
        /// Reserves the device in FwUpdateChecker first, so a second update for the same device
        /// gets an error reply. Once validation passes, the state machine runs in the background
        /// and "Firmware download started" is sent at once.
        /// </summary>
        private async Task ProcessPushFirmwareUpdateAsync(InputNG msg, RestSettings settings, RestAPI apiDefinitions, ReqRespDefinition messageDefinition)
        {
            if (!this.FwUpdateChecker.TryAddDeviceToPendingUpdate(msg.DeviceId, msg.DeviceType, apiDefinitions.Id, messageDefinition, settings))
            {
                var resp = Error("Another firmware update for this device is in progress.", false);
                await SendDeviceActionResponseAsync(resp, msg);
                return;
            }

            try
            {
                // The state machine below needs this LongRunningResponse.
                var customResponse = messageDefinition.Response?.LongRunningResponse;

                if (customResponse == null)
                {
                    throw new InvalidOperationException($"Cannot start because Long Running Response is not defined for '{messageDefinition.Name}'");
                }

                // Called here only for its check. Its returned URL and store id are read again in
                // the RequestDownloadResponse state.
                ValidateFileStoreInput(msg, "File");



                // Work inside this task is outside the surrounding try, so its failures are
                // handled by the state-transition code and not by the catch below.
                _ = Task.Run(async () =>
                {
                    // The machine starts at FetchingSoftware, and
                    // StartFirmwareUpdateStateMachineAsync advances it with Ok before the loop.
                    StateMachine<FirmwareState, FirmwareCommand, InputNG> st = new(FirmwareUpdateTransitions, customResponse, FirmwareState.FetchingSoftware);

                    if (!this.FwUpdateChecker.TrySetStateMachine(msg.DeviceId, st))
                    {
                        Log.Error($"Cannot set firmware update state machine for device {msg.DeviceId}");
                        // When the machine cannot be attached, the failure is only logged and the
                        // task ends.
                        return;
                    }

                    await StartFirmwareUpdateStateMachineAsync(st, msg, settings, apiDefinitions, messageDefinition);
                });

                // This reply reports only that the background work was started, not that the
                // update succeeded.
                var responseOk = Success("Firmware download started");
                await SendDeviceActionResponseAsync(responseOk, msg);
            }
            catch (Exception e)
            {
                // Releases the reservation so that a later request for this device can start an
                // update.
                this.FwUpdateChecker.RemoveDeviceFromPendingUpdate(msg.DeviceId);

                InputNG outputMsg = Error("Exception when handling device action", e);
                await SendDeviceActionResponseAsync(outputMsg, msg);
            }
        }

        /// <summary>
        /// Advances the machine once with Ok, then calls HandleStateTransitionAsync repeatedly
        /// while it returns true. A limit of ten calls guards against an endless cycle between
        /// states.
        /// </summary>
        private async Task StartFirmwareUpdateStateMachineAsync(StateMachine<FirmwareState, FirmwareCommand, InputNG> st, InputNG msg, RestSettings settings, RestAPI apiDefinitions, ReqRespDefinition messageDefinition)
        {
            st.MoveNext(FirmwareCommand.Ok);
            List<BaseParserObject> objList = [msg, settings];
            bool isNetworkReconnectedOrRequestSucceeded = true;

            // Maximum 10 transitions allowed to avoid infinite loop
            int transitionCount = 0;
            // The single & evaluates both sides, so the counter goes up even on the final check.
            // Calls run while the counter was 0 through 9, which is ten calls. A false result at
            // any call ends the loop with the flag false.
            while (transitionCount++ < 10 & isNetworkReconnectedOrRequestSucceeded)
            {
                isNetworkReconnectedOrRequestSucceeded = await HandleStateTransitionAsync(st, apiDefinitions, messageDefinition, settings, msg, objList);
            }

            // The state transition loop reached its maximum which means the processing is in a loop
            if (isNetworkReconnectedOrRequestSucceeded)
            {
                string error = $"Processing for '{messageDefinition.RequestProcessing}' reaches max 10 transitions. It maybe in a loop and will be terminated.";
                Log.Error(error);
                // The alert is built from the state machine's AlertTemplate with the loop error
                // text.
                InputNG outputMsg = ResultAlert(st.AlertTemplate, false, error);
                // Assign missing properties from the incoming message such as corelationId, transationId, etc.
                outputMsg.AssignMissingPropertiesFromIncomingMessage(msg);
                SendToTEConnectionHandler(outputMsg, this);

                // Releases the device so that a new firmware update can be requested.
                this.FwUpdateChecker.RemoveDeviceFromPendingUpdate(msg.DeviceId);
            }
        }

        /// <summary>
        /// Returns true only after one of the two request states has sent its request and passed
        /// the reply to FirmwareUpdateReceivedResponse. Polling and sending the update reply return
        /// false, which ends the caller's loop. Any exception sends an alert, releases the device
        /// and also returns false.
        /// </summary>
        private async Task<bool> HandleStateTransitionAsync(
            StateMachine<FirmwareState, FirmwareCommand, InputNG> st,
            RestAPI apiDef,
            ReqRespDefinition msgDef,
            RestSettings settings,
            InputNG msg,
            List<BaseParserObject> objList)
        {
            bool continueTransition = false;

            try
            {
                switch (st.CurrentState)
                {
                    case FirmwareState.RequestDownloadResponse:
                        (string fileUrl, string fileStoreId) = ValidateFileStoreInput(msg, "File");
                        // The firmware file is fetched from the FileStore by URL and store id, and
                        // a null stream is treated as a missing file.
                        System.IO.Stream stream = await RestStateObject.Instance.FileStoreModule.GetFileAsync(fileUrl, fileStoreId);

                        if (stream == null)
                        {
                            throw new System.IO.FileNotFoundException($"Failed to get {fileUrl} from FileStore");
                        }

                        // The file stream goes to the request as an extra argument, along with the
                        // firmware message definition.
                        TResult responseDownload = await HttpConnection.ExecuteRequestAsync(apiDef, settings, msgDef, objList, stream);
                        FirmwareUpdateReceivedResponse(responseDownload, msgDef, st, msg, objList);
                        continueTransition = true;
                        break;

                    case FirmwareState.RequestRebootResponse:
                        // The reboot call uses the API's own Reboot definition, not the firmware
                        // definition, so a missing Reboot definition ends the flow with an alert.
                        if (!apiDef.TryGetMessageDef(RequestProcessingFlag.Reboot, out ReqRespDefinition rebootDef))
                        {
                            throw new Exception("Failed to apply firmware because reboot definition not found");
                        }
                        TResult response = await HttpConnection.ExecuteRequestAsync(apiDef, settings, rebootDef, objList);
                        FirmwareUpdateReceivedResponse(response, rebootDef, st, msg, objList);
                        continueTransition = true;
                        break;

                    case FirmwareState.InitiatePolling:
                        // Example: with UpdateDelayCheckSeconds set to 30, polling of the device
                        // firmware version is scheduled to start 30 seconds from now.
                        int reconnectionPollingDelay = RestStateObject.Instance.FirmwareUpdateSettings.UpdateDelayCheckSeconds;
                        Log.Debug($"Waiting {reconnectionPollingDelay}s before checking firmware...");
                        this.FwUpdateChecker.StartPollingDeviceFwVersion(msg.DeviceId, null, DateTimeOffset.UtcNow + TimeSpan.FromSeconds(reconnectionPollingDelay));
                        // Leaves continueTransition false, so the loop ends and FwUpdateChecker
                        // polling carries on from here.
                        break;

                    case FirmwareState.UpdateDeviceResponse:
                        // When the data message is present, it gets the request's correlation and
                        // transaction fields before it is sent. A null message means nothing is
                        // sent.
                        if (st.Data != null)
                        {
                            st.Data.AssignMissingPropertiesFromIncomingMessage(msg);
                            SendToTEConnectionHandler(st.Data, this);
                        }
                        break;

                    default:
                        // States without a handler go to the catch below and end as an alert.
                        throw new InvalidOperationException($"Handler for state {st.CurrentState} is not implemented");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception when processing state transition", ex);
                // Releasing the device on any failure lets a new update be requested for it.
                this.FwUpdateChecker.RemoveDeviceFromPendingUpdate(msg.DeviceId);

                InputNG outputMsg = ResultAlert(st.AlertTemplate, false, ex.Message);
                // Assign missing properties from the incoming message such as corelationId, transationId, etc.
                outputMsg.AssignMissingPropertiesFromIncomingMessage(msg);
                SendToTEConnectionHandler(outputMsg, this);
            }

            return continueTransition;
        }

        #endregion
    }
}
