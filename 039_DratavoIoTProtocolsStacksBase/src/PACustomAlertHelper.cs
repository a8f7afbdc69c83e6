/*
 * Builds alert messages named PACustomAlert of type Alert whose Resource is a PACustomAlertMessage
 * serialized to a JSON node. One method makes one message per API id, reporting that the MQTT
 * server disconnected or reconnected for an API instance. The other builds a single connectivity
 * update for one API, listing its online and offline protocol instance ids. Every message gets its
 * own transaction id from TransactionHelper.
 */
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;
using System.Text.Json;

namespace Dratavo.IoT.Protocols.Stacks.Base;

/// <summary>
/// Various util funcs for setting <see cref="ParserObjects.InputNG"/> RESP for MQTT Stack errors, which are converted to CustomAlert message by MS.
/// </summary>
/// <remarks>
/// This is a port of DotNet V3's use and help methods of PACustomAlert messages.
/// These transfer error information from PAs to MS via standard protocol messages.
/// </remarks>
public static class PACustomAlertHelper
{
    public static List<ParserObjects.InputNG> CreateApiInstanceAlertMessages(string apiInstanceId, IEnumerable<string>? apiIds, bool isDisconnection)
    {
        // A null sequence yields an empty list, and an empty sequence gives the same result
        // through the loop below.
        if (apiIds is null)
        {
            return [];
        }

        var messages = new List<ParserObjects.InputNG>();
        foreach (var apiId in apiIds)
        {
            // Disconnection carries an error code and the disconnected event, while reconnection
            // carries an informational code and the connected event.
            PACustomAlertMessage alertMessage = isDisconnection ?
                new PACustomAlertMessage($"MQTT server disconnected for protocol {apiId}", PAErrorCode.ConnectionToPANotAvailable,
                    ConnectionStatusEvent.APIInstanceDisconnectedFromCloud) :
                new PACustomAlertMessage($"MQTT server reconnected for protocol {apiId}", PAInfoCode.InformationMessage,
                    ConnectionStatusEvent.APIInstanceConnectedToCloud);

            var msg = new ParserObjects.InputNG(name: "PACustomAlert", connection: ConnectionInfo.Default, PAToMSMessageType.Alert)
            {
                TransactionId = TransactionHelper.GetTransactionId(),
                ApiInstanceId = apiInstanceId,
                ApiId = apiId,
                Resource = JsonSerializer.SerializeToNode(alertMessage)
            };

            messages.Add(msg);
        }

        return messages;
    }

    public static ParserObjects.InputNG BuildDeviceConnectivityUpdateMessage(
        string apiId,
        IList<string>? onlineInstances,
        IList<string>? offlineInstances)
    {
        var message = new PACustomAlertMessage();

        // Text and code are set only when a list has entries. If both lists are null or empty, the
        // alert is sent with no instance lists and with the fields the parameterless constructor
        // set.
        if (onlineInstances is { Count: > 0 })
        {
            message.Message = "Device connectivity changed";
            message.InfoCode = PAInfoCode.CriticalInformation;
            message.AdditionalData["OnlineProtocolInstanceIdList"] = onlineInstances;
        }

        if (offlineInstances is { Count: > 0 })
        {
            message.AdditionalData["OfflineProtocolInstanceIdList"] = offlineInstances;
            message.Message = "Device connectivity changed";
            message.InfoCode = PAInfoCode.CriticalInformation;
        }

        // Unlike the per-instance alerts, no ApiInstanceId is set, because the update covers the
        // instance ids listed in AdditionalData.
        var msg = new ParserObjects.InputNG(name: "PACustomAlert", connection: ConnectionInfo.Default, PAToMSMessageType.Alert)
        {
            TransactionId = TransactionHelper.GetTransactionId(),
            ApiId = apiId,
            Resource = JsonSerializer.SerializeToNode(message)
        };

        return msg;
    }
}
