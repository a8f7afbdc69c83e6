/*
 * Builds PACustomAlert messages of type Alert. One method turns a disconnection or reconnection of
 * an API instance into one alert per API ID. The other reports which protocol instances of one API
 * went online or offline. Each message gets its own transaction ID from TransactionHelper and
 * carries the alert, serialized to JSON, as its Resource.
 */
using System.Text.Json;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Base;

/// <summary>
/// Helper class for creating PA alert messages to send to the MC backend
/// </summary>
public static class PACustomAlertHelper
{
    /// <summary>
    /// Creates PA alert messages for multiple API IDs
    /// </summary>
    /// <param name="apiInstanceId">The API instance ID</param>
    /// <param name="apiIds">The list of API IDs</param>
    /// <param name="isDisconnection">True if disconnection, false if reconnection</param>
    /// <returns>List of InputNG messages ready to send to MC backend</returns>
    public static List<InputNG> CreateApiInstanceAlertMessages(string apiInstanceId, IEnumerable<string>? apiIds, bool isDisconnection)
    {
        // A null list gives an empty list, so callers can send the result without a null check.
        if (apiIds == null)
        {
            return [];
        }

        var messages = new List<InputNG>();

        foreach (var apiId in apiIds)
        {
            // A disconnection uses an error code with the disconnected event and a reconnection
            // uses an info code with the connected event; the API ID is written into the text.
            var customAlertMessage = isDisconnection
                ? new PACustomAlertMessage($"MQTT server disconnected for protocol {apiId}", PAErrorCode.APIServerError, ConnectionStatusEvent.ProtocolInstanceDisconnected)
                : new PACustomAlertMessage($"MQTT server reconnected for protocol {apiId}", PAInfoCode.APIInstanceReconnected, ConnectionStatusEvent.ProtocolInstanceConnected);

            var customAlertInputNg = new InputNG("PACustomAlert", ConnectionInfo.Default, PAToMSMessageType.Alert)
            {
                TransactionId = TransactionHelper.GetTransactionId(),
                ApiInstanceId = apiInstanceId,
                ApiId = apiId,
                Resource = JsonSerializer.SerializeToNode(customAlertMessage)!
            };

            messages.Add(customAlertInputNg);
        }

        return messages;
    }

    /// <summary>
    /// Either list may be null or empty and is then left out. If both are, the alert keeps the
    /// values of a new PACustomAlertMessage, since no message text or info code is set here. Each
    /// list is stored as given under its own key in AdditionalData.
    /// </summary>
    public static InputNG BuildDeviceConnectivityUpdateMessage(string apiId, IList<string>? onlineInstances, IList<string>? offlineInstances)
    {
        var customAlertMessage = new PACustomAlertMessage();
        if (onlineInstances != null && onlineInstances.Count > 0)
        {
            customAlertMessage.Message = "Device connectivity changed";
            customAlertMessage.InfoCode = PAInfoCode.DeviceConnectivityChanged;
            customAlertMessage.AdditionalData["OnlineProtocolInstanceIdList"] = onlineInstances;
        }

        if (offlineInstances != null && offlineInstances.Count > 0)
        {
            customAlertMessage.AdditionalData["OfflineProtocolInstanceIdList"] = offlineInstances;
            customAlertMessage.Message = "Device connectivity changed";
            customAlertMessage.InfoCode = PAInfoCode.DeviceConnectivityChanged;
        }

        // Unlike the per-instance alerts above, this message sets no ApiInstanceId.
        var customAlertInputNg = new InputNG("PACustomAlert", ConnectionInfo.Default, PAToMSMessageType.Alert)
        {
            TransactionId = TransactionHelper.GetTransactionId(),
            ApiId = apiId,
            Resource = JsonSerializer.SerializeToNode(customAlertMessage)!
        };

        return customAlertInputNg;
    }
}
