/*
 * Static lookup helpers over the protocols held by ProtocolManager, plus a builder for failed
 * ActionResponse objects. They find a protocol by id, a device type by profile API id or by
 * message id, a receive-initiated transaction, and a device profile's properties. Each lookup
 * returns null rather than throwing when a step finds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ProtocolDefinitions.Loader;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.TransactionEngine.Communication;

using Device = Dratavo.Connect.ProtocolDefinitions.Parser.Device;

namespace Dratavo.Connect.TransactionEngine.MessageHandlers;
internal static class MessageHelper
{
    /// <summary>
    /// Id of the protocol whose protocol-level transaction list GetReceiveInitiatedTransaction
    /// searches when the given list has no match.
    /// </summary>
    public const string SATOProtocolId = "E8275217-F953-4635-87CB-6C941BB220AE";

    public static ActionResponse CreateErrorResponse(
        string protocolInternalId,
        string actionId,
        string semanticName,
        uint requestId,
        ActionTrackingInfo trackingInfo = null,
        string? profileInternalId = null,
        string? protocolAdapterInternalId = null,
        string? deviceInternalId = null,
        string? protocolInstanceAddress = null,
        uint? batchTransactionId = null,
        Priorities? priority = null)
    {
        // Every response built here reports failure. TimeStamp uses the sortable "s" format in
        // UTC, which has no fractional seconds or offset.
        var response = new ActionResponse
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

        // BatchTransactionId is assigned only when a value is supplied; otherwise the response
        // keeps that property's default.
        if (batchTransactionId.HasValue)
        {
            response.BatchTransactionId = batchTransactionId.Value;
        }

        return response;
    }

    public static Protocol? GetProtocol(string protocolId)
    {
        // A null or empty id returns null before ProtocolManager is called, so it skips that
        // lookup's error log; an unknown id still logs there.
        return !string.IsNullOrEmpty(protocolId) && ProtocolManager.GetProtocol(protocolId, out var pr)
            ? pr
            : null;
    }

    public static Device? GetDeviceTypeByApiId(Protocol protocol, string? deviceProfileApiId)
    {
        // Two-step lookup: the API id gives a profile, and the profile's Id keys TDevices. An
        // empty API id, or a miss at either step, yields null.
        return !string.IsNullOrEmpty(deviceProfileApiId) &&
               protocol.TryGetDeviceProfileByApiTypeId(deviceProfileApiId, out var profile) &&
               protocol.ProtocolDomain.ProtocolDefinition.TDevices.TryGetValue(profile.Id, out var dt)
                   ? dt
                   : null;
    }

    public static Device? GetFirstDeviceTypeMatchingMessageId(Protocol protocol, string messageId)
    {
        if (protocol is null || string.IsNullOrWhiteSpace(messageId))
            return null;

        // A device type matches if its Transactions map has the message id as a key, if any of its
        // transactions starts with that message, or if any block receives it. The first match in
        // Devices order wins, and the == true check treats a null receive list as no match.
        return protocol.ProtocolDomain.ProtocolDefinition.Devices
            .FirstOrDefault(dt =>
                dt.Transactions.ContainsKey(messageId) ||
                dt.Transaction.Any(tr =>
                    tr.Reference.InitiatingMsgId == messageId ||
                    tr.Reference.Blocks.Any(b => b.GetReceiveMessages()?.Any(rm => rm.id == messageId) == true)));
    }

    public static Transaction? GetReceiveInitiatedTransaction(List<TransactionReference>? transactions, string messageId)
    {
        var trans = GetReceiveInitiatedTransactionInternal(transactions, messageId);
        if (trans is null)
        {
            // Fallback to the protocol named by SATOProtocolId, searching its protocol-level
            // transaction list.
            trans = GetReceiveInitiatedTransactionInternal(
                GetProtocol(SATOProtocolId)!.ProtocolDomain.ProtocolDefinition.Protocol,
                messageId);
        }
        return trans;
    }

    public static Transaction? GetReceiveInitiatedTransactionInternal(List<TransactionReference>? transactions, string messageId)
    {
        // A null list gives null; otherwise the result is the first receive-initiated transaction,
        // in list order, whose initiating message id equals messageId.
        var matches = transactions?.Where(t => t.Reference.IsReceiveInitiated && t.Reference.InitiatingMsgId == messageId);
        return matches?.FirstOrDefault()?.Reference;
    }

    public static Dictionary<string, ProfileProperty>? GetDeviceProfile(Protocol protocol, string? profileId)
    {
        return protocol.TryGetDeviceProfile(profileId, out var profile)
            ? profile.Properties
            : null;
    }
}
