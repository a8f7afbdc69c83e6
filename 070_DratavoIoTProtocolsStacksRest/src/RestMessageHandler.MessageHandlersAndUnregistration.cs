/*
 * Handles the asynchronous and registration traffic of the REST message handler, along with its
 * connection bookkeeping and its unregistration. Webhook responses are matched to the pending
 * request that produced them, parsed with the stored API settings, and sent on as InputNG replies
 * to the transaction-engine connection. Presence messages from PIC agents build new RestSettings,
 * validate them, store them, register rate limiting and can start device discovery. Unregistration
 * removes each webhook subscriber and, when unsubscribe definitions exist, sends unsubscribe
 * requests over the Http connection. File downloads and certificate-deploy completions are turned
 * into alert messages for the transaction engine.
 */
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Exceptions;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.Utilities;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;
using Dratavo.IoT.Protocols.Stacks.Rest.Certificates;
using Dratavo.IoT.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels;
using Dratavo.IoT.Protocols.Stacks.Rest.StateMachines;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;
using Dratavo.IoT.Protocols.Utilities.ApiDefinitionsBase;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>, IMessageHandler<WebhookAsyncResponseData>,
        IMessageHandler<PresenceRegistrationMsg>, IPicMessagesSender
    {
        /// <summary>
        /// Handing webhook response
        /// </summary>
        /// <param name="data"></param>
        public async Task<bool> HandleMessageAsync(WebhookAsyncResponseData data, IListenerManager sender)
        {
            // The pending entry for this request id comes back through the out parameter, and the
            // return value says whether its deadline has passed; a null entry means no request
            // with this id is pending.
            var expired = MessageExpirationHandler.DisposeInfoAndCheckIfExpired(data.RequestId, out var expirationInfo);

            if (expirationInfo == null)
            {
                Log.Warn($"No ongoing asynchronous request with ID {data.RequestId} found");

                // be resilient, return false would trigger alert
                return true;
            }

            // Only bulk-action expiration info carries the API, instance, device and
            // message-definition values that the rest of the method reads, so any other kind is
            // logged and dropped.
            if (expirationInfo is not RestBulkActionRequestExpirationInfo restInfo)
            {
                Log.Error($"Invalid expiration info for asynchronous request with ID {data.RequestId}");

                // be resilient, return false would trigger alert
                return true;
            }

            // The stopwatch starts before the reply is built, so the time spent parsing is part of
            // what TransferStopwatchTo hands on to the reply.
            var pAtoMSMessageMetrics = new PAtoMSMessageMetrics();

            pAtoMSMessageMetrics.SignalResponseOrAlertMessageProcessingStart();

            InputNG returnMessage;
            // A timed-out request still gets a reply: an error is sent to the transaction engine
            // so the originator learns of the timeout, and the timeout is also counted in the
            // statistics.
            if (expired)
            {
                returnMessage = BaseMessageHandler<RestAPI, ReqRespDefinition>.Error($"Asynchronous request with ID {data.RequestId} timed out");
                StatisticsService.Instance.SignalTransactionTimeout();
            }
            else
            {
                Log.Info($"Received asynchronous response for request with ID {data.RequestId} of length {data.Json.Length}");

                // Settings are found by the API id and instance id stored with the request; if
                // that instance is no longer registered, the result is null and an error reply is
                // sent instead.
                var settings = RestStateObject.Instance.GetSettings(restInfo.ApiId, restInfo.ApiInstanceId);

                if (settings == null)
                {
                    returnMessage = BaseMessageHandler<RestAPI, ReqRespDefinition>.Error($"Unable to find settings for API ID {restInfo.ApiId} and API instance ID {restInfo.ApiInstanceId}");
                }
                else
                {
                    // The settings go in as a parser object so that bindings in the message
                    // definition can draw values from them while the webhook JSON is parsed.
                    var objs = new List<BaseParserObject> { settings };

                    var response = RestDataParser.Parse(data.Json, restInfo.MessageDefinition, objs, out _);

                    var responseData = response.Result;

                    // Status comes from the parse result and, when the response has a disconnect
                    // flag, from its inverse; with no flag, null is passed and only the error
                    // state counts.
                    var connectionEvent =
                        CalculateConnectionStatusEvent(!response.IsError,
                            response.IsDeviceDisconnected.HasValue
                                ? !response.IsDeviceDisconnected.Value
                                : null);

                    // The disconnected message is sent only when the flag is present and true, and
                    // it is sent in addition to the error or success reply below, not in place of
                    // it.
                    if (response.IsDeviceDisconnected.HasValue && response.IsDeviceDisconnected.Value)
                    {
                        SendDisconnectedMessage(expirationInfo.Connection, restInfo.DeviceId, restInfo.DeviceType, restInfo.ApiId, restInfo.ApiInstanceId, connectionEvent, responseData);
                    }

                    if (response.IsError)
                    {
                        returnMessage = BaseMessageHandler<RestAPI, ReqRespDefinition>.Error(response.ErrorMsg, false);
                    }
                    else
                    {
                        // The literal id "Success" gives a generic success reply holding the
                        // response as text; any other id makes a message of that type with the
                        // parsed JSON as its resource.
                        if (restInfo.MessageDefinition.SuccessResponseMessageId == "Success")
                        {
                            returnMessage = Success(responseData?.ToString(), connectionEvent);
                        }
                        else
                        {
                            returnMessage = new InputNG(restInfo.MessageDefinition.SuccessResponseMessageId, connectionEvent)
                            {
                                Resource = responseData
                            };
                        }
                    }
                }
            }
            // Runs on the message from every branch above, so the timeout, missing-settings and
            // parsed replies all get the connection, request, device and API values of the pending
            // request.
            returnMessage.AssignMissingProperties(expirationInfo.Connection, data.RequestId, restInfo.DeviceId, restInfo.DeviceType, restInfo.ApiId, restInfo.ApiInstanceId);
            pAtoMSMessageMetrics.TransferStopwatchTo(returnMessage.PAtoMSMessageMetrics);

            // True is returned after sending whatever the outcome, since errors travel inside the
            // reply itself.
            SendToTEConnectionHandler(returnMessage, this);

            return true;
        }

        public override Task<bool> HandleMessageAsync(TransactionEngineConnectionEvent data,
            IListenerManager sender)
        {
            // Ack and Connected events get REST-specific handling first; every event, these two
            // included, is then passed to the base handler.
            switch (data.EventType)
            {
                case TransactionEngineConnectionEventType.Ack:
                    WhrHandler?.NewDeviceHelper?.OnAckReceived(data.AckId);
                    break;
                case TransactionEngineConnectionEventType.Connected:
                    // On a new transaction-engine connection the new-device helper is told of the
                    // change and all ongoing downloads from devices are cancelled, which ends
                    // their download loops with a failure alert.
                    WhrHandler?.NewDeviceHelper?.OnTransactionEngineConnectionChange();
                    fileFromDeviceDownloader.CancelDownloads();
                    break;
            }

            return base.HandleMessageAsync(data, sender);
        }

        public async Task<bool> HandleMessageAsync(PresenceRegistrationMsg data, IListenerManager sender)
        {
            try
            {
                var agentUrl = data.AgentRegistration.PicAgentUrl.Contains(':')
                    ? data.AgentRegistration.PicAgentUrl
                    : $"{data.AgentRegistration.PicAgentUrl}:8043";

                var apiDefs = data.ApiDefs;

                // An existing instance of this API is matched by the agent serial number kept in
                // AuxiliaryString1, not by URL, so an agent that reports a new address is still
                // found.
                var existingSettings = RestStateObject.Instance.FindSettingsForApi(
                    apiDefs.Id,
                    x => x.AuxiliaryString1 == data.AgentRegistration.SerialNumber);

                if (existingSettings != null)
                {
                    // If the login and password are unchanged, registration stops here even when
                    // the agent URL differs; changed credentials fall through to a full
                    // re-registration.
                    if (data.AgentRegistration.Login == existingSettings.ApiKey &&
                        data.AgentRegistration.Password == existingSettings.ApiSecret)
                    {
                        Log.Debug($"Agent is already registered {existingSettings.ApiIpAddress}");
                        return true;
                    }

                    Log.Debug($"Re-registering agent {existingSettings.ApiIpAddress} with new credentials");
                }

                // The agent URL becomes the instance id used for storage, rate limiting and
                // discovery below.
                var settings = new RestSettings
                {
                    ApiIpAddress = agentUrl,
                    ApiKey = data.AgentRegistration.Login,
                    ApiSecret = data.AgentRegistration.Password,
                    AuxiliaryString1 = data.AgentRegistration.SerialNumber
                };

                //Validate connectivity to PIC-PA
                await FinalizeValidatingRegistrationAsync(apiDefs, data.DiscoverDef, settings);

                // Settings are stored only after the validation call has returned; if that call
                // throws, the catch returns false and nothing is stored or registered.
                RestStateObject.Instance.AddOrUpdateSettings(apiDefs.Id, settings.ApiIpAddress, settings);

                // Rate limiting is set up per API id and instance URL, using the options of the
                // API definition.
                RestStateObject.Instance.RateLimitingModule.OnApiInstanceRegister(apiDefs.Id, settings.ApiIpAddress,
                    apiDefs.RateLimitingOptions);

                SendApiRegisteredMessage(apiDefs.Id, settings.ApiIpAddress, settings);

                // Discovery runs only when the API defines a SearchDevice message; the new InputNG
                // carries the API id and instance URL so that discovery targets the instance just
                // registered.
                if (apiDefs.TryGetMessageDef(RequestProcessingFlag.SearchDevice, out var def))
                {
                    var msg = new InputNG(def.Name)
                    {
                        ApiId = apiDefs.Id,
                        ApiInstanceId = settings.ApiIpAddress
                    };
                    await ProcessDiscoverDevicesMsgAsync(msg, def, apiDefs);
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception from URL handling, validation, storage or discovery ends up here,
                // and false is returned to the sender.
                Log.Error($"Exception processing presence message from {data.AgentRegistration.PicAgentUrl}", e);
                return false;
            }
        }

        /// <summary>
        /// Adds the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="type">The type.</param>
        public override void AddConnection(IConnection connection, ConnectionType type = ConnectionType.TransactionEngine)
        {
            // Http connections are kept in HttpConnection and the periodic job is told that one is
            // present; any other type is left to the base handler.
            switch (type)
            {
                case ConnectionType.Http:
                    // The cast throws InvalidCastException if an Http connection is not a
                    // RestHttpConnection.
                    HttpConnection = (RestHttpConnection)connection;
                    PicPeriodicJob.SetConnectionPresent();
                    break;
                default:
                    base.AddConnection(connection, type);
                    break;
            }
        }

        public void AddCertificateDeployOrchestartor(CustomCertificateDeployOrchestrator certificateDeployOrchestrator)
        {
            CustomCertificateDeployOrchestrator = certificateDeployOrchestrator;
            // Each completed deploy then raises OnCertDeployCompleted, which reports the result to
            // the transaction engine.
            CustomCertificateDeployOrchestrator.OnCompleted += OnCertDeployCompleted;
        }

        /// <summary>
        /// Gets the connection.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public override IConnection GetConnection(ConnectionType type = ConnectionType.TransactionEngine)
        {
            IConnection connection;

            // Http is served from the property, which is null after RemoveConnection; other types
            // come from the base handler.
            switch (type)
            {
                case ConnectionType.Http:
                    connection = HttpConnection;
                    break;
                default:
                    connection = base.GetConnection(type);
                    break;
            }

            return connection;
        }

        /// <summary>
        /// Removes the connection.
        /// </summary>
        /// <param name="type">The type.</param>
        public override void RemoveConnection(ConnectionType type = ConnectionType.TransactionEngine)
        {
            switch (type)
            {
                // Mirrors AddConnection: the property is cleared and the periodic job is told the
                // connection is gone.
                case ConnectionType.Http:
                    HttpConnection = null;
                    PicPeriodicJob.RemoveConnection();
                    break;
                default:
                    base.RemoveConnection(type);
                    break;
            }
        }

        protected override async Task FinalizeUnregistrationAsync(InputNG msg, RestAPI apiDefinitions, SettingsNG removedSettings)
        {
            // The cast assumes the removed settings belong to a REST instance.
            var restSettings = (RestSettings)removedSettings;

            // Subscribers are looked up under this component's id; with none, neither webhook
            // removal nor device unsubscribe happens.
            if (!restSettings.WhrSubscriberInfo.TryGetValue(RestStateObject.Instance.ComponentId, out var subscribers)
                || subscribers.IsNullOrEmpty())
            {
                Log.Info($"No subscribers for component={RestStateObject.Instance.ComponentId} api={msg.ApiId} ip={restSettings.ApiIpAddress}.");
                return;
            }

            List<BaseParserObject> parserInputs = null;

            // When unsubscribe definitions exist, one parser input list holding the message and
            // the settings is built and shared by every request below.
            var unsubscribeDefs = apiDefinitions.GetAllMessageDefs(RequestProcessingFlag.DeviceUnsubscribe);
            if (unsubscribeDefs.Count > 0)
            {
                //If we have unsubscribe definition
                //We need to trigger unsubscribes with the PIC-PACT instance
                msg.AdditionalBatchItems.TryAdd("PreventPayloadAndHeaderCaching", true); //to prevent duplicate header bindings in SetPayloadAndHeadersAsync
                parserInputs = new List<BaseParserObject>
                {
                    msg,
                    restSettings
                };
            }
            else
            {
                Log.Info($"Unsubscribe definition missing; will only unregister Webhook. api={msg.ApiId} ip={restSettings.ApiIpAddress}.");
            }

            // Each subscriber's webhook is removed first; with no definitions the loop goes no
            // further. Otherwise every definition gets its own request, so 2 subscribers and 3
            // definitions give 6 requests, one after another, and a failed one doesn't stop the
            // rest.
            foreach (var subscriber in subscribers)
            {
                WhrHandler.Unsubscribe(subscriber.SubscriberId);
                if (unsubscribeDefs.Count == 0)
                    continue;

                foreach (var unsubscribeDef in unsubscribeDefs)
                {
                    await SendUnsubscribeToDevicesAsync(msg, subscriber.SubscriberId, apiDefinitions, restSettings, unsubscribeDef, parserInputs);
                }
            }
        }

        /// <summary>
        /// Writes the subscriber id into the message, which is also in the parser inputs, so the
        /// path binding picks it up; because that shared message is overwritten on each call, calls
        /// must not overlap. Errors and exceptions are logged and returned as false, never thrown.
        /// </summary>
        private async Task<bool> SendUnsubscribeToDevicesAsync(InputNG msg, string subscriberId, RestAPI apiDef,
            RestSettings settings, ReqRespDefinition unsubscribeDef, List<BaseParserObject> objs)
        {
            try
            {
                //The webhook registration URL path is a template so we need to pass the path in as a parameter
                //<binding from="PathFromMS/SubscriberUuid" type="Path"/>
                //call unsubscribe with subscriberUuid in the message resource
                //Expects result to not have any errors or be an empty response
                msg.TrySetValue("SubscriberUuid", subscriberId, true);
                // The request is built from the same parser inputs, so the subscriber id set just
                // above is part of it.
                var response = await HttpConnection.ExecuteRequestAsync(apiDef, settings, unsubscribeDef, objs).ConfigureAwait(false);
                // The raw result is parsed with the unsubscribe definition; an empty response
                // counts as success unless parsing reports an error.
                var result = RestDataParser.Parse(response.Result, unsubscribeDef, objs, out _);

                if (result.IsError)
                {
                    Log.Debug($"Device unsubscribe failed subscriberId={subscriberId} ip={settings.ApiIpAddress} api={msg.ApiId}");
                    return false;
                }

                Log.Info($"Device unsubscribe ok subscriberId={subscriberId} ip={settings.ApiIpAddress} api={msg.ApiId}");
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"Device unsubscribe threw an exception subscriberId={subscriberId} ip={settings.ApiIpAddress} api={msg.ApiId}", e);
                return false;
            }
        }

        /// <summary>
        /// ProxyRunning is kept as it is; otherwise a Rest API type gives RestSendOk and any other
        /// type gives SendOk, so the NoChange start value is always replaced.
        /// </summary>
        private ConnectionStatusEvent CalculateSuccessConnectionStatusEvent(ApiType apiType,
            ConnectionStatusEvent currentConnectionStatusEvent)
        {
            var connectionStatusEvent = ConnectionStatusEvent.NoChange;
            if (apiType != ApiType.Rest)
            {
                connectionStatusEvent = currentConnectionStatusEvent == ConnectionStatusEvent.ProxyRunning
                    ? currentConnectionStatusEvent
                    : ConnectionStatusEvent.SendOk;
            }
            else
            {
                connectionStatusEvent = currentConnectionStatusEvent == ConnectionStatusEvent.ProxyRunning
                    ? currentConnectionStatusEvent
                    : ConnectionStatusEvent.RestSendOk;
            }

            return connectionStatusEvent;
        }

        /// <summary>
        /// Process SearchNewDevicesAsync response from the device
        /// </summary>
        /// <param name="input">search devices response</param>
        /// <param name="apiDefinition">api definition</param>
        /// <returns></returns>
        public async Task<InputNG> SendPicDevicesSearchMessageAsync(InputNG input, RestAPI apiDefinition)
        {
            // Delegates to the shared search routine, with the SearchNewDevices flag choosing the
            // message definition.
            return await ProcessSearchNewDevicesInternalAsync(input, apiDefinition, RequestProcessingFlag.SearchNewDevices);
        }

        /// <summary>
        /// Process DiscoverDevicesAsync response from the device
        /// </summary>
        /// <param name="input">DiscoverDevices response</param>
        /// <param name="apiDefinition">api definition</param>
        /// <returns></returns>
        public async Task<InputNG> SendPicDevicesDiscoveryMessageAsync(InputNG input, RestAPI apiDefinition)
        {
            // Delegates straight to the discovery routine and returns its message.
            return await ProcessDiscoverDevicesAsync(input, apiDefinition);
        }

        /// <summary>
        /// Streams a file from the device and sends each chunk as an event message, then sends a
        /// success alert; any exception during the download, cancellation included, sends a failure
        /// alert with the exception message instead.
        /// </summary>
        private async Task DownloadFileAndSendToMsAsync(string url, RestSettings settings, AuthorizationType authType,
            ReqRespDefinition msgDefinition, InputNG info)
        {
            try
            {
                // The token comes from the downloader, so CancelDownloads, called when the
                // transaction engine reconnects, can stop this loop.
                var cancellationToken = fileFromDeviceDownloader.GetCancellationToken();
                await foreach (var chunk in fileFromDeviceDownloader.DownloadAsync(url, settings, authType, cancellationToken))
                {

                    // Each chunk message gets its own transaction id and copies the device and API
                    // fields of the request.
                    var responseMsg = new InputNG(msgDefinition.Response.LongRunningResponse.EventMessageId)
                    {
                        DeviceId = info.DeviceId,
                        TransactionId = TransactionHelper.GetTransactionId(),
                        ApiId = info.ApiId,
                        ApiInstanceId = info.ApiInstanceId,
                        DeviceType = info.DeviceType,
                        PAtoMSMessageMetrics = new PAtoMSMessageMetrics
                        {
                            PAToMSMessageType = PAToMSMessageType.ResponseOrAlert
                        }
                    };
                    responseMsg.Resource = JsonSerializer.SerializeToNode(chunk);
                    TEConnection.Send(responseMsg, this);
                }

                // The success alert is sent only after the stream ends without an exception.
                var successMsg = new InputNG(msgDefinition.Response.LongRunningResponse.AlertResultMessageId)
                {
                    DeviceId = info.DeviceId,
                    TransactionId = TransactionHelper.GetTransactionId(),
                    ApiId = info.ApiId,
                    ApiInstanceId = info.ApiInstanceId,
                    DeviceType = info.DeviceType,
                    PAtoMSMessageMetrics = new PAtoMSMessageMetrics
                    {
                        PAToMSMessageType = PAToMSMessageType.ResponseOrAlert
                    }
                };
                Log.Debug($"Successfully downloaded log file for device {info.DeviceId}");
                successMsg.Resource = fileFromDeviceDownloader.BuildAlertBody(msgDefinition.Response.LongRunningResponse.SuccessId, $"Successfully downloaded log file from device {info.DeviceId}");
                TEConnection.Send(successMsg, this);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to download log file for device {info.DeviceId}: {e}");

                // The failure alert uses the same alert message id as the success alert, with the
                // failure event id and the exception text as its body.
                var failureMsg = new InputNG(msgDefinition.Response.LongRunningResponse.AlertResultMessageId)
                {
                    DeviceId = info.DeviceId,
                    TransactionId = TransactionHelper.GetTransactionId(),
                    ApiId = info.ApiId,
                    ApiInstanceId = info.ApiInstanceId,
                    DeviceType = info.DeviceType,
                    PAtoMSMessageMetrics = new PAtoMSMessageMetrics
                    {
                        PAToMSMessageType = PAToMSMessageType.ResponseOrAlert
                    }
                };
                failureMsg.Resource = fileFromDeviceDownloader.BuildAlertBody(msgDefinition.Response.LongRunningResponse.FailureId, e.Message);
                TEConnection.Send(failureMsg, this);
            }
        }

        /// <summary>
        /// Reads url and sha256Hash from the object under the token key; a missing object yields
        /// null for both. A blank URL throws ArgumentException, while a missing hash only logs a
        /// warning, so the hash returned may be null.
        /// </summary>
        private (string fileUrl, string fileHash) ValidateFileStoreInput(InputNG msg, string token = "File")
        {
            var fileUrl = (string)msg.Resource[token]?["url"];
            var fileHash = (string)msg.Resource[token]?["sha256Hash"];
            if (string.IsNullOrWhiteSpace(fileUrl))
            {
                throw new ArgumentException("File url is missing");
            }

            if (string.IsNullOrWhiteSpace(fileHash))
            {
                //For the non-paginated file download, the hash is not present in the receipt response.
                //Presently hashing is optional.
                Log.Warn($"File hash is not provided");
            }

            return (fileUrl, fileHash);
        }
        /// <summary>
        /// Success gives SuccessId and type "Notification", failure gives FailureId and "Error";
        /// the timestamp is UTC in the "s" pattern, yyyy-MM-ddTHH:mm:ss with no offset. No device
        /// or API fields are set on the message.
        /// </summary>
        private static InputNG ResultAlert(CustomLongRunningResponse responseDef, bool success, string text)
        {
            return new InputNG(responseDef.AlertResultMessageId)
            {
                TransactionId = TransactionHelper.GetTransactionId(),
                PAtoMSMessageMetrics = new PAtoMSMessageMetrics
                {
                    PAToMSMessageType = PAToMSMessageType.ResponseOrAlert
                },
                Resource = JsonSerializer.SerializeToNode(new NotificationMsg
                {
                    EventId = success ? responseDef.SuccessId : responseDef.FailureId,
                    EventDescription = text,
                    Timestamp = DateTimeOffset.UtcNow.ToString("s"),
                    EventType = success ? "Notification" : "Error",
                    NotificationState = "active",
                    NotificationType = "Long-Running Operation"
                })
            };
        }
        /// <summary>
        /// Turns a finished certificate deploy into an alert built from the state machine's
        /// template and the original operation id, using the settings' IP address as the instance
        /// id; the cast assumes REST settings.
        /// </summary>
        private void OnCertDeployCompleted(PendingCertificateDeployInfo info, bool success, string message, JsonNode resource)
        {
            var msg = ResultOperationIdAlert(info.StateMachine.AlertTemplate, success, message, info.OriginalTransactionOperationId, info.DeviceId, info.DeviceType, info.ApiId, ((RestSettings)info.Settings).ApiIpAddress, resource);
            SendToTEConnectionHandler(msg, this);
        }
    }
}
