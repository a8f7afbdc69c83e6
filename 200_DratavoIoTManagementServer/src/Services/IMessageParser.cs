/*
 * Declares how actions are turned into messages for the transaction engine. It parses incoming
 * management server messages and reads a device profile's actions. It wraps OAuth updates, manual
 * protocol actions and device actions into IncomingTransactionEngineMessage objects.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.TransactionEngine.Communication;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ManagementServer.Services
{
    public interface IMessageParser
    {
        List<Action> GetProfileActions(string deviceProfile);
        IncomingManagementServerMessage GetManagementServerMessage(string message);
        /// <summary>
        /// Builds the message from the database context and the OAuth authorization response;
        /// userId is nullable, so a message can be made without a user.
        /// </summary>
        IncomingTransactionEngineMessage ProcessOauthUpdateAction(
            ApplicationDbContext dbContext, 
            OauthAuthorizationResponseInfo authorizationInfo, 
            int? userId, 
            int protocolId, 
            int protocolAdapterId);
        IncomingTransactionEngineMessage CreateManualProtocolActionMessage(
            Action action,
            string internalProtocolAdapterId,
            int? userId,
            string internalProtocolId,
            string protocolInstanceId);
        /// <summary>
        /// Addresses devices through entity objects and a numeric protocol adapter id; the overload
        /// below takes connection infos and internal string ids instead.
        /// </summary>
        Task<IReadOnlyList<IncomingTransactionEngineMessage>> CreateDeviceActionMessagesAsync(
            Action action, 
            IEnumerable<IDevice> devices, 
            DeviceType deviceType, 
            int protocolAdapterId);
        Task<IReadOnlyList<IncomingTransactionEngineMessage>> CreateDeviceActionMessagesAsync(
            Action action,
            IEnumerable<DeviceConnectionInfo> deviceInfos,
            string deviceTypeInternalId,
            string protocolInternalId,
            string protocolAdapterInternalId,
            string protocolInstanceInternalId);
    }
}
