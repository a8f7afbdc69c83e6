/*
 * Declares the contract for turning protocol action definitions and raw message text into typed
 * messages. It covers action lookup by device profile, parsing of incoming management-server
 * messages, and building transaction-engine messages for manual protocol actions or device
 * actions.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services;

public interface IMessageParser
{
    List<Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action> GetProfileActions(string deviceProfile);
    IncomingManagementServerMessage GetManagementServerMessage(string message);
    /// <summary>
    /// userId and internalProtocolId may be null, while protocolInstanceId is required.
    /// </summary>
    IncomingTransactionEngineMessage CreateManualProtocolActionMessage(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, string internalProtocolAdapterId, int? userId, string? internalProtocolId, string protocolInstanceId);
    /// <summary>
    /// Targets devices by entity, device type and numeric protocol adapter id, and yields a
    /// read-only list of messages.
    /// </summary>
    Task<IReadOnlyList<IncomingTransactionEngineMessage>> CreateDeviceActionMessagesAsync(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, IEnumerable<IDevice> devices, DeviceType deviceType, int protocolAdapterId);
    /// <summary>
    /// Yields the same kind of list as the overload above, but devices and targets are named by
    /// internal string ids instead of entities and numeric ids.
    /// </summary>
    Task<IReadOnlyList<IncomingTransactionEngineMessage>> CreateDeviceActionMessagesAsync(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, IEnumerable<DeviceConnectionInfo> deviceInfos, string deviceTypeInternalId, string? protocolInternalId, string protocolAdapterInternalId, string protocolInstanceInternalId);
}
