/*
 * Carries out long-running REST device actions and reports their outcome as messages. A
 * device-to-file action first answers the request, then downloads the file in chunks and sends one
 * event message per chunk followed by a final alert. A file-store push fetches the file, answers
 * the request, sends it to the device and then sends a result alert. Completion callbacks for
 * firmware updates and certificate deploys turn their results into alerts, and the firmware path
 * also advances the update state machine. Shared helpers build the success, error and alert
 * messages. All of these send through TEConnection or the server connection handler.
 */
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using static Dratavo.Connect.Protocols.Stacks.Base.RestCustomStateMachines;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Stacks.Rest.Certificates;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.Connect.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>,
        IMessageHandler<WebhookAsyncResponseData>,
        IMessageHandler,
        IMessageHandler<PresenceRegistrationMsg>,
        IPicMessagesSender
    {
        /// <summary>
        /// One static logger tied to the declaring type is shared by every handler instance.
        /// </summary>
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Writes the subscriber id onto msg, then runs the unsubscribe request and parses its
        /// result. A parse error or any thrown exception is logged and turned into false, so
        /// callers never see an exception from here.
        /// </summary>
        private async Task<bool> SendUnsubscribeToDevicesAsync(
            InputNG msg,
            string subscriberId,
            RestAPI apiDef,
            RestSettings settings,
            ReqRespDefinition unsubscribeDef,
            List<BaseParserObject> objs)
        {
            try
            {
                msg.TrySetValue("SubscriberUuid", subscriberId);

                var unsubscribeRes = await HttpConnection
                    .ExecuteRequestAsync(apiDef, settings, unsubscribeDef, objs)
                    .ConfigureAwait(false);

                // Only the parse state is used; the parsed output is discarded.
                var parseState = RestDataParser.Parse(unsubscribeRes.Result, unsubscribeDef, objs, out var _);

                if (parseState.IsError)
                {
                    Log.Debug($"Device unsubscribe failed subscriberId={subscriberId} ip={settings.ApiIpAddress} api={msg.ApiId}");
                    return false;
                }

                Log.Info($"Device unsubscribe ok subscriberId={subscriberId} ip={settings.ApiIpAddress} api={msg.ApiId}");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"Device unsubscribe threw an exception subscriberId={subscriberId} ip={settings.ApiIpAddress} api={msg.ApiId}", ex);
                return false;
            }
        }

        /// <summary>
        /// Picks the status event to report after a successful request. If the current event is
        /// InitialSubscriptionSent it is kept. Otherwise a Report API gives
        /// LastRestSubscriptionRequestSuccess and any other API type gives LastRestPushDataSuccess.
        /// </summary>
        private ConnectionStatusEvent CalculateSuccessConnectionStatusEvent(ApiType apiType, ConnectionStatusEvent currentConnectionStatusEvent)
        {
            var connectionStatusEvent = ConnectionStatusEvent.None;
            if (apiType == ApiType.Report)
            {
                connectionStatusEvent = currentConnectionStatusEvent == ConnectionStatusEvent.InitialSubscriptionSent ? currentConnectionStatusEvent : ConnectionStatusEvent.LastRestSubscriptionRequestSuccess;
            }
            else
            {
                connectionStatusEvent = currentConnectionStatusEvent == ConnectionStatusEvent.InitialSubscriptionSent ? currentConnectionStatusEvent : ConnectionStatusEvent.LastRestPushDataSuccess;
            }

            return connectionStatusEvent;
        }

        public async Task<InputNG> SendPicDevicesSearchMessageAsync(InputNG input, RestAPI apiDefinition)
        {
            // Passes the search-new-devices flag so the shared internal routine runs in search
            // mode rather than discovery mode.
            var discoveryFlag = RequestProcessingFlag.SearchNewDevices;
            return await ProcessSearchNewDevicesInternalAsync(input, apiDefinition, discoveryFlag);
        }

        public async Task<InputNG> SendPicDevicesDiscoveryMessageAsync(InputNG input, RestAPI apiDefinition)
        {
            return await ProcessDiscoverDevicesAsync(input, apiDefinition);
        }

        /// <summary>
        /// Handles a device action whose response is a text or binary file pulled from the device.
        /// The requester gets an immediate ok or error response, and the file content then follows
        /// as separate messages. Exceptions are caught and reported as a generic processing error.
        /// </summary>
        private async Task ProcessDeviceActionRequestAndHandleTextOrBinaryResponseAsync(
            InputNG msg,
            RestSettings settings,
            RestAPI apiDefinitions,
            ReqRespDefinition messageDefinition)
        {
            // Its token bounds the download and the chunk forwarding. The source is disposed when
            // the method exits.
            using var localCts = new CancellationTokenSource();

            try
            {
                // Check if definition exist
                if (messageDefinition.Response?.LongRunningResponse == null)
                {
                    var ex = "Cannot start because Long Running Response is not defined for '" + messageDefinition.Name + "'";
                    Log.Error(ex);
                    await SendErrAsync(ex, msg);
                    return;
                }

                // The transport timeout comes from the transaction's unix expiry time, so the
                // download cannot outlive the transaction.
                var timeout = RestStateObject.Instance.CalculateTransactionTransportTimeout(msg.UnixTransactionExpiryTime);
                localCts.CancelAfter(timeout);
                var ct = localCts.Token;

                var param = new List<BaseParserObject> { msg, settings };

                // The download result is disposed asynchronously only after SendFileToMsAsync
                // below has consumed its chunks, so the stream stays open while it is forwarded.
                await using var downloadResult =
                    await fileFromDeviceDownloader.DownloadAsync(settings, apiDefinitions, messageDefinition, param, ct);

                // The status event is computed before the error check because both the error and
                // the ok response carry it.
                var cse = CalculateConnectionStatusEventForTextOrBinaryReqest(downloadResult);

                if (downloadResult.IsError)
                {
                    await SendErrAsync(downloadResult.Message, msg, cse);
                    return;
                }

                // The ok response goes out before any chunk, so the requester sees the
                // acknowledgement first, then the file events, then the final alert.
                await SendOkAsync(downloadResult.Message, msg, cse);

                await SendFileToMsAsync(downloadResult, messageDefinition, msg, ct);
            }
            catch (Exception ex)
            {
                Log.Error("Unhandled exception during text/binary action processing", ex);
                await SendErrAsync("Unexpected processing error", msg);
            }
        }

        /// <summary>
        /// Pushes a file from the file store to the device. The ok response is sent only after the
        /// file has been fetched. The outcome of the device request is reported as a separate alert
        /// carrying the connection status event from the response handling.
        /// </summary>
        private async Task ProcessDeviceActionPushFileFromFilestoreAsync(
            InputNG msg,
            RestSettings settings,
            RestAPI apiDefinitions,
            ReqRespDefinition messageDefinition)
        {
            using var localCts = new CancellationTokenSource();

            try
            {
                // Check if definition exist
                if (messageDefinition.Response?.LongRunningResponse == null)
                {
                    var ex = "Cannot start because Long Running Response is not defined for '" + messageDefinition.Name + "'";
                    Log.Error(ex);
                    await SendErrAsync(ex, msg);
                    return;
                }

                var timeout = RestStateObject.Instance.CalculateTransactionTransportTimeout(msg.UnixTransactionExpiryTime);
                localCts.CancelAfter(timeout);
                _ = localCts.Token;

                // Throws ArgumentException when the url is missing; the catch below turns that
                // into the generic error response.
                var (fileUrl, hash) = ValidateFileStoreInput(msg);

                // A null payload means the file could not be fetched, so the device is never
                // contacted.
                var payload = await RestStateObject.Instance.FileStoreModule.GetFileAsync(fileUrl, hash);

                if (payload == null)
                {
                    var err = "Failed to get " + fileUrl + " from FileStore";
                    Log.Error(err);
                    await SendErrAsync(err, msg);
                    return;
                }

                await SendOkAsync("Started push file from ms action for " + messageDefinition.Name, msg);

                var param = new List<BaseParserObject> { msg, settings };

                // The fetched payload is handed to the request together with the message and
                // settings parsing objects.
                var response = await HttpConnection
                    .ExecuteRequestAsync(apiDefinitions, settings, messageDefinition, param, payload);

                var responseResource = await HandleDeviceActionResponseAsync(response, msg, settings, apiDefinitions, messageDefinition)
                    .ConfigureAwait(false);

                // Success depends only on the transport response. On failure the alert text comes
                // from the resource produced by the response handling.
                var isSuccess = !response.IsError;

                var alertMsg = ResultAlert(messageDefinition.Response!.LongRunningResponse,
                    isSuccess,
                    isSuccess
                        ? "Successfully pushed file"
                        : responseResource.Resource!.ToString());

                // ResultAlert leaves device and routing fields unset, so they are copied here from
                // the incoming message.
                alertMsg.AssignMissingPropertiesFromIncomingMessage(msg);

                alertMsg.ConnectionStatusEvent = responseResource.ConnectionStatusEvent;
                TEConnection.Send(alertMsg, this);
            }
            catch (Exception ex)
            {
                Log.Error("Unhandled exception during push configuration file action.", ex);
                await SendErrAsync("Unexpected processing error", msg);
            }
        }
        /// <summary>
        /// Maps a download result to a pull status event by comparing the exact error text. For
        /// example, "Request timeout while downloading file from device." gives
        /// LastRestPullDataTimedOut, any other error text gives LastRestPullDataError, and a
        /// non-error result gives LastRestPullDataSuccess.
        /// </summary>
        private ConnectionStatusEvent CalculateConnectionStatusEventForTextOrBinaryReqest(FileFromDeviceDownloader.ChunkedResult result)
        {
            var cse = ConnectionStatusEvent.None;
            if (result.IsError)
            {
                if (result.Message == "Request timeout while downloading file from device.")
                {
                    cse = ConnectionStatusEvent.LastRestPullDataTimedOut;
                }
                else
                {
                    cse = ConnectionStatusEvent.LastRestPullDataError;
                }
            }
            else
            {
                cse = ConnectionStatusEvent.LastRestPullDataSuccess;
            }

            return cse;
        }

        /// <summary>
        /// Forwards each downloaded chunk as its own event message and then sends a success alert.
        /// Any exception, including a null chunk stream or cancellation through ct, is caught and
        /// reported as an alert carrying the failure id and the exception message. Both alert kinds
        /// use the SuccessResponse message type, so the outcome is carried by the id in the alert
        /// body.
        /// </summary>
        private async Task SendFileToMsAsync(FileFromDeviceDownloader.ChunkedResult result,
            ReqRespDefinition msgDefinition,
            InputNG info,
            CancellationToken ct)
        {
            try
            {
                var longRunningResponseDef = msgDefinition.Response!.LongRunningResponse;
                // A null result or a null chunk stream is thrown here on purpose so the catch
                // below sends the failure alert.
                if (result?.Chunks == null)
                {
                    Log.Warn($"No file chunks returned for device {info.DeviceId}");
                    throw new InvalidOperationException("No file content returned from downloader.");
                }

                Log.Debug($"Started file download for device ID {info.DeviceId}");

                // Chunks are pulled lazily from the downloader, so cancellation or a device error
                // can surface partway through and reach the catch after some chunks were already
                // sent.
                await foreach (var chunk in result.Chunks.WithCancellation(ct))
                {
                    // Every chunk message gets a fresh transaction id but copies the device and
                    // API fields of the original request.
                    var fileResult = new InputNG(longRunningResponseDef.EventMessageId)
                    {
                        DeviceId = info.DeviceId,
                        TransactionId = TransactionHelper.GetTransactionId(),
                        ApiId = info.ApiId,
                        ApiInstanceId = info.ApiInstanceId,
                        DeviceType = info.DeviceType,
                        PAtoMSMessageMetrics = new PAtoMSMessageMetrics
                        {
                            PAToMSMessageType = PAToMSMessageType.SuccessResponse
                        }
                    };
                    // The chunk is serialized as a DataFileType node into the message resource.
                    fileResult.Resource = JsonSerializer.SerializeToNode<DataFileType>(chunk);
                    TEConnection.Send(fileResult, this);
                }

                var alertMsg = new InputNG(longRunningResponseDef.AlertResultMessageId)
                {
                    DeviceId = info.DeviceId,
                    TransactionId = TransactionHelper.GetTransactionId(),
                    ApiId = info.ApiId,
                    ApiInstanceId = info.ApiInstanceId,
                    DeviceType = info.DeviceType,
                    PAtoMSMessageMetrics = new PAtoMSMessageMetrics
                    {
                        PAToMSMessageType = PAToMSMessageType.SuccessResponse
                    }
                };
                Log.Debug($"Successfully downloaded file for device {info.DeviceId}");
                // The success alert is built only after every chunk has been sent.
                alertMsg.Resource = fileFromDeviceDownloader.BuildAlertBody(
                        longRunningResponseDef.SuccessId,
                        $"Successfully downloaded file from device {info.DeviceId}");
                TEConnection.Send(alertMsg, this);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to download file for device {info.DeviceId}: {ex}");
                // The failure alert repeats the routing fields because the one from the try block
                // is out of scope here.
                var alertMsg = new InputNG(msgDefinition.Response!.LongRunningResponse!.AlertResultMessageId)
                {
                    DeviceId = info.DeviceId,
                    TransactionId = TransactionHelper.GetTransactionId(),
                    ApiId = info.ApiId,
                    ApiInstanceId = info.ApiInstanceId,
                    DeviceType = info.DeviceType,
                    PAtoMSMessageMetrics = new PAtoMSMessageMetrics
                    {
                        PAToMSMessageType = PAToMSMessageType.SuccessResponse
                    }
                };
                alertMsg.Resource = fileFromDeviceDownloader.BuildAlertBody(msgDefinition.Response!.LongRunningResponse.FailureId, ex.Message);
                TEConnection.Send(alertMsg, this);
            }
        }
        /// <summary>
        /// Reads the url and sha256Hash from the object named by token in the message resource,
        /// which is "File" by default. For example, {"File":{"url":"u","sha256Hash":"h"}} returns
        /// ("u","h"). A missing or blank url throws, while a missing hash only logs a warning, so
        /// the returned hash may be null or blank.
        /// </summary>
        private (string fileUrl, string hash) ValidateFileStoreInput(
            InputNG msg,
            string token = "File")
        {
            var fileUrl = (string?)msg.Resource[token]?["url"];
            var hash = (string?)msg.Resource[token]?["sha256Hash"];

            if (string.IsNullOrWhiteSpace(fileUrl))
            {
                throw new ArgumentException("File url is missing");
            }

            if (string.IsNullOrWhiteSpace(hash))
            {
                Log.Warn("File hash is not provided");
            }

            return (fileUrl, hash)!;
        }
        /// <summary>
        /// Builds a long-running-operation notification alert. Success selects SuccessId and event
        /// type "Notification"; failure selects FailureId and "Error". The timestamp uses the "s"
        /// sortable format in UTC. Device fields are left for the caller to fill.
        /// </summary>
        private static InputNG ResultAlert(CustomLongRunningResponse responseDef,
            bool success,
            string text)
        {
            return new InputNG(responseDef.AlertResultMessageId)
            {
                TransactionId = TransactionHelper.GetTransactionId(),
                PAtoMSMessageMetrics = new PAtoMSMessageMetrics
                {
                    PAToMSMessageType = PAToMSMessageType.SuccessResponse
                },
                Resource = JsonSerializer.SerializeToNode<NotificationMsg>(new NotificationMsg()
                {
                    EventId = success ? responseDef.SuccessId : responseDef.FailureId,
                    EventDescription = text,
                    Timestamp = DateTimeOffset.UtcNow.ToString("s"),
                    EventType = success ? "Notification" : "Error",
                    NotificationState = "active",
                    NotificationType = "Long-Running Operation"
                }),
            };
        }

        /// <summary>
        /// Reports a certificate deploy result straight to the server connection. It uses the state
        /// machine's alert template and the operation id of the original transaction. Settings are
        /// cast to RestSettings, and their IP address is passed in the apiInstanceId position.
        /// </summary>
        private void OnCertDeployCompleted(PendingCertificateDeployInfo info,
            bool success,
            string message,
            JsonNode resource)
        {
            // SERVER notification (direct to server connection)
            var alert_ostak = ResultOperationIdAlert(
                info.StateMachine.AlertTemplate,
                success,
                message,
                info.OriginalTransactionOperationId,
                info.DeviceId,
                info.DeviceType,
                info.ApiId,
                ((RestSettings)info.Settings).ApiIpAddress,
                resource
                );

            SendToServerConnectionHandler(alert_ostak, this);
        }

        /// <summary>
        /// Builds an alert tied to an operation id, using the default connection info.
        /// OperationResult carries the success or failure id. The text always goes into
        /// ErrorMessage, including on success.
        /// </summary>
        private static InputNG ResultOperationIdAlert(CustomLongRunningResponse responseDef,
            bool success,
            string text,
            string operationId,
            string deviceId,
            string deviceType,
            string apiId,
            string apiInstanceId,
            JsonNode? resource = null)
        {
            return new InputNG(responseDef.AlertResultMessageId, ConnectionInfo.Default)
            {
                OperationId = operationId,
                DeviceId = deviceId,
                DeviceType = deviceType,
                ApiId = apiId,
                ApiInstanceId = apiInstanceId,
                OperationResult = success ? responseDef.SuccessId : responseDef.FailureId,
                TransactionId = TransactionHelper.GetTransactionId(),
                Resource = resource,
                PAtoMSMessageMetrics = new PAtoMSMessageMetrics
                {
                    PAToMSMessageType = PAToMSMessageType.SuccessResponse
                },
                ErrorMessage = text
            };
        }

        /// <summary>
        /// Treats a successful device discovery as proof the device is reachable again. It returns
        /// "OK" when the first element of the discovery result is true, and null otherwise. A
        /// missing discover definition throws instead of returning null.
        /// </summary>
        private async Task<string?> CheckFirmwareAsync(string apiId,
            ReqRespDefinition msgDef,
            SettingsNG settings,
            string apiInstanceId)
        {
            var apiDef = RestStateObject.Instance.GetApiDefinitions<RestAPI>(apiId);
            if (!apiDef.TryGetMessageDef(RequestProcessingFlag.DiscoverDevices, out var discoverDef))
            {
                throw new Exception("Dicover definition not found for " + apiId);
            }

            // InputNG.Dummy is passed because no incoming request message exists for this check.
            var res = await GetDiscoveredDevicesAsync(InputNG.Dummy, apiDef, discoverDef, (RestSettings)settings);
            return res.Item1 == true ? "OK" : null;
        }

        /// <summary>
        /// Turns the firmware update outcome into a result alert and feeds it to the update state
        /// machine as a Success or Error command. Any non-success is reported with the
        /// reboot-timeout text. The follow-up state transition is then run on the thread pool.
        /// </summary>
        private void OnFwUpdateCompleted(
            BaseFirmwareUpdateChecker<ReqRespDefinition>.PendingFirmwareUpdateInfo info,
            bool success,
            bool timeout,
            string? actualFw = null)
        {
            InputNG? resultAlert;

            if (success)
            {
                resultAlert = ResultAlert(info.MsgDef.Response!.LongRunningResponse!,
                    true, "Firmware update completed successfully");

                info.StateMachine.MoveNext(FirmwareCommand.Success, resultAlert);
            }
            else
            {
                resultAlert = ResultAlert(info.MsgDef.Response!.LongRunningResponse!,
                    false, "Timeout waiting for device to reboot");
                info.StateMachine.MoveNext(FirmwareCommand.Error, resultAlert);
            }

            // Fills the missing device and routing fields on the alert from the pending update
            // info.
            info.AssignMissingPropertiesToAlertMessage(resultAlert);

            var apiDef = RestStateObject.Instance.GetApiDefinitions(info.ApiId);
            // The transition task is started and not awaited, so this callback returns at once and
            // exceptions from the transition do not reach it.
            _ = Task.Run(async () => await HandleStateTransitionAsync(info.StateMachine, apiDef, info.MsgDef, (RestSettings)info.Settings, InputNG.Dummy, []));
        }

        /// <summary>
        /// Copies the request's operation id so the error response can be matched to the request
        /// that triggered it.
        /// </summary>
        private async Task SendErrAsync(string text, InputNG msg, ConnectionStatusEvent cse = ConnectionStatusEvent.None)
        {
            var msgResp = Error(text, cse);
            msgResp.OperationId = msg.OperationId;
            await SendDeviceActionResponseAsync(msgResp, msg);
        }

        /// <summary>
        /// Same as SendErrAsync but builds a success response; when no status event is given, the
        /// enum's default value is used.
        /// </summary>
        private async Task SendOkAsync(string text, InputNG msg, ConnectionStatusEvent cse = default)
        {
            var msgResp = Success(text, cse);
            msgResp.OperationId = msg.OperationId;
            await SendDeviceActionResponseAsync(msgResp, msg);
        }

        /// <summary>
        /// Carries a raw response text and three separate flags for a general error, a server error
        /// and a transport timeout.
        /// </summary>
        public class TResult
        {
            internal string? Result { get; set; }
            internal bool IsError { get; set; }
            internal bool IsServerError { get; set; }
            internal bool IsTransportTimeout { get; set; }
        }

        // RestBulkActionValidationResult is declared in RestMessageHandler.BulkActionTypesAndApiSearch.cs (the positional record the callers deconstruct).
    }
}
