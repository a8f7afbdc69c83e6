using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json.Nodes;

using Serilog;

using BlushingPenguin.JsonPath;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ProtocolDefinitions.Loader;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.TransactionEngine.Connections;
using Dratavo.Connect.TransactionEngine.Messages;
using Dratavo.Connect.TransactionEngine.Transactions;
using Transaction = Dratavo.Connect.ProtocolDefinitions.Parser.Transaction;

namespace Dratavo.Connect.TransactionEngine.MessageHandlers;

/// <summary>A class that receives and handles messages from the platform adapter.</summary>
internal class MessageHandler
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    private static readonly MessageHandler Handler = new MessageHandler();

    //this is the connection used to send platform adapter management server action response messages. only other question is whether we should use the platform adapter connection for this
    private static readonly TSConnection MSConnection = TSConnection.GetInstance();

    internal static HashSet<string> MessageIdsForDeviceAlertBypassing = ["Disconnected"];

    private MessageHandler() {}

    /// <summary>Gets the static instance.</summary>
    internal static MessageHandler Instance => Handler;

    /// <summary>Processes a management server transaction start request.</summary>
    /// <param name="invocation">The action invocation.</param>
    internal void StartTransaction(ProtocolActionInvocation invocation)
    {
        Log.WithContextParams(protocolId: invocation.ProtocolId, protocolInstanceId: invocation.ProtocolInstanceId, transactionId:(int) invocation.RequestId)
            .Debug("StartTransaction {ProtocolActionInvocation}", invocation);
        //even if we get validation errors, we still create a device response because it makes it easier to create and there will be a deployment runner waiting for it
        ActionResponse response = MessageHelper.CreateErrorResponse(protocolInternalId: invocation.ProtocolId, actionId: invocation.Action.Id, semanticName: invocation.Action.Name,
            requestId: invocation.RequestId, trackingInfo: invocation.ActionTrackingInfo, protocolAdapterInternalId: invocation.ProtocolAdapterId, priority: invocation.Action.Priority); //no return address

        if (TEAvailableMSServices.PAClusterManager.IsClusterPA(invocation.ProtocolAdapterId)
            && !TEAvailableMSServices.PAClusterManager.ActionAddressableToClusterPA(invocation.Action.Id))
        {
            SendErrorResponseForActionTargetingVirtualPa(invocation.ProtocolAdapterId, invocation.Action.Name, response);
            return;
        }
        if (!ValidateRequestId(invocation.RequestId, true, response))
            return;

        Protocol protocol = GetProtocol(invocation.ProtocolId, response);
        // GetProtocol throws on an unknown protocol after sending an error, so only a missing
        // transaction returns null here.
        Transaction transaction = GetTransaction(protocol, response, invocation.Action.Id);
        if (transaction == null)
            return;

        var transactionInformation = new TransactionInfo
        {
            ProtocolAdapterId = invocation.ProtocolAdapterId,
            Protocold = invocation.ProtocolId,
            RequestId = invocation.RequestId,
            ProtocolInstanceId = invocation.ProtocolInstanceId,
            ActionTrackingInfo = invocation.ActionTrackingInfo,
            // Set timeout before we call StartTransaction because it starts processing immediately
            UnixTransactionExpirtyTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() + TransactionSettings.GetTransactionTimeout(),
        };
        // start initiated transaction from the transaction handler
        if (!TransactionHandler.Instance.StartTransaction(transactionInformation, transaction, protocol, invocation.Action, out ErrorCodes errorCode))
            SendErrorResponse(response, errorCode);
    }

    internal void StartProtocolAdapterTransactionFromTelriviaDefs(ProtocolAdapterActionInvocation invocation)
    {
        Log.WithContextParams(transactionId: (int)invocation.RequestId)
            .Debug("StartTransaction {ProtocolAdapterActionInvocation}", invocation);

        ActionResponse response = MessageHelper.CreateErrorResponse(null, actionId: invocation.Action.Id, semanticName: invocation.Action.Name,
            requestId: invocation.RequestId, trackingInfo: invocation.ActionTrackingInfo, protocolAdapterInternalId: invocation.ProtocolAdapterId, priority: invocation.Action.Priority); //no return address

        if (TEAvailableMSServices.PAClusterManager.IsClusterPA(invocation.ProtocolAdapterId)
            && !TEAvailableMSServices.PAClusterManager.ActionAddressableToClusterPA(invocation.Action.Id))
        {
            SendErrorResponseForActionTargetingVirtualPa(invocation.ProtocolAdapterId, invocation.Action.Name, response);
            return;
        }
        if (!ValidateRequestId(invocation.RequestId, true, response))
            return;

        Protocol protocol = GetProtocol("E8275217-F953-4635-87CB-6C941BB220AE", response);
        Transaction transaction = GetTransaction(protocol, response, invocation.Action.Id);

        if (transaction == null)
            return;

        var transactionInformation = new TransactionInfo
        {
            ProtocolAdapterId = invocation.ProtocolAdapterId,
            RequestId = invocation.RequestId,
            ActionTrackingInfo = invocation.ActionTrackingInfo,
            // Set timeout before we call StartTransaction because it starts processing immediately
            UnixTransactionExpirtyTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() + TransactionSettings.GetTransactionTimeout(),
        };
        // start initiated transaction from the transaction handler
        if (!TransactionHandler.Instance.StartTransaction(transactionInformation, transaction, null!, invocation.Action, out ErrorCodes errorCode))
            SendErrorResponse(response, errorCode);
    }

    /// <summary>Processes a management server device transaction start request.</summary>
    /// <param name="invocation">The action invocation.</param>
    /// <exception cref="FailedRequestsException">Encountered an issue with one or more request ids</exception>
    internal void StartTransaction(DeviceActionInvocation invocation)
    {
        bool isBatchTransaction = invocation.Devices.Count > 1;
        bool shouldUseClusterLoadBalancing = false;
        // Devices[0] is read before the Any() check, so an empty device list throws here rather
        // than being treated as a non-cluster invocation.
        string? possibleClusterActionTargetPaInternalId = invocation.Devices[0]?.ProtocolAdapterInternalId;
        bool actionTargetsClusterPA = invocation.Devices.Any() && TEAvailableMSServices.PAClusterManager.IsClusterPA(possibleClusterActionTargetPaInternalId);
        if (actionTargetsClusterPA &&
            !TEAvailableMSServices.PAClusterManager.ProtocolAdapterUsesAssignedDevices(possibleClusterActionTargetPaInternalId))
        {
            Log.Debug("Protocol adapter {PaInternalId} is a virtual cluster PA, will use load balancing for device action invocation", possibleClusterActionTargetPaInternalId);
            shouldUseClusterLoadBalancing = true;
        }

        var transactionStackBuilder = new ConcurrentStack<(uint RequestId, string DeviceInternalId)>();
        Guid opGuid = Guid.NewGuid();
        // The first request id doubles as the batch id, so RequestIds must be at least as long as
        // Devices and index 0 must exist even for a single device.
        uint batchId = invocation.RequestIds[0];//for batch transactions, we use the request id of the first action as the batch id. The rest are sent as transaction stack.
        List<uint> errorReceivers = [];
        for (int i = 0; i < invocation.Devices.Count; ++i)
        {
            DeviceIdentificationInfo device = invocation.Devices[i];
            var requestId = invocation.RequestIds[i];
            // Each device's failure is caught and recorded so that one bad device does not stop
            // the others; the failed ids are thrown together after the loop.
            try //to collect all possible errors
            {
                ActionResponse response = MessageHelper.CreateErrorResponse(invocation.ProtocolInternalId, actionId: invocation.Action.Id,
                    semanticName: invocation.Action.Name, requestId: requestId, trackingInfo: invocation.ActionTrackingInfo,
                    profileInternalId: invocation.DeviceProfileInternalId,
                    protocolAdapterInternalId: device?.ProtocolAdapterInternalId, deviceInternalId: device?.DeviceInternalId,
                    protocolInstanceAddress: device?.ProtocolInstanceAddress, batchTransactionId: batchId, priority: invocation.Action.Priority);

                Log.WithContextParams(transactionId: (int)requestId, protocolId: invocation.ProtocolInternalId).Debug("StartTransaction {S}", invocation.ToString(i));

                // If this is a virtual cluster PA, we want to load balance the action to the available physical instances.
                // The cluster PA doesn't have any actions defined, so doing the action addressable check here avoid file-not-found errors on parsing later.
                // If the device profile itself is using virtual cluster PA (like Cisco ISE), we don't want to error out here and should proceed towards load balancing.
                if (actionTargetsClusterPA && !shouldUseClusterLoadBalancing)
                {
                    SendErrorResponseForActionTargetingVirtualPa(possibleClusterActionTargetPaInternalId!, invocation.Action.Name, response, device);
                    // Break ends the whole batch after the first rejected device, and the
                    // remaining devices get no response of their own.
                    break;
                }

                if (!ValidateRequestId(requestId, true, response, device))
                    break;

                Protocol protocol = GetProtocol(invocation.ProtocolInternalId, response, device);
                Device type = GetDeviceType(protocol, invocation.DeviceProfileInternalId, response, device);
                Transaction transaction = GetDeviceTransaction(type, response, invocation.Action.Id, device);
                // Return leaves the whole method, so earlier devices' errors in errorReceivers are
                // not thrown and later devices are never started.
                if (transaction == null)
                    return;
                // The profile lookup throws rather than returning null, so a missing profile ends
                // up in errorReceivers for this device.
                Dictionary<string, ProfileProperty>? profile = GetDeviceProfile(protocol, invocation.DeviceProfileInternalId, response, device);

                // Although we populate protocol ID, we rely on the PA to send it back since the invoker may be addressing via ProtocolAdapterId
                var transactionInformation = new TransactionInfo
                {
                    IsBatchTransaction = isBatchTransaction,
                    UseClusterLoadBalancing = shouldUseClusterLoadBalancing,
                    Protocold = invocation.ProtocolInternalId,
                    RequestId = requestId,
                    DeviceProfileApiId = invocation.DeviceProfileInternalId,
                    DeviceId = device.DeviceInternalId,
                    DeviceProfileId = invocation.DeviceProfileInternalId,
                    ProtocolAdapterId = device.ProtocolAdapterInternalId,
                    ProtocolInstanceId = device.ProtocolInstanceAddress,
                    ActionTrackingInfo = invocation.ActionTrackingInfo,
                    // Set timeout before we call StartTransaction because it starts processing immediately
                    UnixTransactionExpirtyTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() + TransactionSettings.GetTransactionTimeout(),
                };

                transactionStackBuilder.Push((requestId, transactionInformation.DeviceId));

                transactionInformation.BatchTransactionId = batchId;
                if (i == invocation.Devices.Count - 1)
                {
                    int numElements = transactionStackBuilder.Count;
                    transactionInformation.TransactionStack = new (uint RequestId, string DeviceInternalId)[numElements];
                    // TryPopRange empties the stack into the array in pop order, so the last
                    // device pushed comes first in TransactionStack. Only the last device in the
                    // loop carries the full stack.
                    transactionStackBuilder.TryPopRange(transactionInformation.TransactionStack, 0, numElements);//we cannot modify the hash table if it is being copied
                    transactionStackBuilder.Clear();
                }

                // start initiated transaction from the transaction handler
                if (!TransactionHandler.Instance.StartTransaction(transactionInformation, transaction, protocol, invocation.Action, out ErrorCodes errorCode, profile))
                {
                    // For this code the error goes only to the target adapter's device response,
                    // and the loop moves on to the next device.
                    if (errorCode == ErrorCodes.INVALID_TARGET_PA_BATCH)
                    {
                        //send response only to the target protocol adapter id. 
                        //or else management server will get multiple responses and no way to identify whether that is proper
                        SendErrorResponse(response, errorCode, device);
                        continue;
                    }

                    SendErrorResponse(response, errorCode);
                }
            }
            catch
            {
                errorReceivers.Add(requestId);
            }
        }
        if (errorReceivers.Any())
        {
            throw new FailedRequestsException(errorReceivers);
        }
    }

    /// <summary>Processes a platform adapter message.</summary>
    /// <param name="msg">The message.</param>
    internal void ProcessPAMessage(BasePAMessage msg)
    {
        Log.Debug("Processing trid:{MsgRequestId} opid:{MsgOperationId}", msg.RequestId, msg.OperationId);
        Protocol? protocol;
        // Workaround to assume that DevSim is using TELRIVIA Device protocol when using DevSim UI config where we cannot specify protocol from UI and the request response is un-matched
        if (string.IsNullOrWhiteSpace(msg.ProtocolId) && !string.IsNullOrWhiteSpace(msg.ProtocolAdapterId))
        {
            // With no protocol id but a known adapter, the message is matched against this fixed
            // protocol id.
            protocol = GetProtocol("E8275217-F953-4635-87CB-6C941BB220AE");
        }
        else
        {
            protocol = GetProtocol(msg.ProtocolId);
        }
        List<TransactionReference>? transactions = null;
        Dictionary<string, ProfileProperty>? profile = null;
        Device? deviceType = null;
        if (string.IsNullOrEmpty(msg.DeviceId)) //this is a message not for a device
        {
            transactions = protocol!.ProtocolDomain.ProtocolDefinition.Protocol;
        }
        else if (!MessageIdsForDeviceAlertBypassing.Contains(msg.MessageId))
        {
            //this is a message for a device. we need to get the message corresponding to this device.
            deviceType = ResolveDeviceType(protocol, msg);

            transactions = deviceType.Transaction;
            profile = GetDeviceProfile(protocol, deviceType.id);

            // For adapters that do not use assigned devices, a physical adapter id is replaced by
            // its cluster adapter id before the message is matched, so later steps see the cluster
            // adapter.
            if (!TEAvailableMSServices.PAClusterManager.ProtocolAdapterUsesAssignedDevices(msg.ProtocolAdapterId))
            {
                if (TEAvailableMSServices.PAClusterManager.TryGetClusterProtocolAdapterIdFromPhysicalProtocolAdapterId(msg.ProtocolAdapterId, out string clusterProtocolAdapterId))
                {
                    Log.Debug("Resolved physical protocol adapter {MsgProtocolAdapterId} to cluster protocol adapter {ClusterProtocolAdapterId} for received device message",
                        msg.ProtocolAdapterId, clusterProtocolAdapterId);
                    msg.ProtocolAdapterId = clusterProtocolAdapterId;
                }
            }
        }

        // The transaction handler gets the first chance at the message, before the request id
        // range check, so callbacks tied to a running transaction still see the request id.
        if (TransactionHandler.Instance.TryProcessIncomingMessage(msg, out TransactionOverrides? txOverrides))
            return;

        //dropping late response here instead of inside transaction so that we dont unnecessarily call method to mark transaction complete for missing transaction id
        //moving this after trackresponse code so that the callback are executed which need to get request id of the transaction
        if (!ValidateRequestId(msg.RequestId, false))
            return;

        if (HandleDeviceAlertBypass(msg))
            return;

        Transaction? transaction = MessageHelper.GetReceiveInitiatedTransaction(transactions, msg.MessageId);
        if (transaction == null)
        {
            Log.WithContextParams(messageId: msg.MessageId, transactionId: (int)msg.RequestId, operationId: msg.OperationId)
                .Error("Failed to find action initiated with message:{MsgMessageId}", msg.MessageId);
            throw new ArgumentException();
        }

        var transactionInformtion = new TransactionInfo
        {
            ProtocolAdapterId = msg.ProtocolAdapterId,
            Protocold = msg.ProtocolId,
            RequestId = msg.RequestId,
            OperationId = msg.OperationId,
            DeviceId = msg.DeviceId,
            DeviceProfileId = deviceType?.id,
            DeviceProfileApiId = string.IsNullOrWhiteSpace(msg.DeviceProfileApiId) ? deviceType?.id : msg.DeviceProfileApiId,
            ProtocolInstanceId = msg.ProtocolInstanceId,
            ActionTrackingInfo = new ActionTrackingInfo { ActionTrackingFlag = ActionTrackingFlag.TrackOnlySpecifiedActionForEmbeddedTransaction },
        };
        // start received initiated transaction from the transaction handler
        if (!TransactionHandler.Instance.StartTransaction(transactionInformtion, transaction, protocol!, null!, out ErrorCodes _, profile, msg, txOverrides))
        {
            Log.WithContextParams(messageId: msg.MessageId, transactionId: (int)msg.RequestId, operationId: msg.OperationId)
                .Error("Failed to start action initiated with message:{MsgMessageId}", msg.MessageId);
            throw new ArgumentException();
        }
    }

    private Device ResolveDeviceType(Protocol? protocol, BasePAMessage msg)
    {
        // An explicit DeviceProfileApiId selects the type directly; otherwise the first type that
        // defines this message id is used, so the order of types in the protocol decides ties.
        if (!string.IsNullOrWhiteSpace(msg.DeviceProfileApiId))
            return GetDeviceTypeByApiId(protocol!, msg.DeviceProfileApiId!);

        var type = MessageHelper.GetFirstDeviceTypeMatchingMessageId(protocol, msg.MessageId);
        if (type == null)
        {
            Log.WithContextParams(protocolId: protocol!.Id)
                .Error("Action invocation failed: unable to determine device type from message {MsgMessageId}", msg.MessageId);
            throw new ArgumentException();
        }

        return type;
    }

    /// <summary>
    /// Returns true only when the message was sent as a notification; a device message whose id is
    /// in the bypass set but is not handled below throws.
    /// </summary>
    private bool HandleDeviceAlertBypass(BasePAMessage msg)
    {
        if (string.IsNullOrEmpty(msg.DeviceId) || !MessageIdsForDeviceAlertBypassing.Contains(msg.MessageId))
            return false;

        Log.Debug("Starting alert bypass for device {MsgDeviceId} for message ID {MsgMessageId}", msg.DeviceId, msg.MessageId);

        IncomingManagementServerMessage? serverMsg = null;
        var actionResponse = new ActionResponse
        {
            Success = true,
            RequestId = msg.RequestId,
            OperationId = msg.OperationId,
            TimeStamp = DateTimeOffset.UtcNow.ToString("s"),
            DeviceInternalId = msg.DeviceId,
            ProtocolInstanceAddress = msg.ProtocolInstanceId,
            ProtocolInternalId = msg.ProtocolId,
            ProtocolAdapterInternalId = msg.ProtocolAdapterId,
            ActionTrackingInfo = new ActionTrackingInfo
            {
                ActionTrackingFlag = ActionTrackingFlag.TrackOnlySpecifiedActionForEmbeddedTransaction
            },
        };

        // The "cse" token is optional; when present its unsigned value is cast to
        // ConnectionStatusEvent.
        JsonNode? cse = msg.Data.SelectToken("cse", errorWhenNoMatch: false);
        if (cse != null)
            actionResponse.ConnectionStatusEvent = (ConnectionStatusEvent)cse.GetValue<uint>();

        if (msg.MessageId == "Disconnected") //DevSim outputs this message ID but TELRIVIA outputs "Disconnect" for both DeviceConnectionStatus and DeviceStatusChange messages
        {
            actionResponse.ActionId = actionResponse.ActionName = "DisconnectedNotification";
            actionResponse.Priority = Priorities.Initialization;
            serverMsg = new IncomingManagementServerMessage(Priorities.Initialization)
            {
                ActionResponse = actionResponse
            };

            //Purge the cached device info for the disconnceted device after the notification is sent 
            if (TransactionHandler.Instance.NewDeviceInternalInfoMapping.TryRemove(msg.DeviceId, out var removedInfo))
            {
                Log.Information("Removed cached info for disconnected device {MsgDeviceId} from the TE cache", msg.DeviceId);
            }
        }

        if (serverMsg == null)
        {
            throw new ArgumentException("Unexpected message ID " + msg.MessageId + " for alert bypass for device " + msg.DeviceId);
        }

        TSConnection.GetInstance().Send(serverMsg);
        return true;
    }

    private bool ValidateRequestId(uint requestId, bool fromMS, ActionResponse response = null, DeviceIdentificationInfo device = null!)
    {
        // Request ids are split by range: ids from the management server must fit in int (0 to
        // 2147483647), ids on messages coming back from the adapter must be above int.MaxValue.
        // For example, 5 is rejected from the adapter and 3000000000 is rejected from the server.
        if ((fromMS && requestId > int.MaxValue) || (!fromMS && requestId <= int.MaxValue))
        {
            Log.WithContextParams(transactionId:(int)requestId)
                .Error("Transaction invocation failed: Invalid request id trid:{RequestId}. Possible transaction timeout.", requestId);
            SendErrorResponse(response, ErrorCodes.INVALID_REQUEST_ID, device); //currently no responses are expected back from PA. but just in case
            return false;
        }
        return true;
    }

    private void SendErrorResponseForActionTargetingVirtualPa(string paInternalId, string actionName, ActionResponse response = null!, DeviceIdentificationInfo? device = null!)
    {
        Log.Error("Transaction invocation failed: Unable to target virtual protocol adapter {PaInternalId} for transactions (action: {ActionName})",
            paInternalId, actionName);
        SendErrorResponse(response, ErrorCodes.INVALID_PROTOCOL_ADAPTER_TARGET, device);
    }

    /// <summary>
    /// Sends INVALID_PROTOCOL when a response is given, then always throws, so callers never get
    /// null back.
    /// </summary>
    private Protocol? GetProtocol(string? protocolId, ActionResponse response = null, DeviceIdentificationInfo? device = null)
    {
        Protocol? protocol = MessageHelper.GetProtocol(protocolId);
        if (protocol == null)
        {
            Log.WithContextParams(protocolId: protocolId)
                .Error("Missing or invalid protocol id {ProtocolId}", protocolId);
            SendErrorResponse(response, ErrorCodes.INVALID_PROTOCOL, device);
            throw new ArgumentException();
        }
        return protocol;
    }

    private Transaction? GetTransaction(Protocol protocol, ActionResponse response, string actionId)
    {
        if (!protocol.ProtocolDomain.ProtocolDefinition.Transactions.TryGetValue(actionId, out TransactionReference transaction))
        {
            Log.WithContextParams(protocolId: protocol.Id)
                .Error("Action invocation failed: transaction:{ActionId} is not a valid protocol action", actionId);
            SendErrorResponse(response, ErrorCodes.INVALID_TRANSACTION);
            return null;
        }
        return transaction.Reference;
    }

    private Transaction? GetDeviceTransaction(Device type, ActionResponse response, string actionId, DeviceIdentificationInfo device)
    {
        if (!type.Transactions.TryGetValue(actionId, out TransactionReference transaction))
        {
            Log.WithContextParams(deviceTypeId: type.id)
                .Error("Action invocation failed: transaction:{ActionId} is not valid for device type:{TypeId}", actionId, type.id);
            SendErrorResponse(response, ErrorCodes.INVALID_TRANSACTION, device);
            return null;
        }
        return transaction.Reference;
    }

    /// <summary>
    /// An empty profile id or an id not in the protocol's device types sends INVALID_DEVICE and
    /// throws.
    /// </summary>
    private Device GetDeviceType(Protocol? protocol, string? deviceProfileId, ActionResponse response, DeviceIdentificationInfo device)
    {
        if (string.IsNullOrEmpty(deviceProfileId) || !protocol!.ProtocolDomain.ProtocolDefinition.TDevices.TryGetValue(deviceProfileId, out Device type))
        {
            Log.WithContextParams(protocolId: protocol.Id)
                .Error("Action invocation failed: unrecognized device type:{DeviceProfileId}", deviceProfileId);
            SendErrorResponse(response, ErrorCodes.INVALID_DEVICE, device);
            throw new ArgumentException();
        }

        return type;
    }

    private Device GetDeviceTypeByApiId(Protocol? protocol, string deviceProfileApiId)
    {
        Device? type = MessageHelper.GetDeviceTypeByApiId(protocol!, deviceProfileApiId);
        if (type == null)
        {
            Log.ForContext("ProtocolId", protocol!.Id)
                .Error("Action invocation failed: unrecognized device type API id:{DeviceProfileApiId}", deviceProfileApiId);
            throw new ArgumentException();
        }

        return type;
    }

    private Dictionary<string, ProfileProperty>? GetDeviceProfile(Protocol protocol, string profileId, ActionResponse response = null!, DeviceIdentificationInfo? device = null!)
    {
        Dictionary<string, ProfileProperty>? deviceProfile = MessageHelper.GetDeviceProfile(protocol, profileId);
        if (deviceProfile == null)
        {
            Log.WithContextParams(protocolId: protocol.Id)
                .Error("Action invocation failed: unrecognized device type:{ProfileId}", profileId);
            SendErrorResponse(response, ErrorCodes.INVALID_DEVICE, device);
            throw new ArgumentException();
        }
        return deviceProfile;
    }

    /// <summary>Check the specified flag to see if the request is meant for disconnected devices.</summary>
    /// <param name="flag">The flag.</param>
    private bool IsMessageForDisconnectedDevices(ActionTrackingFlag flag) => flag.HasFlag(ActionTrackingFlag.DisconnectedDevices);

    private void SendErrorResponse(ActionResponse response, ErrorCodes code, DeviceIdentificationInfo device = null!)
    {
        // Callers without a response, such as adapter message validation, make this a no-op.
        if (response == null)
            return;

        response.ErrorCode = (uint)code;
        IncomingManagementServerMessage? msg;
        if (device == null)
        {
            msg = new IncomingManagementServerMessage
            {
                ActionResponse = response
            };
            //this error is in the response processing workflow. send the message directly instead of checking if it is a disconnect query.
            MSConnection.Send(msg);
            return;
        }

        // The shared response is cloned before device fields are set, so per-device errors in a
        // batch do not overwrite each other.
        ActionResponse deviceResponse = MessageSerializer<ActionResponse>.Clone(response);
        deviceResponse.ProtocolAdapterInternalId = device.ProtocolAdapterInternalId;
        deviceResponse.ProtocolInstanceAddress = device.ProtocolInstanceAddress;
        deviceResponse.DeviceInternalId = device.DeviceInternalId;
        msg = new IncomingManagementServerMessage { ActionResponse = deviceResponse };

        //this error is in the response processing workflow. send the message directly instead of checking if it is a disconnect query.
        MSConnection.Send(msg);
    }
}
