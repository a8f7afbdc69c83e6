/*
 * Supports bulk actions and device search for the REST message handler. A value-compared key of
 * API id, instance id, message id and common payload text identifies a bulk request group. Each
 * manager collects request and device ids up to a per-batch limit and calls back once when its
 * accumulation timer ends. The search routine picks a discovery method from the message's API id.
 * It then hands any found addresses to registration, or sends a custom alert to the transaction
 * engine when none are found.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Rest;

/// <summary>
/// REST Message handler. It contains the member variables and methods for  message processing and IO processing of messages
/// </summary>
public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>,
                                          IMessageHandler<WebhookAsyncResponseData>,
                                          IMessageHandler<PresenceRegistrationMsg>,
                                          IPicMessagesSender
{
    /// <summary>
    /// Result of validating a bulk action. The properties are redeclared with setters and set from
    /// the positional parameters, so each field can be changed after construction.
    /// </summary>
    private record struct RestBulkActionValidationResult(bool Success, RestAPI? ApiDefinitions, ReqRespDefinition? MessageDefinition, RestSettings Settings, string? ErrorMessage)
    {
        public bool           Success           { get; set; }           = Success;
        public RestAPI?       ApiDefinitions    { get; set; }           = ApiDefinitions;
        public ReqRespDefinition? MessageDefinition { get; set; }        = MessageDefinition;
        public RestSettings   Settings          { get; set; }           = Settings;
        public string?        ErrorMessage      { get; set; }           = ErrorMessage;
    }
    /// <summary>
    /// Defines a record {ApiId, ApiInstanceId, MessageId, CommonPayloadText} used to uniquely identify bulk requests from multiple devices.
    /// </summary>
    private record struct RestBulkActionDictionaryKey(string? ApiId, string? ApiInstanceId, string? MessageId, string CommonPayloadText)
    {
        /// <summary>
        /// Being a record struct, two keys are equal only when all four fields are equal. So
        /// requests differing in any one field, including payload text, form separate groups.
        /// </summary>
        public string? ApiId               { get; set; } = ApiId;
        public string? ApiInstanceId       { get; set; } = ApiInstanceId;
        public string? MessageId           { get; set; } = MessageId;
        public string  CommonPayloadText   { get; set; } = CommonPayloadText;
    }

    /// <summary>
    /// Class used by BulkActionDictionary to manage bulk action requests and a timer to trigger execution after accumulation window expires
    /// </summary>
    public class RestBulkActionManager
    {
        /// <summary>
        /// Each manager owns its own request object, created along with the manager.
        /// </summary>
        public RestBulkRequestObject BulkRequestObject { get; } = new RestBulkRequestObject();

        public RestBulkActionManager(InputNG storedActionInfo, string commonPayloadText, Action onBulkActionTimerElapsed)
        {
            StoredActionInfo = storedActionInfo;
            CommonPayloadText = commonPayloadText;
            // The timer starts in the constructor, so the accumulation window runs from the moment
            // the manager is created.
            BulkActionExecutionTimer = new System.Timers.Timer(MaxAccumulationTimePerBatchRequestMs);
            // With AutoReset off, the callback fires once per manager, not once per interval. The
            // Elapsed event is raised on a thread-pool thread.
            BulkActionExecutionTimer.AutoReset = false;
            BulkActionExecutionTimer.Elapsed += (_, _) => onBulkActionTimerElapsed();
            BulkActionExecutionTimer.Start();
        }

        private System.Timers.Timer? BulkActionExecutionTimer { get; set; }

        public InputNG StoredActionInfo { get; }
        public string CommonPayloadText { get; }

        /// <summary>
        /// Add requests up to the maximum batch size limit.
        /// </summary>
        /// <param name="requestIds">List of request IDs to add</param>
        /// <param name="deviceIds">List of device IDs corresponding to the request IDs</param>
        /// <returns>Number of requests that were actually added (limited by MaxDevicesPerBatchRequest)</returns>
        public int AddRequestsUpToLimit(IList<uint> requestIds, IList<string> deviceIds)
        {
            // Worked example: with a limit of 50 and 48 ids already held, an incoming list of 5
            // gives a capacity of 2. Two requests are added and 2 is returned, leaving the last 3
            // for the caller.
            var remainingCapacity = MaxDevicesPerBatchRequest - BulkRequestObject.RequestIds.Count;
            var availableRequests = Math.Min(remainingCapacity, requestIds.Count);

            // Returns 0 without changing the batch when the batch is full or the incoming list is
            // empty.
            if (availableRequests <= 0) return 0;

            // Ids are paired by position, so deviceIds must line up with requestIds. Only the
            // first availableRequests entries of each list are taken.
            BulkRequestObject.AddRequests(requestIds.Take(availableRequests).ToList(), deviceIds.Take(availableRequests).ToList());
            return availableRequests;
        }

        public void DisposeTimer()
        {
            // Stops before disposing, and clears the field, so later calls do nothing.
            BulkActionExecutionTimer?.Stop();
            BulkActionExecutionTimer?.Dispose();
            BulkActionExecutionTimer = null;
        }
    }

    /// <summary>
    /// Only Device and Hub APIs are searched. Every other type is logged and returns with no alert
    /// sent.
    /// </summary>
    private async Task PerformApiSearchAsync(InputNG msg, RestAPI apiDefs)
    {
        if(apiDefs.ApiType is ApiType.Device or ApiType.Hub)
        {
            List<string>? foundAddresses = null;
            // Using abstracted helpers from Dratavo.Connect.Protocols.Utilities
            if(msg.ApiId == "10C024BF-C6CC-45B0-9F6F-0AF9C22AE1B7")
            {
                foundAddresses = await Locator
                    .LocateHuePhillipsBridgesAsync(TimeSpan.FromSeconds(5))
                    .ConfigureAwait(false);
            }
            else if(msg.ApiId == "E8275217-F953-4635-87CB-6C941BB220AE")
            {
                // Satoprinters require a special call. Note there are two special flags for the connection
                // speed that are separate from the settings defined in the printer registration.
                var settingsNode = msg.GetValue<JsonNode>("Settings");
                // The custom scan list comes from AuxiliaryString1 in the message's Settings. When
                // Settings is absent the list is null, so the scan below is used.
                var customScanAddresses = settingsNode != null ? System.Text.Json.JsonSerializer.Deserialize<RestSettings>(settingsNode, JsonSerializerOptions)?.AuxiliaryString1 : null;
                if(string.IsNullOrWhiteSpace(customScanAddresses))
                {
                    foundAddresses = Locator.LocateSatoPrinters(5000, 10000);
                }
                else
                {
                    Log.Debug($"Received address info {customScanAddresses}");
                    // Allow specification of custom to nodes to search.
                    foundAddresses = customScanAddresses.Split(',').ToList();
                }

            }
            else if(msg.ApiId == "366D2390-3004-11F0-90A7-0800200C9A66")
            {
                // The timeout comes from the shared RestStateObject instance rather than the
                // message.
                foundAddresses = await Locator.LocateHikvisionDevicesAsync(RestStateObject.Instance.SearchHikvisionTimeoutSeconds);
            }
            else if(msg.ApiId == "70F1F3CC-FD93-4ADB-87B1-A9186FBDBA0D")
            {
                // AuxiliaryString1 is read here as IP ranges. It is passed on even when null.
                string? ipRanges = msg.GetValue<JsonNode>("Settings")?.Deserialize<RestSettings>(JsonSerializerOptions)?.AuxiliaryString1;
                foundAddresses = await Locator.LocateZebraTcpDevicesAsync(ipRanges, 5000);
            }
            else
            {
                // The fallback uses the message's Macs and Tags strings as scan patterns. If both
                // are blank, foundAddresses stays null and the alert branch below runs.
                var arpScanPatternStr = msg.GetValue<string>("Macs");
                var nameScanPatternStr = msg.GetValue<string>("Tags");

                if(!string.IsNullOrWhiteSpace(arpScanPatternStr) ||
                    !string.IsNullOrWhiteSpace(nameScanPatternStr))
                {
                    foundAddresses = Locator.LocateNamedDevices(
                        arpScanPatternStr,
                        nameScanPatternStr,
                        RestStateObject.Instance.UsePinvokeForArp);
                }
            }

            // Both null and empty results fall through to the alert branch.
            if(foundAddresses is {Count: > 0})
            {
                // The full address list is logged only at debug level. Otherwise only the count
                // appears, for example "(3 total)" for three addresses.
                var addresses = Log.IsDebugEnabled ? string.Join(",", foundAddresses) : $"({foundAddresses.Count} total)";
                Log.Info($"Found new API instances {addresses} for a protocol {msg.ApiId}");
                await PerformApiRegistrationForSearchAsync(foundAddresses, msg, apiDefs).ConfigureAwait(false);
            }
            else
            {
                // The alert gets a new transaction id but keeps the searched API id. Its resource
                // is a serialized PACustomAlertMessage with code NoNewApiFound.
                var customAlertMsg = new InputNG("PACustomAlert", ConnectionInfo.Default)
                {
                    TransactionId = TransactionHelper.GetTransactionId(),
                    ApiId = msg.ApiId,
                    Resource = JsonSerializer.SerializeToNode(new PACustomAlertMessage($"No new API instances found for protocol {msg.ApiId}", PAErrorCode.NoNewApiFound, ConnectionStatusEvent.None), JsonSerializerOptions)
                };
                // The original message is passed along with the alert, which is routed to the
                // transaction engine connection.
                SendResponseToServerConnectionHandler(customAlertMsg, msg, this, ConnectionType.TransactionEngine);
                Log.Info($"No new API instances found for a protocol {msg.ApiId}");
            }
        }
        else
        {
            Log.Debug("Only device or hub type of of thing can be found");
        }

        return;
    }
}
