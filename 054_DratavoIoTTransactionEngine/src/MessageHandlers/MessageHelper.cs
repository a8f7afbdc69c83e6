/*
 * Static helpers for message handling. They resolve protocols, device types, transactions and
 * profiles from the definitions held by ProtocolManager, and they build failed ActionResponse
 * objects. Most lookups report a miss by returning null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.ProtocolDefinitions.Loader;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.TransactionEngine.MessageHandlers
{
    internal static class MessageHelper
    {
        /// <summary>
        /// Id under which the TELRIVIA protocol is looked up for the fallback in
        /// GetReceiveInitiatedTransaction.
        /// </summary>
        public const string TELRIVIAProtocolId = "E8275217-F953-4635-87CB-6C941BB220AE";

        public static ActionResponse CreateErrorResponse(string protocolInternalId, string actionId, string semanticName, uint requestId, ActionTrackingInfo trackingInfo, string profileInternalId = null, string protocolAdapterInternalId = null, string deviceInternalId = null, string protocolInstanceAddress = null, uint? batchTransactionId = null, Common.ProcessingPriorities.Priorities? priority = null)
        {
            // Success is always false. The timestamp is the current UTC time in the sortable "s"
            // format, which carries no offset marker.
            var message = new ActionResponse
            {
                ProtocolInternalId = protocolInternalId,
                ProtocolAdapterInternalId = protocolAdapterInternalId,
                DeviceProfileInternalId = profileInternalId,
                ActionId = actionId,
                Priority = priority,
                ActionName = semanticName,
                TimeStamp = DateTimeOffset.UtcNow.ToString("s"),
                Success = false,
                RequestId = requestId,
                ActionTrackingInfo = trackingInfo,
                DeviceInternalId = deviceInternalId,
                ProtocolInstanceAddress = protocolInstanceAddress
            };
            // BatchTransactionId keeps its default unless a value is supplied.
            if (batchTransactionId.HasValue)
            {
                message.BatchTransactionId = batchTransactionId.Value;
            }
            return message;
        }

        public static Protocol GetProtocol(string protocolId)
        {
            // A null or empty id returns null before ProtocolManager is asked; its dictionary
            // would throw on a null key and log an error on a miss.
            if (!(!string.IsNullOrEmpty(protocolId) && ProtocolManager.GetProtocol(protocolId, out var protocol)))
            {
                return null;
            }
            return protocol;
        }

        public static Device GetDeviceTypeByApiId(Protocol protocol, string deviceProfileApiId)
        {
            // Three lookups must all succeed: API type id to profile representation, then that
            // representation's Id to a device in TDevices. protocol must not be null.
            if (!(!string.IsNullOrEmpty(deviceProfileApiId) && protocol.TryGetDeviceProfileByApiTypeId(deviceProfileApiId, out IProfileRepresentation profileRepresentation) && protocol.ProtocolDomain.ProtocolDefinition.TDevices.TryGetValue(profileRepresentation.Id, out var device)))
            {
                return null;
            }
            return device;
        }

        public static Device GetFirstDeviceTypeMatchingMessageId(Protocol protocol, string messageId)
        {
            if (protocol == null || string.IsNullOrWhiteSpace(messageId))
            {
                return null;
            }
            // Picks the first device type, in Devices order, that uses messageId in one of three
            // ways. It may be a Transactions key, the initiating message of one of its
            // transactions, or a receive message in any block of those transactions.
            return protocol.ProtocolDomain.ProtocolDefinition.Devices
                .FirstOrDefault(dt => dt.Transactions.ContainsKey(messageId) ||
                                       dt.Transaction.Any(tr => tr.Reference.InitiatingMsgId == messageId ||
                                       tr.Reference.Blocks.Any(b => b.GetReceiveMessages()?.Any(rm => rm.id == messageId) == true)));
        }

        public static Transaction GetReceiveInitiatedTransaction(List<TransactionReference> transactions, string messageId)
        {
            // Searches the given transactions first and falls back to the TELRIVIA protocol's own
            // transactions only when nothing matched.
            var transaction = GetReceiveInitiatedTransactionInternal(transactions, messageId);
            if (transaction == null)
            {
                // Assumes the TELRIVIA protocol is loaded; if GetProtocol returns null this
                // dereference throws.
                transaction = GetReceiveInitiatedTransactionInternal(GetProtocol(TELRIVIAProtocolId).ProtocolDomain.ProtocolDefinition.Protocol, messageId);
            }
            return transaction;
        }

        public static Transaction GetReceiveInitiatedTransactionInternal(List<TransactionReference> transactions, string messageId)
        {
            // Returns the first receive-initiated transaction whose initiating message is
            // messageId; a null list gives null.
            return transactions?.Where(t => t.Reference.IsReceiveInitiated && t.Reference.InitiatingMsgId == messageId).FirstOrDefault()?.Reference;
        }
        
        public static Dictionary<string, ProfileProperty> GetDeviceProfile(Protocol protocol, string profileId)
        {
            // Returns the profile's property dictionary, or null when the profile id is unknown.
            if (!protocol.TryGetDeviceProfile(profileId, out var profile))
            {
                return null;
            }
            return profile.Properties;
        }
    }
}
