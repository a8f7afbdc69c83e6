/*
 * Builds the alerts and replies that report the result of device operations, and holds the types
 * used for REST results and bulk actions. Firmware work runs a discovery pass to check the device,
 * then moves the update's state machine to Preserved or Failed and hands the next state transition
 * to the thread pool. Error and success replies copy the incoming message's operation id so the
 * response matches its request. A bulk-action manager collects pairs of request ids and device ids
 * up to a per-batch limit, and a one-shot timer started when the manager is created ends the
 * batch.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.RestCustomStateMachines;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;
using TransactionHelper = Dratavo.IoT.Protocols.Utilities.PACommon.TransactionHelper;

namespace Dratavo.IoT.Protocols.Stacks.Rest;

public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>,
    IMessageHandler<WebhookAsyncResponseData>,
    IMessageHandler<PresenceRegistrationMsg>,
    IPicMessagesSender
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Used here to stop tracking a device whose firmware update response fails to parse.
    /// </summary>
    private BaseFirmwareUpdateChecker<ReqRespDefinition> FwUpdateChecker { get; }

    /// <summary>
    /// OperationResult takes SuccessId or FailureId from the long-running definition, chosen by
    /// success; each call gets a new transaction id, and text is stored as ErrorMessage even for a
    /// success.
    /// </summary>
    private static InputNG ResultOperationIdAlert(CustomLongRunningResponse responseDef, bool success, string text,
        string operationId, string deviceId, string deviceType, string apiId, string apiInstanceId,
        System.Text.Json.Nodes.JsonNode? resource = null)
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
            PAtoMSMessageMetrics = new PAtoMSMessageMetrics { PAToMSMessageType = PAToMSMessageType.Status },
            ErrorMessage = text
        };
    }

    /// <summary>
    /// Needs a Discover definition for the API or throws; the check passes ("OK") only when
    /// discovery's first tuple item is true, otherwise null. The settings cast throws if they are
    /// not RestSettings.
    /// </summary>
    private async Task<string?> CheckFirmwareAsync(string apiId, ReqRespDefinition msgDef,
        SettingsNG settings, string apiInstanceId)
    {
        var apiDefinitions = RestStateObject.Instance.GetApiDefinitions<RestAPI>(apiId);
        if (!apiDefinitions.TryGetMessageDef(RequestProcessingFlag.Discover, out var def))
        {
            throw new Exception("Dicover definition not found for " + apiId);
        }

        var discoveryResult = await GetDiscoveredDevicesAsync(InputNG.Dummy, apiDefinitions, def, (RestSettings) settings);
        return discoveryResult.Item1 ? "OK" : null;
    }

    /// <summary>
    /// Success moves the state machine to Preserved; any other outcome moves it to Failed with the
    /// reboot-timeout text.
    /// </summary>
    private void OnFwUpdateCompleted(BaseFirmwareUpdateChecker<ReqRespDefinition>.PendingFirmwareUpdateInfo info,
    bool success, bool timeout, string? actualFw = null)
    {
        InputNG alert;
        if (success)
        {
            alert = ResultAlert(info.MsgDef.Response.LongRunningResponse, true, "Firmware update completed succesfully");
            info.StateMachine.MoveNext(FirmwareCommand.Preserved, alert);
        }
        else
        {
            alert = ResultAlert(info.MsgDef.Response.LongRunningResponse, false, "Timeout waiting for device to reboot");
            info.StateMachine.MoveNext(FirmwareCommand.Failed, alert);
        }

        // InputNG is a reference type, so properties filled in here also appear on the object
        // already handed to MoveNext.
        info.AssignMissingPropertiesToAlertMessage(alert);

        var apiDef = RestStateObject.Instance.GetApiDefinitions(info.ApiId);
        // This is not awaited: the callback returns at once, and exceptions from the transition
        // handling do not reach the caller.
        Task.Run(async () => await HandleStateTransitionAsync(info.StateMachine, apiDef, info.MsgDef,
            (RestSettings) info.Settings, InputNG.Dummy, []));
    }

    #region error reporting

    /// <summary>
    /// cse defaults to 0; copying OperationId links the error reply to the request that caused it.
    /// </summary>
    private async Task SendErrAsync(string text, InputNG msg, ConnectionStatusEvent cse = 0)
    {
        var outputNg = Error(text, cse, false);
        outputNg.OperationId = msg.OperationId;
        await SendDeviceActionResponseAsync(outputNg, msg);
    }

    /// <summary>
    /// Same as SendErrAsync but builds a success output.
    /// </summary>
    private async Task SendOkAsync(string text, InputNG msg, ConnectionStatusEvent cse = 0)
    {
        var outputNg = Success(text, cse);
        outputNg.OperationId = msg.OperationId;
        await SendDeviceActionResponseAsync(outputNg, msg);
    }

    #endregion

    /// <summary>
    /// Only the parsed state decides the outcome, not the TResult flags. On a parse error the
    /// device leaves the pending-update set and the machine fails with the parser's message.
    /// Otherwise it moves to Preserved with no alert. Because c is passed by ref, changes made
    /// through it are seen by the caller.
    /// </summary>
    private void HandleFirmwareUpdateResponse(RestMessageHandler.TResult response, ReqRespDefinition requestDef, ref RestMessageHandler.FirmwareUpdateContext c)
    {
        ResponseState state = RestDataParser.Parse(response.Result, requestDef, c.objList, out var discoveriesList);
        if (state.IsError)
        {
            this.FwUpdateChecker.RemoveDeviceFromPendingUpdate(c.msg.DeviceId);
            InputNG input = ResultAlert(c.st.AlertTemplate, false, state.ErrorMsg);
            c.st.MoveNext(FirmwareCommand.Failed, input);
        }
        else
        {
            c.st.MoveNext(FirmwareCommand.Preserved, (InputNG) null);
        }
    }

    /// <summary>
    /// Carries the raw response body and flags that tell apart a general error, a server error and
    /// a transport timeout; only code in this assembly can set them.
    /// </summary>
    public class TResult
    {
        internal string Result { get; set; }

        internal bool IsError { get; set; }

        internal bool IsServerError { get; set; }

        internal bool IsTransportTimeout { get; set; }
    }

    /// <param name="Success">Validation Result</param>
    /// <param name="ApiDefinitions">API Definitions</param>
    /// <param name="MessageDefinition">Message Definition</param>
    /// <param name="Settings">Setting object</param>
    /// <param name="ErrorMessage">Validation Error</param>
    private record struct RestBulkActionValidationResult(
        bool Success,
        RestAPI? ApiDefinitions = null,
        ReqRespDefinition? MessageDefinition = null,
        RestSettings? Settings = null,
        string? ErrorMessage = null);

    /// <summary>
    /// Identifies a bulk message to be stored for each requested devices
    /// </summary>
    /// <param name="ApiId">API Identifier</param>
    /// <param name="ApiInstanceId">Api Connection ID</param>
    /// <param name="MessageId">Command</param>
    private record struct RestBulkActionDictionaryKey(
        string? ApiId,
        string? ApiInstanceId,
        string? MessageId,
        string? CommonPayloadText);

    /// <summary>
    /// Contains information about stored given <see cref="RestMessageHandler.RestBulkActionDictionaryKey"/>
    /// </summary>
    /// <param name="storedActionInfo">Stored Action Information that were requested to perform.</param>
    /// <param name="commonPayloadText">Common Payload </param>
    public class RestBulkActionManager(InputNG storedActionInfo, string commonPayloadText, Action onBulkActionTimerElapsed)
    {
        /// <summary>
        /// Stores all device id and its request id.
        /// </summary>
        public RestBulkRequestObject BulkRequestObject { get; } = new();

        /// <summary>
        /// The timer starts at construction, so the accumulation window opens when the manager is
        /// created, not when the first request is added.
        /// </summary>
        private System.Timers.Timer? BulkActionExecutionTimer { get; set; } = CreateBulkActionExecutionTimer(onBulkActionTimerElapsed);

        public InputNG StoredActionInfo { get; } = storedActionInfo;

        public string CommonPayloadText { get; } = commonPayloadText;

        private static System.Timers.Timer CreateBulkActionExecutionTimer(Action onBulkActionTimerElapsed)
        {
            // AutoReset false makes it fire once; the Elapsed callback runs on a thread-pool
            // thread and can overlap calls to AddRequestsUpToLimit.
            var timer = new System.Timers.Timer(MaxAccumulationTimePerBatchRequestMs)
            {
                AutoReset = false
            };
            timer.Elapsed += (_, _) =>
            {
                onBulkActionTimerElapsed();
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Adds requests up to <see cref="RestMessageHandler.MaxDevicesPerBatchRequest"/>
        /// </summary>
        /// <param name="requestIds">Request ID that requested by users</param>
        /// <param name="deviceIds">Device ID that requested by users</param>
        /// <returns>Total number of requests added.</returns>
        public int AddRequestsUpToLimit(IList<uint> requestIds, IList<string> deviceIds)
        {
            var currentRequestCount = BulkRequestObject.RequestIds.Count;
            // Worked example, if the limit were 100: with 95 stored and 10 offered, Min(5, 10) =
            // 5, so five pairs are added and the caller must handle the other five.
            var slotsAvailable = Math.Min(MaxDevicesPerBatchRequest - currentRequestCount, requestIds.Count);

            // A batch already at or above the limit gives zero or less, and nothing is added.
            if (slotsAvailable <= 0)
            {
                return 0;
            }

            // Take keeps list order, so request and device ids stay paired by index; a shorter
            // deviceIds list would add fewer device ids than request ids.
            BulkRequestObject.AddRequests(
                requestIds.Take(slotsAvailable).ToList(),
                deviceIds.Take(slotsAvailable).ToList()
            );
            return slotsAvailable;
        }

        /// <summary>
        /// Disposes Timer of current bulk action execution
        /// </summary>
        public void DisposeTimer()
        {
            // Stops and then disposes the timer; setting it to null makes repeated calls do
            // nothing through the null-conditional operator.
            BulkActionExecutionTimer?.Stop();
            BulkActionExecutionTimer?.Dispose();
            BulkActionExecutionTimer = null;
        }
    }
}
