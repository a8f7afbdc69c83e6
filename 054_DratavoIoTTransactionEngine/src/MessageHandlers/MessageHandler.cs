/*
 * Turns incoming work into transactions run by TransactionHandler.Instance. Management-service
 * invocations for protocol, protocol-adapter and device actions are checked in a fixed order:
 * cluster adapter rules, then request id range, protocol, device type and transaction. Each
 * failure sends an error ActionResponse built up front and stops. Messages from protocol adapters
 * are first offered to running transactions. If none claims them, they either go through a bypass
 * that notifies the management service directly or start a transaction the message initiates. The
 * protocol, device type and profile lookups reply and then throw ArgumentException, while the
 * transaction lookups reply and return null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using BlushingPenguin.JsonPath;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ProtocolDefinitions.Loader;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.TransactionEngine.Communication;
using Dratavo.IoT.TransactionEngine.Connections;
using Dratavo.IoT.TransactionEngine.Messages;
using Dratavo.IoT.TransactionEngine.Transactions;
using Priorities = Dratavo.IoT.Common.ProcessingPriorities.Priorities;

namespace Dratavo.IoT.TransactionEngine.MessageHandlers
{
    /// <summary>
    /// Singleton: the private constructor and the static Handler field make Instance the only way
    /// to reach it.
    /// </summary>
    internal class MessageHandler
    {
        /// <summary>
        /// Logger tagged with this class as its source context, shared by every call.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly MessageHandler Handler = new MessageHandler();
        /// <summary>
        /// Connection taken once when the type initializes; SendErrorResponse uses it for every
        /// error reply.
        /// </summary>
        private static readonly TSConnection MSConnection = TSConnection.GetInstance();

        /// <summary>
        /// Message ids that, when the message carries a device id, skip device type resolution in
        /// ProcessPAMessage. They are answered by HandleDeviceAlertBypass instead of a transaction.
        /// The set is static and mutable, so ids added to it change that routing for all later
        /// messages.
        /// </summary>
        internal static HashSet<string> MessageIdsForDeviceAlertBypassing = new HashSet<string>
        {
            { "Disconnected" }
        };

        private MessageHandler()
        {
        }

        internal static MessageHandler Instance => Handler;

        /// <summary>
        /// Starts a protocol-level action from the management service. The error response is built
        /// before any check, so every rejection below can reply with the same request id, action
        /// and priority.
        /// </summary>
        internal void StartTransaction(ProtocolActionInvocation invocation)
        {
            Log.WithContextParams(null, null, null, invocation.ProtocolId, invocation.ProtocolInstanceId, (int?)invocation.RequestId).Debug("StartTransaction {ProtocolActionInvocation}", invocation);

            var response = MessageHelper.CreateErrorResponse(
                    invocation.ProtocolId,
                    invocation.Action.Id,
                    invocation.Action.Name,
                    invocation.RequestId,
                    deviceProfileInternalId: null,
                    protocolAdapterInternalId: invocation.ProtocolAdapterId,
                    deviceInternalId: null,
                    protocolInstanceAddress: null,
                    batchTransactionId: null,
                    priority: invocation.Action.Priority
                );

            // A cluster adapter can be targeted only by actions the cluster manager marks as
            // addressable. Anything else is rejected before the request id is checked.
            if (TEAvailableMSServices.PAClusterManager.IsClusterPA(invocation.ProtocolAdapterId)
                && !TEAvailableMSServices.PAClusterManager.ActionAddressableToClusterPA(invocation.Action.Id))
            {
                SendErrorResponseForActionTargetingVirtualPa(invocation.ProtocolAdapterId, invocation.Action.Name, response);
                return;
            }

            if (!ValidateRequestId(invocation.RequestId, true, response))
            {
                return;
            }

            // Throws ArgumentException after replying if the protocol id is unknown, so the
            // transaction lookup below always has a protocol.
            var protocol = GetProtocol(invocation.ProtocolId, response);
            var transaction = GetTransaction(protocol, response, invocation.Action.Id);
            // GetTransaction has already sent the ACTION_NOT_SUPPORTED_BY_THE_PROTOCOL reply, so
            // nothing more is sent here.
            if (transaction == null)
                // return silently
            {
                return;
            }
            // The expiry is the current Unix time in milliseconds plus the configured timeout. For
            // example, now = 1,000,000 with a timeout of 30,000 gives 1,030,000.
            var transactionInfo = new TransactionInfo
            {
                ProtocolAdapterId = invocation.ProtocolAdapterId,
                Protocold = invocation.ProtocolId,
                RequestId = invocation.RequestId,
                ProtocolInstanceId = invocation.ProtocolInstanceId,
                ActionTrackingInfo = invocation.ActionTrackingInfo,
                UnixTransactionExpirtyTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() + TransactionSettings.GetTransactionTimeout()
            };
            // TransactionHandler reports why it could not start through the error code, which is
            // then written into the prebuilt response.
            if (!TransactionHandler.Instance.StartTransaction(transactionInfo, transaction, protocol, invocation.Action,
                    out var error))
            {
                SendErrorResponse(response, error);
            }
        }

        /// <summary>
        /// The action ProtocolAdapterActionInvocation contains a protocol adapter id in the received message, and then looks up 
        /// the transaction associated with the action id in the protocol adapter actions definitions file.
        /// </summary>
        internal void StartProtocolAdapterTransactionFromSatoDefs(ProtocolAdapterActionInvocation invocation)
        {
            Log.WithContextParams(null, null, null, null, null, (int?)invocation.RequestId).Debug("StartTransaction {ProtocolAdapterActionInvocation}", invocation);

            // The protocol id in the reply is null because this action is addressed to an adapter,
            // not to a protocol.
            var response = MessageHelper.CreateErrorResponse(
                    null,
                    invocation.Action.Id,
                    invocation.Action.Name,
                    invocation.RequestId,
                    deviceProfileInternalId: null,
                    protocolAdapterInternalId: invocation.ProtocolAdapterId,
                    deviceInternalId: null,
                    protocolInstanceAddress: null,
                    batchTransactionId: null,
                    priority: invocation.Action.Priority
                );

            if (TEAvailableMSServices.PAClusterManager.IsClusterPA(invocation.ProtocolAdapterId)
                && !TEAvailableMSServices.PAClusterManager.ActionAddressableToClusterPA(invocation.Action.Id))
            {
                SendErrorResponseForActionTargetingVirtualPa(invocation.ProtocolAdapterId, invocation.Action.Name, response);
                return;
            }

            if (!ValidateRequestId(invocation.RequestId, true, response))
            {
                return;
            }

            // Adapter actions are looked up in the protocol registered under this fixed id, not in
            // one named by the invocation.
            var protocol = GetProtocol("E8275217-F953-4635-87CB-6C941BB220AE", response);
            var transaction = GetTransaction(protocol, response, invocation.Action.Id);
            if (transaction == null)
            {
                return;
            }

            // No protocol, device or instance fields are set; only the adapter id identifies the
            // target.
            var transactionInfo = new TransactionInfo
            {
                ProtocolAdapterId = invocation.ProtocolAdapterId,
                RequestId = invocation.RequestId,
                ActionTrackingInfo = invocation.ActionTrackingInfo,
                UnixTransactionExpirtyTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() + TransactionSettings.GetTransactionTimeout()
            };

            // The protocol loaded above is used only to find the transaction; null is passed for
            // it here.
            if (!TransactionHandler.Instance.StartTransaction(transactionInfo, transaction, null, invocation.Action, out var error))
            {
                SendErrorResponse(response, error);
            }
        }

        /// <summary>
        /// Starts one transaction per listed device. With more than one device they form a batch
        /// that uses the first request id as batch id. Any rejection before the start call returns
        /// from the whole method, so later devices are not started while earlier ones may already
        /// be running.
        /// </summary>
        internal void StartTransaction(DeviceActionInvocation invocation)
        {
            // For example, 3 devices make a batch and 1 device a plain transaction. With 0 devices
            // the loop below never runs and nothing is sent.
            var isBatchAction = invocation.Devices.Count > 1;

            var useClusterLoadBalancing = false;
            // The first device's adapter decides cluster handling for the whole invocation.
            var paInternalId = invocation.Devices.FirstOrDefault()?.ProtocolAdapterInternalId;

            var isClusterPA = invocation.Devices.Any() && TEAvailableMSServices.PAClusterManager.IsClusterPA(paInternalId);
            // A cluster adapter that does not use assigned devices is load balanced; one that does
            // is rejected inside the loop.
            if (isClusterPA && !TEAvailableMSServices.PAClusterManager.ProtocolAdapterUsesAssignedDevices(paInternalId))
            {
                Log.Debug("Protocol adapter {PaInternalId} is a virtual cluster PA, will use load balancing for device action invocation", paInternalId);
                useClusterLoadBalancing = true;
            }

            //if its a batch transaction, we have a few more checks and processing to be done
            var transactionsStack = new ConcurrentStack<ValueTuple<uint, string>>();

            for (var count = 0; count < invocation.Devices.Count; count++)
            {
                var device = invocation.Devices[count];
                var batchTransId = invocation.RequestIds[0]; //first request Id is the one we will use for batch transactions
                // Each device gets its own template response, carrying its request id, its device
                // identifiers and the shared batch id.
                var response = MessageHelper.CreateErrorResponse(invocation.ProtocolInternalId, invocation.Action.Id, invocation.Action.Name, invocation.RequestIds[count],
                    invocation.ActionTrackingInfo, invocation.DeviceProfileInternalId, device?.ProtocolAdapterInternalId, device?.DeviceInternalId, device?.ProtocolInstanceAddress, batchTransId, priority: invocation.Action.Priority);

                Log.WithContextParams(null, null, null, invocation.ProtocolInternalId, null, (int?)invocation.RequestIds[count])
                    .Debug("StartTransaction {S}", invocation.ToString(count));

                // This triggers on the first device, so the error goes to every listed device and
                // nothing starts.
                if (isClusterPA && !useClusterLoadBalancing)
                {
                    SendErrorResponseForActionTargetingVirtualPa(paInternalId, invocation.Action.Name, response, invocation.Devices);
                    return;
                }

                // The device list is passed so that each device receives its own error reply.
                if (!ValidateRequestId(invocation.RequestIds[count], true, response, invocation.Devices))
                {
                    return;
                }

                // Throws after replying to every device if the protocol, device type or profile id
                // is unknown.
                var protocol = GetProtocol(invocation.ProtocolInternalId, response, invocation.Devices);
                var type = GetDeviceType(protocol, invocation.DeviceProfileInternalId, response, invocation.Devices);
                // Device actions come from the device type's own transaction table, not the
                // protocol's.
                var transaction = GetTransaction(type, response, invocation.Action.Id, invocation.Devices);
                if (transaction == null)
                    // return silently
                {
                    return;
                }
                var deviceProfile = GetDeviceProfile(protocol, invocation.DeviceProfileInternalId, response, invocation.Devices);

                var transactionInfo = new TransactionInfo
                {
                    IsBatchTransaction = isBatchAction,
                    UseClusterLoadBalancing = useClusterLoadBalancing,
                    Protocold = invocation.ProtocolInternalId,
                    RequestId = invocation.RequestIds[count],
                    DeviceProfileApiId = invocation.DeviceProfileInternalId,
                    DeviceId = device.DeviceInternalId,
                    DeviceProfileId = invocation.DeviceProfileInternalId,
                    ProtocolAdapterId = device.ProtocolAdapterInternalId,
                    ProtocolInstanceId = device.ProtocolInstanceAddress,
                    ActionTrackingInfo = invocation.ActionTrackingInfo,
                    UnixTransactionExpirtyTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() + TransactionSettings.GetTransactionTimeout()
                };

                // Each device's request id and device id are pushed so that the last device's
                // transaction can carry the whole batch.
                transactionsStack.Push((invocation.RequestIds[count], transactionInfo.DeviceId));
                transactionInfo.BatchTransactionId = batchTransId;

                // Only the last device's TransactionInfo gets the array; earlier ones leave
                // TransactionStack unset. TryPopRange pops newest first, so request ids 10, 11, 12
                // end up in the array as 12, 11, 10.
                if (count == invocation.Devices.Count - 1)
                {
                    var size = transactionsStack.Count;
                    transactionInfo.TransactionStack = new (uint, string)[size];
                    transactionsStack.TryPopRange(transactionInfo.TransactionStack, 0, size);
                    transactionsStack.Clear();
                }

                // A failure here does not stop the loop; the remaining devices are still
                // attempted.
                if (!TransactionHandler.Instance.StartTransaction(transactionInfo, transaction, protocol, invocation.Action, out var error, deviceProfile))
                {
                    // A connection state error replies for this device only. Other errors send the
                    // template response, which already carries this device's identifiers.
                    if (error == ErrorCodes.INVALID_CONNECTION_STATE)
                    {
                        SendErrorResponse(response, error, new List<DeviceIdentificationInfo>() { invocation.Devices[count] });
                    }
                    else
                    {
                        SendErrorResponse(response, error);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a message from a protocol adapter. It resolves the protocol and the transaction
        /// table, then lets a running transaction claim the message. Otherwise it validates the id,
        /// applies the alert bypass, or starts the transaction the message initiates. No error
        /// response exists on this path, so unresolvable messages end in ArgumentException after
        /// logging.
        /// </summary>
        internal void ProcessPAMessage(BasePAMessage msg)
        {
            Log.Debug("Processing trid:{MsgRequestId} opid:{MsgOperationId}", msg.RequestId, msg.OperationId);

            Protocol protocol;

            // A message with an adapter id but no protocol id is resolved against the same fixed
            // protocol id used for adapter actions.
            if (string.IsNullOrWhiteSpace(msg.ProtocolId) && !string.IsNullOrWhiteSpace(msg.ProtocolAdapterId))
            {
                // Without a response argument, GetProtocol only logs and throws when the protocol
                // is missing.
                protocol = GetProtocol("E8275217-F953-4635-87CB-6C941BB220AE");
            }
            else
            {
                protocol = GetProtocol(msg.ProtocolId);
            }

            List<TransactionReference> transactions = null;
            Dictionary<string, ProfileProperty> deviceProfile = null;
            Device type = null;
            TransactionOverrides transactionOverrides;

            // Without a device, receive-initiated transactions come from the protocol-level list.
            if (string.IsNullOrEmpty(msg.DeviceId))
            {
                transactions = protocol.ProtocolDomain.ProtocolDefinition.Protocol;
            }
            else if (!MessageIdsForDeviceAlertBypassing.Contains(msg.MessageId))
            {
                // Bypass message ids skip this block, so transactions, type and profile stay null
                // for them.
                type = ResolveDeviceType(protocol, msg);
                transactions = type.Transaction;
                deviceProfile = GetDeviceProfile(protocol, type.id);

                // When the physical adapter belongs to a cluster that does not use assigned
                // devices, the message is rewritten to the cluster adapter id before any
                // transaction sees it.
                if (!TEAvailableMSServices.PAClusterManager.ProtocolAdapterUsesAssignedDevices(msg.ProtocolAdapterId)
                    && TEAvailableMSServices.PAClusterManager.TryGetClusterProtocolAdapterIdFromPhysicalProtocolAdapterId(msg.ProtocolAdapterId, out var clusterProtocolAdapterId))
                {
                    Log.Debug("Resolved physical protocol adapter {MsgProtocolAdapterId} to cluster protocol adapter {ClusterProtocolAdapterId} for received device message",
                        msg.ProtocolAdapterId, clusterProtocolAdapterId);
                    msg.ProtocolAdapterId = clusterProtocolAdapterId;
                }
            }

            // Replies to transactions already running are consumed here; only unclaimed messages
            // continue. The overrides returned are passed on to a new transaction below.
            if (TransactionHandler.Instance.TryProcessIncomingMessage(msg, out transactionOverrides))
            {
                return;
            }

            // Messages that start something new must carry an id above int.MaxValue, for example
            // 2147483648. Since no response is given, a rejection is only logged.
            if (!ValidateRequestId(msg.RequestId, false))
            {
                return;
            }

            // This runs after the running-transaction check, so a message with a bypass id can
            // still be claimed by a running transaction first.
            if (HandleDeviceAlertBypass(msg))
            {
                return;
            }

            // Picks the transaction that this message id initiates from the list chosen above.
            var transaction = MessageHelper.GetReceiveInitiatedTransaction(transactions, msg.MessageId);
            if (transaction == null)
            {
                Log.WithContextParams(msg.MessageId, null, null, null, null, (int?)msg.RequestId, operationId: msg.OperationId).Error("Failed to find action initiated with message:{MsgMessageId}", msg.MessageId);
                // The exception carries no message; the details are in the log entry above.
                throw new ArgumentException();
            }
            // DeviceProfileApiId falls back to the resolved type id when the message has none. For
            // protocol-level messages both stay null.
            var transactionInfo = new TransactionInfo
            {
                ProtocolAdapterId = msg.ProtocolAdapterId,
                Protocold = msg.ProtocolId,
                RequestId = msg.RequestId,
                OperationId = msg.OperationId,
                DeviceId = msg.DeviceId,
                DeviceProfileId = type?.id,
                DeviceProfileApiId = string.IsNullOrWhiteSpace(msg.DeviceProfileApiId) ? type?.id : msg.DeviceProfileApiId,
                ProtocolInstanceId = msg.ProtocolInstanceId,
                // we use this flag in case we bypass the resolution of the protocol and device addresses for management service
                ActionTrackingInfo = new ActionTrackingInfo { ActionTrackingFlag = ActionTrackingFlag.BypassAddressResolution }
            };

            // Passing the message and overrides lets the new transaction start from the data just
            // received.
            if (!TransactionHandler.Instance.StartTransaction(transactionInfo, transaction, protocol, null,
                    out var error, deviceProfile, msg, transactionOverrides))
            {
                Log.WithContextParams(msg.MessageId, null, null, null, null, (int?)msg.RequestId, operationId: msg.OperationId).Error("Failed to start action initiated with message:{MsgMessageId}", msg.MessageId);
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Prefers the API id carried by the message; otherwise it takes the first device type that
        /// matches the message id. Either path throws ArgumentException when nothing is found.
        /// </summary>
        private Device ResolveDeviceType(Protocol protocol, BasePAMessage msg)
        {
            // 1. we get the device type id
            if (!string.IsNullOrWhiteSpace(msg.DeviceProfileApiId))
            {
                return GetDeviceTypeByApiId(protocol, msg.DeviceProfileApiId);
            }

            // 2. match the message ID to a device type
            var type = MessageHelper.GetFirstDeviceTypeMatchingMessageId(protocol, msg.MessageId);
            if (type == null)
            {
                // at this point this is surely a missing device type, we want to discard the message with an exception.
                Log.WithContextParams(null, null, null, protocol.Id).Error("Action invocation failed: unable to determine device type from message {MsgMessageId}", msg.MessageId);
                throw new ArgumentException();
            }

            return type;
        }

        /// <summary>
        /// Returns false for messages without a device id or with a message id outside the bypass
        /// set, so ProcessPAMessage continues. For a bypass id it sends a success ActionResponse
        /// straight to the management service and returns true.
        /// </summary>
        private bool HandleDeviceAlertBypass(BasePAMessage msg)
        {
            if (string.IsNullOrEmpty(msg.DeviceId) || !MessageIdsForDeviceAlertBypassing.Contains(msg.MessageId))
            {
                return false;
            }

            Log.Debug("Starting alert bypass for device {MsgDeviceId} for message ID {MsgMessageId}", msg.DeviceId, msg.MessageId);

            // determine target message type to send to Management Service
            IncomingManagementServerMessage response = null;
            var managementServiceResponse = new ActionResponse
            {
                Success = true,
                RequestId = msg.RequestId,
                OperationId = msg.OperationId,
                TimeStamp = DateTimeOffset.UtcNow.ToString("s"),
                DeviceInternalId = msg.DeviceId,
                ProtocolInstanceAddress = msg.ProtocolInstanceId,
                ProtocolInternalId = msg.ProtocolId,
                ProtocolAdapterInternalId = msg.ProtocolAdapterId,
                ActionTrackingInfo = new ActionTrackingInfo { ActionTrackingFlag = ActionTrackingFlag.BypassAddressResolution }
            };

            // The cse token is optional. When present, its unsigned value is converted to int and
            // then to the connection status event.
            var cse = msg.Data.SelectToken("cse");
            if (cse != null)
            {
                managementServiceResponse.ConnectionStatusEvent = (ConnectionStatusEvent)(int)cse.GetValue<uint>();
            }

            // A disconnect is sent at high priority as a DisconnectedNotification action, on both
            // the response and the outgoing message.
            if (msg.MessageId == "Disconnected")
            {
                managementServiceResponse.ActionId = managementServiceResponse.ActionName = "DisconnectedNotification";
                managementServiceResponse.Priority = Priorities.High;
                response = new IncomingManagementServerMessage(Priorities.High) { ActionResponse = managementServiceResponse };
                
                // remove the cached device info
                if (TransactionHandler.Instance.NewDeviceInternalInfoMapping.TryRemove(msg.DeviceId, out _))
                {
                    Log.Information("Removed cached info for disconnected device {MsgDeviceId} from the TE cache", msg.DeviceId);
                }
            }

            // Only Disconnected builds a response, so any other id added to the bypass set ends
            // here with an exception.
            if (response == null)
            {
                throw new ArgumentException("Unexpected message ID " + msg.MessageId + " for alert bypass for device " + msg.DeviceId);
            }

            TSConnection.GetInstance().Send(response);
            return true;
        }

        /// <summary>
        /// Request ids are split by origin: ids from the management service must be at most
        /// int.MaxValue (2147483647), ids from protocol adapters must be above it. So 5 passes with
        /// fromMS true and fails with fromMS false, and 2147483648 does the reverse. &amp;&amp;
        /// binds tighter than ||, so the condition is two separate range tests.
        /// </summary>
        private bool ValidateRequestId(uint requestId, bool fromMS, ActionResponse response = null, IEnumerable<DeviceIdentificationInfo> devices = null)
        {
            if (fromMS && requestId > int.MaxValue || !fromMS && requestId <= int.MaxValue)
            {
                Log.WithContextParams(null, null, null, null, null, (int?)requestId).Error("Transaction invocation failed: Invalid request id trid:{RequestId}. Possible transaction timeout.", requestId);
                // With a null response SendErrorResponse sends nothing, so only the log entry
                // remains.
                SendErrorResponse(response, ErrorCodes.INVALID_REQUEST_ID, devices);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Logs the rejected adapter and sends INVALID_PA_CLUSTER_PA to the caller, or to each
        /// listed device.
        /// </summary>
        private void SendErrorResponseForActionTargetingVirtualPa(string paInternalId, string actionName, ActionResponse response = null, IEnumerable<DeviceIdentificationInfo> devices = null)
        {
            Log.Error("Transaction invocation failed: Unable to target virtual protocol adapter {PaInternalId} for transactions (action: {ActionName})", paInternalId, actionName);
            SendErrorResponse(response, ErrorCodes.INVALID_PA_CLUSTER_PA, devices);
        }

        /// <summary>
        /// Replies with INVALID_PROTOCOL when a response is given, and always throws on a missing
        /// protocol, so callers never receive null.
        /// </summary>
        private Protocol GetProtocol(string protocolId, ActionResponse response = null, IEnumerable<DeviceIdentificationInfo> devices = null)
        {
            var protocol = MessageHelper.GetProtocol(protocolId);
            if (protocol == null)
            {
                Log.WithContextParams(null, null, null, protocolId).Error("Missing or invalid protocol id {ProtocolId}", protocolId);
                SendErrorResponse(response, ErrorCodes.INVALID_PROTOCOL, devices);
                throw new ArgumentException();
            }

            return protocol;
        }

        /// <summary>
        /// Looks the action id up in the protocol-level transaction table. On a miss it replies and
        /// returns null instead of throwing, and callers treat that as a quiet stop.
        /// </summary>
        private Transaction GetTransaction(Protocol protocol, ActionResponse response, string actionId)
        {
            if (!protocol.ProtocolDomain.ProtocolDefinition.Transactions.TryGetValue(actionId,
                out var transactionReference))
            {
                Log.WithContextParams(null, null, null, protocol.Id).Error("Action invocation failed: transaction:{ActionId} is not a valid protocol action", actionId);
                SendErrorResponse(response, ErrorCodes.ACTION_NOT_SUPPORTED_BY_THE_PROTOCOL);
                return null;
            }

            return transactionReference.Reference;
        }

        /// <summary>
        /// Same lookup in the device type's table; the error goes to every listed device.
        /// </summary>
        private Transaction GetTransaction(Device type, ActionResponse response, string actionId, IEnumerable<DeviceIdentificationInfo> devices)
        {
            if (!type.Transactions.TryGetValue(actionId, out var transactionReference))
            {
                Log.WithContextParams(null, null, type.id).Error("Action invocation failed: transaction:{ActionId} is not valid for device type:{TypeId}", actionId, type.id);
                SendErrorResponse(response, ErrorCodes.ACTION_NOT_SUPPORTED_BY_THE_PROTOCOL, devices);
                return null;
            }

            return transactionReference.Reference;
        }

        /// <summary>
        /// A null or empty profile id is treated like an unknown type: it is replied to and thrown.
        /// </summary>
        private Device GetDeviceType(Protocol protocol, string deviceProfileId, ActionResponse response = null, IEnumerable<DeviceIdentificationInfo> devices = null)
        {
            if (string.IsNullOrEmpty(deviceProfileId) ||
                !protocol.ProtocolDomain.ProtocolDefinition.TDevices.TryGetValue(deviceProfileId, out var type))
            {
                Log.WithContextParams(null, null, null, protocol.Id).Error("Action invocation failed: unrecognized device type:{DeviceProfileId}", deviceProfileId);
                SendErrorResponse(response, ErrorCodes.INVALID_DEVICE_TYPE, devices);
                throw new ArgumentException();
            }

            return type;
        }

        /// <summary>
        /// For outgoing TE-MS calls using Device API ID in the submitted action, we need to convert it to a Device Type
        /// </summary>
        private Device GetDeviceTypeByApiId(Protocol protocol, string deviceProfileApiId, ActionResponse response = null, IEnumerable<DeviceIdentificationInfo> devices = null)
        {
            var type = MessageHelper.GetDeviceTypeByApiId(protocol, deviceProfileApiId);
            // ResolveDeviceType passes no response or devices, so a miss there only logs and
            // throws.
            if (type == null)
            {
                Log.ForContext("ProtocolId", protocol.Id).Error("Action invocation failed: unrecognized device type API id:{DeviceProfileApiId}", deviceProfileApiId);
                SendErrorResponse(response, ErrorCodes.INVALID_DEVICE_TYPE, devices);
                throw new ArgumentException();
            }

            return type;
        }

        private Dictionary<string, ProfileProperty> GetDeviceProfile(Protocol protocol, string profileId,
            ActionResponse response = null, IEnumerable<DeviceIdentificationInfo> devices = null)
        {
            var deviceProfile = MessageHelper.GetDeviceProfile(protocol, profileId);
            // A missing profile is reported as INVALID_DEVICE_TYPE, the same code as an unknown
            // type.
            if (deviceProfile == null)
            {
                Log.WithContextParams(null, null, null, protocol.Id).Error("Action invocation failed: unrecognized device type:{ProfileId}", profileId);
                SendErrorResponse(response, ErrorCodes.INVALID_DEVICE_TYPE, devices);
                throw new ArgumentException();
            }

            return deviceProfile;
        }

        private bool IsMessageForDisconnectedDevices(ActionTrackingFlag flag)
        {
            return flag.HasFlag(ActionTrackingFlag.SentToDisconnectedDevice);
        }

        /// <summary>
        /// Sends nothing when response is null, as on all protocol adapter message paths. Without a
        /// device list one reply goes out. With a list, each device gets a clone rewritten to its
        /// adapter, instance address and device ids, and an empty list sends nothing.
        /// </summary>
        private void SendErrorResponse(ActionResponse response, ErrorCodes code, IEnumerable<DeviceIdentificationInfo> devices = null)
        {
            if (response == null)
            {
                return;
            }

            // The code is written into the passed response itself, so the caller's template
            // carries it afterwards.
            response.ErrorCode = (uint)code;

            if (devices == null)
            {
                var errorResponse = new IncomingManagementServerMessage
                {
                    ActionResponse = response
                };
                MSConnection.Send(errorResponse);
                return;
            }

            foreach (var device in devices)
            {
                var deviceResponse = MessageSerializer<ActionResponse>.Clone(response);
                deviceResponse.ProtocolAdapterInternalId = device.ProtocolAdapterInternalId;
                deviceResponse.ProtocolInstanceAddress = device.ProtocolInstanceAddress;
                deviceResponse.DeviceInternalId = device.DeviceInternalId;
                var errorResponse = new IncomingManagementServerMessage
                {
                    ActionResponse = deviceResponse
                };
                MSConnection.Send(errorResponse);
            }
        }
    }
}
