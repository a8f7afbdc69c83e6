/*
 * Handles a search request for new API instances of a device or hub type. It picks a discovery
 * strategy by the message's ApiId and gathers a list of addresses. If any are found, it passes
 * them to PerformApiRegistrationForSearchAsync for registration; otherwise it sends a nonfatal
 * PACustomAlert back through the TE connection handler.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;
using Dratavo.IoT.Protocols.Utilities.NetworkLocator;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.IoT.Protocols.Stacks.Rest;

public partial class RestMessageHandler:
    BaseMessageHandler<RestAPI, ReqRespDefinition>,
    IMessageHandler<PresenceRegistrationMsg>,
    IMessageHandler<WebhookAsyncResponseData>,
    IPicMessagesSender
{
    async Task OnApiSearch(InputNG msg, RestAPI apiDefs)
    {
        // Any other API type returns here after a debug log, with no registration and no "not
        // found" alert.
        if (apiDefs.ApiType != ApiType.device && apiDefs.ApiType != ApiType.hub)
        {
            Log.Debug("Only device or hub type of of thing can be found");
            return;
        }
        List<string> ipAddresses = null;
        // ApiId values are matched with ordinal, case-sensitive string equality, so the same GUID
        // in lowercase falls through to the Macs/Tags branch.
        if (msg.ApiId == "10C024BF-C6CC-45B0-9F6F-0AF9C22AE1B7")
        {

            ipAddresses = await Locator.LocateHuePhillipsBridgesAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
        }
        else if (msg.ApiId == "E8275217-F953-4635-87CB-6C941BB220AE")
        {
            // The optional Settings node is deserialized only to read AuxiliaryString1; a missing
            // node or field leaves address null, and the code falls back to network discovery.
            var restSettings = msg.GetValue<JsonNode>("Settings")?.Deserialize<RestSettings>(JsonSerializerOptions);
            var address = restSettings?.AuxiliaryString1;
            if (string.IsNullOrWhiteSpace(address))
            {
                ipAddresses = Locator.LocateSatoPrinters();
            }
            else
            {
                Log.Debug($"Received address info {address}");
                // Entries are not trimmed and empty ones are kept: "a, b" yields "a" and " b", and
                // "a,,b" yields three entries with an empty middle one.
                ipAddresses = address.Split(',').ToList();
            }

        }
        else if (msg.ApiId == "366D2390-3004-11F0-90A7-0800200C9A66")
        {
            ipAddresses = await Locator.LocateHikvisionDevicesAsync(RestStateObject.Instance.SearchHikvisionTimeoutSeconds);
        }
        else
        {
            var listenMac = msg.GetValue<string>("Macs");
            var listenerTags = msg.GetValue<string>("Tags");

            // When both Macs and Tags are blank, no lookup runs and ipAddresses stays null, which
            // leads to the alert branch below.
            if (!string.IsNullOrWhiteSpace(listenMac) || !string.IsNullOrWhiteSpace(listenerTags))
            {
                ipAddresses = Locator.LocateNamedDevices(listenMac, listenerTags, RestStateObject.Instance.UsePinvokeForArp);
            }
        }

        if (ipAddresses is { Count: > 0 })
        {
            // The full address list is logged only when debug logging is on; otherwise only the
            // count is logged, for example "(3 total)".
            var ipAddrsLog = Log.IsDebugEnabled ? string.Join(",", ipAddresses) : $"({ipAddresses.Count} total)";
            Log.Info($"Found new API instances {ipAddrsLog} for a protocol {msg.ApiId}");
            await PerformApiRegistrationForSearchAsync(ipAddresses, msg, apiDefs).ConfigureAwait(false);
        }
        else
        {
            // The alert carries the searched ApiId and a fresh transaction id, and is marked
            // Nonfatal with UnexpectedDisconnect as its connection event.
            var respMsg = new InputNG("PACustomAlert", ConnectionInfo.Default)
            {
                TransactionId = TransactionHelper.GetTransactionId(),
                ApiId = msg.ApiId,
                Resource = JsonSerializer.SerializeToNode(
                    new PACustomAlertMessage(
                        $"No new API instances found for protocol {msg.ApiId}",
                        PAErrorCode.Nonfatal,
                        ConnectionStatusEvent.UnexpectedDisconnect
                    ), JsonSerializerOptions)
            };
            SendToTEConnectionHandler(respMsg, this);
            Log.Info($"No new API instances found for a protocol {msg.ApiId}");
        }

    }
}
