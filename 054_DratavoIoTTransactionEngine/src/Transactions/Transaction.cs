/*
 * Runs one protocol transaction as a state machine over a parsed transaction definition. It walks
 * blocks of send and receive items, builds JSON messages for protocol adapters and sends them to a
 * single adapter, to a load-balanced cluster, or split into device batches. It then waits for
 * matching replies or timer expiries. Replies are reshaped and either folded into device state or
 * forwarded as special management messages, and an ActionResponse is reported through a callback.
 * Start, Stop, IncomingMessage and the timer callbacks all take transitionLock and call Advance,
 * which repeats StepAdvance until a waiting state or End. Per-run fields such as the response,
 * state, variables and errorCode are rebuilt by ResetTransaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Timers;
using BlushingPenguin.JsonPath;
using Serilog;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.Common.PublicApi;
using Dratavo.IoT.ProtocolDefinitions.Loader;
using Dratavo.IoT.ProtocolDefinitions.Loader.DataManipulation;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Models.State;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.TransactionEngine.Communication;
using Dratavo.IoT.TransactionEngine.Connections;
using Dratavo.IoT.TransactionEngine.DataManipulation;
using Dratavo.IoT.TransactionEngine.MessageHandlers;
using Dratavo.IoT.TransactionEngine.Messages;
using Dratavo.IoT.TransactionEngine.Statistics;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.TransactionEngine.Transactions
{
    /// <summary>
    /// Transaction
    /// </summary>
    internal sealed class Transaction
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// Key under which protocol adapter replies carry their payload; CollectData, the
        /// special-message handlers and CollectDataFile all read msg.Data[ResourceId].
        /// </summary>
        private const string ResourceId = "Resource";
        /// <summary>
        /// Upper bound, in characters, on the request-id and device-id text of one batched message.
        /// Each entry is counted with the widest request id of the stack, so the estimate errs
        /// high, never low.
        /// </summary>
        private const int BatchSizeForDeviceAndRequestIds = 16 * 1024;
        /// <summary>
        /// Most devices one outgoing message may name; a stack of 101 devices is always split,
        /// however short its ids are.
        /// </summary>
        private const int BatchDeviceCountLimit = 100;
        /// <summary>
        /// Values pulled from replies by ExtractVariable, keyed by variable id. InsertVariable
        /// writes them into later outgoing messages, and a terminate log can use one as the
        /// response text. Cleared on every reset.
        /// </summary>
        private readonly Dictionary<string, string> variables;
        private readonly TransactionInfo transactionInfo;
        /// <summary>
        /// Invoked from the Stop step so the owner can drop this transaction.
        /// </summary>
        private readonly Action<TransactionInfo> expireTransaction;
        /// <summary>
        /// Every outbound result leaves through this callback: the final ActionResponse and the
        /// forwarded new-devices, API-registered, alert, health, remote-control and data-file
        /// messages.
        /// </summary>
        private readonly Action<IncomingManagementServerMessage> sendOutgoingMessage;
        private readonly Action? action;
        private readonly Protocol? protocol;
        private readonly uint period;
        /// <summary>
        /// Holds the current TransactionFSM state; every transition goes through process.MoveNext,
        /// and the next state is decided there from the command given.
        /// </summary>
        private readonly TransactionProcess process;
        private readonly int retries;
        private readonly Dratavo.IoT.ProtocolDefinitions.Parser.Transaction transaction;
        /// <summary>
        /// Devices counted against each physical adapter of a cluster by messages this transaction
        /// sent. The same amounts are subtracted again when a reply is collected or the response is
        /// sent.
        /// </summary>
        private readonly Dictionary<string, int> physicalPaWeights = new();
        /// <summary>
        /// When present, collected replies are merged into state; when null, the reply's Resource
        /// text becomes the response message instead.
        /// </summary>
        private readonly Dictionary<string, ProfileProperty>? profile;
        private readonly JsonSerializerOptions jsonSerializerOptions = JsonSerializerUtilities.CreateDefaultOptions();
        /// <summary>
        /// Device state built from replies, attached to the response by SendResponse and replaced
        /// by ResetTransaction.
        /// </summary>
        private State? state;
        /// <summary>
        /// Action chosen for the current block, either the block's own or the one picked by a
        /// switch case; consumed by the BlockAction step.
        /// </summary>
        private BlockAction? blockAction;
        /// <summary>
        /// Remaining repetitions. The constructor's -1 makes the Terminate step take
        /// NoCountsRemaining, so the transaction ends after one pass.
        /// </summary>
        private int count;
        /// <summary>
        /// Position in the definition: the running block and, below, the index of its next send or
        /// receive item. Both IncomingMessage and StepAdvance move it, always under transitionLock.
        /// </summary>
        private Block currentBlock;
        private int currentItemIndex;
        /// <summary>
        /// Error reported as a number in the response; the send, timeout and terminate paths set it
        /// before the response goes out.
        /// </summary>
        private ErrorCodes errorCode;
        /// <summary>
        /// Response message text: the Resource text of a reply when there is no profile, or a
        /// variable named by a terminating block action.
        /// </summary>
        private string? protocolAdapterMsg = string.Empty;
        private ActionResponse? response;
        private int retryCtr;
        /// <summary>
        /// The pending receive, switch or period timer; a new Timer is assigned each time one is
        /// armed.
        /// </summary>
        private Timer? timer;
        private int timeoutinMs;
        /// <summary>
        /// Serialises state transitions coming from callers and from System.Timers callbacks, which
        /// run on thread-pool threads.
        /// </summary>
        private readonly object transitionLock = new();
        /// <summary>
        /// Values that, when set, replace individual fields of the response in SendResponse.
        /// </summary>
        private TransactionOverrides? transactionOverrides;

        //** Protected methods **

        #region Protected

        /// <summary>
        /// Transaction
        /// </summary>
        /// <param name="protocol">protocol</param>
        /// <param name="action">action</param>
        /// <param name="transactionInfo">transactionInfo</param>
        /// <param name="transaction">transaction</param>
        /// <param name="expireTransaction">expireTransaction</param>
        /// <param name="sendResultMessage">sendResultMessage</param>
        /// <param name="profile">profile</param>
        /// <param name="transactionOverrides">transactionOverrides</param>
        internal Transaction(Protocol protocol, Action? action, TransactionInfo transactionInfo, Dratavo.IoT.ProtocolDefinitions.Parser.Transaction transaction, Action<TransactionInfo> expireTransaction, Action<IncomingManagementServerMessage> sendResultMessage, Dictionary<string, ProfileProperty>? profile = null, TransactionOverrides? transactionOverrides = null)
        {
            this.protocol = protocol;
            this.action = action;
            this.transactionInfo = transactionInfo;
            this.transaction = transaction;
            this.expireTransaction = expireTransaction;
            sendOutgoingMessage = sendResultMessage;
            // With count -1 and retries 0 the run has a single pass: Terminate takes
            // NoCountsRemaining, and the first Fail goes straight to its final branch.
            count = -1;
            retries = 0;
            period = 0;
            process = new TransactionProcess();
            this.profile = profile;
            // Default wait in milliseconds for a receive item or switch that has no parseable
            // timeout of its own.
            timeoutinMs = TransactionSettings.GetTransactionTimeout();
            variables = new Dictionary<string, string>();
            this.transactionOverrides = transactionOverrides;

            // Needs transactionInfo, protocol and transaction assigned first, since it seeds the
            // response from them and sets currentBlock to the entry block.
            ResetTransaction();
        }

        /// <summary>
        /// IncomingMessage
        /// </summary>
        /// <param name="msg">msg</param>
        internal void IncomingMessage(BasePAMessage msg)
        {
            // Messages carrying another request id, or not expected in the current waiting state,
            // are dropped here, so stray or late replies change nothing.
            if (!IsWaitingOn(msg.MessageId, msg.RequestId))
            {
                return;
            }

            // Only these two error ids change errorCode; any other value leaves it as it was.
            if (msg.ErrorId == "APIServerError")
            {
                errorCode = ErrorCodes.PaApiServerError;
            }
            else if (msg.ErrorId == "Unauthorized")
            {
                errorCode = ErrorCodes.PaApiUnAuthorizedError;
            }

            response.ProtocolInstanceAddress = msg.ProtocolInstanceId;
            if (msg.OperationId != null)
            {
                response.OperationId = msg.OperationId;
            }

            // An optional numeric "cse" field carries the adapter's connection status event and is
            // cast directly onto the enum.
            var token = msg.Data.SelectToken("cse", false);
            if (token != null)
            {
                response.ConnectionStatusEvent = (ConnectionStatusEvent)token.GetValue<uint>();
            }

            // The wait is over, so the receive or switch timer is stopped and disposed before the
            // transition and does not report a timeout for this reply.
            timer?.Stop();
            timer?.Close();

            lock (transitionLock)
            {
                // A plain receive collects the reply, extracts variables and moves the item index
                // on. Example: in a block [send, receive, receive] at index 1, the index becomes
                // 2, and 2 ≤ 2 gives ReceiveSuccessMoreItems; at index 2 it becomes 3, giving
                // ReceiveSuccessNoMoreItems.
                if (process.CurrentState == TransactionFSM.State.WaitOnReceive)
                {
                    var receive = ((List<dynamic>)currentBlock.Items)[currentItemIndex] as ReceiveMessage;
                    if (receive == null)
                    {
                        process.MoveNext(TransactionFSM.Command.CollectionFail);
                        return;
                    }

                    CollectData(msg, receive.Reference);

                    // Runs after CollectData, which may already have renamed fields to their
                    // segment references, so variable paths have to use the renamed keys.
                    receive.VariableDefinition?.ForEach(x => ExtractVariable(msg, x.id, x.path));

                    currentItemIndex++;

                    if (currentItemIndex <= ((List<dynamic>)currentBlock.Items).Count - 1)
                    {
                        process.MoveNext(TransactionFSM.Command.ReceiveSuccessMoreItems);
                    }
                    else
                    {
                        process.MoveNext(TransactionFSM.Command.ReceiveSuccessNoMoreItems);
                    }
                }
                else if (process.CurrentState == TransactionFSM.State.WaitOnMessageTypeSwitch)
                {
                    // Find the receive message in the list of Cases.
                    foreach (var @case in currentBlock.Switch.OnMessage.MessageCase)
                    {
                        // Cases are checked in order, and the first whose receive id equals the
                        // message id supplies the block action. IsWaitingOn already ensured one
                        // exists; if none matched, no command is issued and the transaction keeps
                        // waiting.
                        if (@case.ReceiveMessage.id.Equals(msg.MessageId))
                        {
                            blockAction = @case.BlockAction;
                            CollectData(msg, @case.ReceiveMessage.Reference);
                            @case.ReceiveMessage.VariableDefinition?.ForEach(x => ExtractVariable(msg, x.id, x.path));
                            process.MoveNext(TransactionFSM.Command.GoToBlockAction);
                            break;
                        }
                    }
                }
                else if (process.CurrentState == TransactionFSM.State.WaitOnStringFieldSwitch)
                {
                    // Find the receive message in the list of Cases.
                    if (SwitchCaseHelper.FindCaseOnStringSwitch(currentBlock.Switch.OnStringField, msg, out blockAction))
                    {
                        // SwitchCaseHelper compares the reply field against the cases and sets
                        // blockAction when one matches; a reply that fits no case is issued
                        // CollectionFail below. The boolean and numeric switches follow the same
                        // pattern.
                        CollectData(msg, currentBlock.Switch.OnStringField.ReceiveMessage.Reference);
                        currentBlock.Switch.OnStringField.ReceiveMessage.VariableDefinition?.ForEach(x => ExtractVariable(msg, x.id, x.path));
                        process.MoveNext(TransactionFSM.Command.GoToBlockAction);
                    }
                    else
                    {
                        process.MoveNext(TransactionFSM.Command.CollectionFail);
                    }
                }
                else if (process.CurrentState == TransactionFSM.State.WaitOnBooleanFieldSwitch)
                {
                    // Find the receive message in the list of Cases.
                    if (SwitchCaseHelper.FindCaseOnBooleanSwitch(currentBlock.Switch.OnBooleanField, msg, out blockAction))
                    {
                        CollectData(msg, currentBlock.Switch.OnBooleanField.ReceiveMessage.Reference);
                        currentBlock.Switch.OnBooleanField.ReceiveMessage.VariableDefinition?.ForEach(x => ExtractVariable(msg, x.id, x.path));
                        process.MoveNext(TransactionFSM.Command.GoToBlockAction);
                    }
                    else
                    {
                        process.MoveNext(TransactionFSM.Command.CollectionFail);
                    }
                }
                else if (process.CurrentState == TransactionFSM.State.WaitOnNumericFieldSwitch)
                {
                    // Find the receive message in the list of Cases.
                    if (SwitchCaseHelper.FindCaseOnNumericSwitch(currentBlock.Switch.OnNumericField, msg, out blockAction))
                    {
                        CollectData(msg, currentBlock.Switch.OnNumericField.ReceiveMessage.Reference);
                        currentBlock.Switch.OnNumericField.ReceiveMessage.VariableDefinition?.ForEach(x => ExtractVariable(msg, x.id, x.path));
                        process.MoveNext(TransactionFSM.Command.GoToBlockAction);
                    }
                    else
                    {
                        process.MoveNext(TransactionFSM.Command.CollectionFail);
                    }
                }

                // Drives the machine on from the new state. If nothing changed, the state is still
                // a waiting one and Advance stops after a single step that does nothing.
                Advance();
            }
        }

        /// <summary>
        /// IsPeriodic (implicit).
        /// </summary>
        /// <returns>bool</returns>
        internal bool IsPeriodic()
        {
            return period != 0;
        }

        /// <summary>
        /// IsWaitingOn
        /// </summary>
        /// <param name="msgId">msgId</param>
        /// <param name="requestId">requestId</param>
        /// <returns>bool</returns>
        internal bool IsWaitingOn(string msgId, uint requestId)
        {
            // The request id must match first. What counts as expected then depends on the waiting
            // state: the current receive item's id, any case id of a message-type switch, or the
            // single receive id of a field switch. Any non-waiting state returns false.
            if (requestId != transactionInfo.RequestId)
            {
                return false;
            }

            var isExpectedMessage = process.CurrentState switch
            {
                TransactionFSM.State.WaitOnReceive => (((List<dynamic>)currentBlock.Items)[currentItemIndex] as ReceiveMessage)!.id.Equals(msgId),
                TransactionFSM.State.WaitOnMessageTypeSwitch => currentBlock.Switch.OnMessage.MessageCase.Any(ca => ca.ReceiveMessage.id.Equals(msgId)),
                TransactionFSM.State.WaitOnStringFieldSwitch => currentBlock.Switch.OnStringField.ReceiveMessage.id.Equals(msgId),
                TransactionFSM.State.WaitOnBooleanFieldSwitch => currentBlock.Switch.OnBooleanField.ReceiveMessage.id.Equals(msgId),
                TransactionFSM.State.WaitOnNumericFieldSwitch => currentBlock.Switch.OnNumericField.ReceiveMessage.id.Equals(msgId),
                _ => false
            };

            return isExpectedMessage;
        }

        /// <summary>
        /// Start
        /// </summary>
        internal void Start()
        {
            lock (transitionLock)
            {
                // Only a transaction still in Init is started, so a repeated Start call does
                // nothing.
                if (process.CurrentState == TransactionFSM.State.Init)
                {
                    Advance();
                }
            }
        }

        /// <summary>
        /// Stop
        /// </summary>
        internal void Stop()
        {
            lock (transitionLock)
            {
                // Stop is issued whatever the current state; Advance then runs the Stop step,
                // which stops the timer, calls expireTransaction and issues EndTransaction.
                process.MoveNext(TransactionFSM.Command.Stop);
                Advance();
            }
        }
        #endregion Protected

        //** Private methods **

        #region Private

        /// <summary>
        /// Advance
        /// </summary>
        private void Advance()
        {
            // Steps at least once and continues until a state that needs an outside event (a reply
            // or a timer) or End. StepAdvance does nothing in those states, which is what ends the
            // loop; callers hold transitionLock throughout.
            do
            {
                StepAdvance();
            }
            while (process.CurrentState != TransactionFSM.State.WaitOnReceive
                && process.CurrentState != TransactionFSM.State.WaitOnMessageTypeSwitch
                && process.CurrentState != TransactionFSM.State.WaitOnStringFieldSwitch
                && process.CurrentState != TransactionFSM.State.WaitOnBooleanFieldSwitch
                && process.CurrentState != TransactionFSM.State.WaitOnNumericFieldSwitch
                && process.CurrentState != TransactionFSM.State.WaitOnPeriodicInterval
                && process.CurrentState != TransactionFSM.State.End);
        }

        /// <summary>
        /// CollectData
        /// </summary>
        /// <param name="baseMsg"></param>
        /// <param name="receivedMsg"></param>
        private void CollectData(BasePAMessage baseMsg, MessageCollection receivedMsg)
        {
            // Reshapes the reply and releases cluster weights, then handles it by message id in a
            // fixed order. The first match returns, so each reply is handled exactly one way. Data
            // files, profile state or plain Resource text are used only when none of the named ids
            // match.
            var segmentsToReference = new Dictionary<string, string>();
            // Obtain all segments in message that contain a reference element
            SearchMessageCollectionForReference(receivedMsg, segmentsToReference);
            // Modify json to match their given reference
            baseMsg.Data = ModifyJsonToMatchSegmentsReference((JsonObject)baseMsg.Data, segmentsToReference);

            // Weights added when sending are released as soon as any reply is collected.
            // SendResponse calls this again later, when the map is already empty and the call does
            // nothing.
            DecrementPAWeightsFromPreviouslySentMessages();

            // Message ids are compared ignoring case, so "newdevices" is treated the same as
            // "NewDevices".
            if (baseMsg.MessageId.Equals("NewDevices", StringComparison.InvariantCultureIgnoreCase))
            {
                ProcessNewDevicesMessage(baseMsg);
                return;
            }

            if (baseMsg.MessageId.Equals("ApiRegistered", StringComparison.InvariantCultureIgnoreCase))
            {
                ProcessApiRegisteredMessage(baseMsg);
                return;
            }

            if (baseMsg.MessageId.Equals("PACustomAlert", StringComparison.InvariantCultureIgnoreCase))
            {
                ProcessPaCustomAlertMessage(baseMsg);
                return;
            }

            if (baseMsg.MessageId.Equals("HealthState", StringComparison.InvariantCultureIgnoreCase))
            {
                ProcessHealthCheckStateMessage(baseMsg);
                return;
            }

            // A disconnect that names a device drops that device's cached cluster info, so a later
            // NewDevices message for it is forwarded instead of filtered. The response is marked
            // immediate; a disconnect without a device id falls through to the checks below.
            if (baseMsg.MessageId.Equals("Disconnected", StringComparison.InvariantCultureIgnoreCase)
                && !string.IsNullOrWhiteSpace(baseMsg.DeviceId))
            {
                response.Priority = Priorities.IMMEDIATE;
                if (TransactionHandler.Instance.NewDeviceInternalInfoMapping.TryRemove(baseMsg.DeviceId, out _))
                {
                    Log.Information("Removed cached info for disconnected device {BaseMsgDeviceId} from the TE cache", baseMsg.DeviceId);
                }

                return;
            }

            if (baseMsg.MessageId.Equals("RemoteControlResponse", StringComparison.InvariantCultureIgnoreCase))
            {
                ProcessRemoteControlResponseMessage(baseMsg);
                return;
            }

            // A segment of type DataFile directly inside any top-level object of the received
            // definition turns the reply into a data-file message.
            if (receivedMsg.Object.Any(x => x.Segment.Any(y => y.type == PropertyType.DataFile)))
            {
                CollectDataFile(baseMsg);
                return;
            }

            //Protocol's PA may not have any device profiles
            if (profile != null)
            {
                var data = (JsonObject)baseMsg.Data;
                // The reply is merged into state according to the profile; SendResponse later
                // attaches that state to the response.
                receivedMsg.UpdateState(profile, state, data);
                return;
            }

            // Null data or a missing Resource key leaves the message null.
            protocolAdapterMsg = baseMsg.Data?[ResourceId]?.ToString();
        }

        /// <summary>
        /// ExtractVariable
        /// </summary>
        /// <param name="baseMsg"></param>
        /// <param name="id"></param>
        /// <param name="path"></param>
        private void ExtractVariable(BasePAMessage baseMsg, string id, string path)
        {
            var data = (JsonObject)baseMsg.Data;
            // A failed lookup only logs and keeps any earlier value for this id; a successful one
            // overwrites it.
            if (!JsonHelper.TryGetTokenValue(path, data, out var value))
            {
                Log.Error("Variable extraction failed for variable:{Id} in msg:{BaseMsgMessageId}", id, baseMsg.MessageId);
                return;
            }

            variables[id] = value;
        }

        /// <summary>
        /// InsertVariable
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="msgId"></param>
        /// <param name="id"></param>
        /// <param name="path"></param>
        private void InsertVariable(JsonObject msg, string msgId, string id, string path)
        {
            // A variable that was never recorded, or a path that cannot be assigned, is logged and
            // the message goes out without that value.
            if (!variables.TryGetValue(id, out var value) || !JsonHelper.TryAssignTokenValue(path, msg, value))
            {
                Log.Error("Variable insertion: Variable:{Id} has not been recorded for msg:{MsgId}", id, msgId);
            }
        }

        /// <summary>
        /// PeriodExpired
        /// </summary>
        private void PeriodExpired()
        {
            timer?.Close();

            // Timer callback: it acts only if the machine is still waiting on the interval, and it
            // takes the same lock as every other transition.
            lock (transitionLock)
            {
                if (process.CurrentState == TransactionFSM.State.WaitOnPeriodicInterval)
                {
                    Log.Error("Transaction has expired. Dropping trid:{TransactionInfoRequestId} did:{TransactionInfoDeviceId} opid:{TransactionInfoOperationId}", transactionInfo?.RequestId, transactionInfo?.DeviceId, transactionInfo?.OperationId);
                    process.MoveNext(TransactionFSM.Command.PeriodTimeOut);
                    Advance();
                }
            }
        }

        /// <summary>
        /// ProcessNewDevicesMessage
        /// </summary>
        /// <param name="msg"></param>
        private void ProcessNewDevicesMessage(BasePAMessage msg)
        {
            try
            {
                var newDevices = new NewDevices();

                // data will match the structure: {"Devices":[{...},{...}],"cse":0}
                var devices = msg.Data is JsonObject j ? j["Devices"] : null;
                var cse = msg.Data is JsonObject jObj ? jObj["cse"] : null;
                // Without a "cse" field every device in the message is reported as disconnected.
                var connectionStatusEvent = ConnectionStatusEvent.Disconnected;
                if (cse != null)
                {
                    connectionStatusEvent = (ConnectionStatusEvent)cse.GetValue<uint>();
                }

                if (devices == null)
                {
                    Log.Error("Invalid format for New Devices message");
                    return;
                }

                // Devices deserialize into DiscoveredDevice entries and are mapped one by one;
                // devices whose type has no profile are left out of newDevices.
                var discoveredDevices = System.Text.Json.JsonSerializer.Deserialize<List<DiscoveredDevice>>(devices.ToJsonString());
                foreach (var device in discoveredDevices!)
                {
                    AddToNewDevicesList(device, newDevices, connectionStatusEvent);
                }

                if (newDevices.Devices.Count > 0)
                {
                    //If the new devices are clustered, cache the internal info of devices being monitored by physical protocol adapters of the cluster,
                    //and only send data to the cloud for new devices with unique device or profile id, protocol instance id, physical protocol adapter id, or protocol id
                    var firstDevice = newDevices.Devices[0];
                    var physicalProtocolInternalId = firstDevice.ProtocolAdapterInternalId;
                    // Only adapters that belong to a cluster pass through the cache filter; for a
                    // stand-alone adapter every mapped device is forwarded.
                    if (TEAvailableMSServices.PAClusterManager.TryGetClusterProtocolAdapterIdFromPhysicalProtocolAdapterId(physicalProtocolInternalId, out var clusterProtocolAdapterId))
                    {
                        var devicesNotMatchingExistingInternalInfo = GetNewDevicesNotMatchingCurrentDeviceInternalInfoForCluster(newDevices, clusterProtocolAdapterId);
                        var newDevicesNotMatchingCurrentInternalInfoCount = devicesNotMatchingExistingInternalInfo.Devices.Count;
                        // Every device already matches the cache, so nothing is sent to the cloud.
                        if (newDevicesNotMatchingCurrentInternalInfoCount == 0)
                        {
                            Log.Debug("Devices in new device message from protocol adapter {ProtocolAdapterInternalId} already match all internal info, skipping",
                                physicalProtocolInternalId);
                            return;
                        }

                        if (newDevicesNotMatchingCurrentInternalInfoCount != newDevices.Devices.Count)
                        {
                            Log.Debug("Filtered device count in new device message from protocol adapter {ProtocolAdapterInternalId} from {DevicesCount} to {NumNewDevicesNotMatching}",
                                physicalProtocolInternalId, newDevices.Devices.Count, newDevicesNotMatchingCurrentInternalInfoCount);
                        }

                        newDevices = devicesNotMatchingExistingInternalInfo;
                    }

                    var newDevicesMessage = new IncomingManagementServerMessage(Priorities.IMMEDIATE);
                    newDevicesMessage.NewDevices = newDevices;
                    sendOutgoingMessage(newDevicesMessage);
                }
            }
            catch (Exception ex)
            {
                // Any failure in parsing, mapping or filtering is logged and not rethrown, so the
                // transaction itself carries on.
                Log.Error(ex, "Failed to process incoming new devices");
            }
        }

        /// <summary>
        /// Assumed to be from a PA in a cluster with load balancing.<br/>
        /// PA clusters with load balancing read device events from all physical PAs in the cluster, but in order to avoid duplicate messages
        /// being sent to the cloud, events that would duplicate existing/aggregate info are not sent.  This method tracks that existing information.
        /// </summary>
        private static NewDevices GetNewDevicesNotMatchingCurrentDeviceInternalInfoForCluster(NewDevices allNewDevices, string clusterProtocolAdapterInternalId)
        {
            var newDevicesNotMatchingCurrentInternalInfo = new NewDevices();

            // A null or empty input yields an empty result, which the caller treats as nothing to
            // send.
            if (allNewDevices == null || allNewDevices.Devices.Count == 0)
            {
                return newDevicesNotMatchingCurrentInternalInfo;
            }

            // These values should be identical for all new devices in a single message from a physical PA, so checking the first item should suffice
            var protocolInternalId = allNewDevices.Devices[0].ProtocolInternalId;
            var protocolInstanceAddress = allNewDevices.Devices[0].ProtocolInstanceAddress;

            // Each check also updates the shared cache, so calling this has side effects even for
            // devices that are filtered out.
            foreach (var newDevice in allNewDevices.Devices)
            {
                if (!SingleNewDeviceMatchesAllExistingInternalInfo(newDevice, protocolInternalId, protocolInstanceAddress, clusterProtocolAdapterInternalId))
                {
                    newDevicesNotMatchingCurrentInternalInfo.Devices.Add(newDevice);
                }
            }

            return newDevicesNotMatchingCurrentInternalInfo;
        }

        private static bool SingleNewDeviceMatchesAllExistingInternalInfo(
            NewDevice newDevice, string protocolInternalId, string protocolInstanceAddress, string protocolAdapterInternalId)
        {
            var deviceInternalId = newDevice.DeviceInternalId;
            var deviceProfileInternalId = newDevice.DeviceProfileInternalId;
            // The cache maps a device id to a tuple of profile, protocol, protocol instance and
            // cluster adapter id; tuple equality compares all four fields.
            var internalInfo = (deviceProfileInternalId, protocolInternalId, protocolInstanceAddress, protocolAdapterInternalId);

            var matchingInternalInfoExists = false;
            Log.Information("Updating cached info for connected, clustered device {DeviceInternalId} in the TE cache", deviceInternalId);
            // A device not yet cached is added without the update function running, so the flag
            // stays false and the device is reported. A cached device with identical info keeps
            // its entry and is filtered. Any difference replaces the entry and is reported, so a
            // device reappearing with a new profile id is sent once and filtered on later repeats.
            TransactionHandler.Instance.NewDeviceInternalInfoMapping.AddOrUpdate(deviceInternalId, internalInfo, (_, existingInternalInfo) =>
            {
                if (internalInfo == existingInternalInfo)
                {
                    matchingInternalInfoExists = true;
                    return existingInternalInfo;
                }

                matchingInternalInfoExists = false;
                return internalInfo;
            });

            return matchingInternalInfoExists;
        }

        /// <summary>
        /// AddToNewDevicesList
        /// </summary>
        /// <param name="device"></param>
        /// <param name="newDevices"></param>
        /// <param name="connectionStatusEvent"></param>
        private void AddToNewDevicesList(DiscoveredDevice device, NewDevices newDevices, ConnectionStatusEvent connectionStatusEvent)
        {
            // The device's API type must map to a profile of this protocol. Adapter, protocol and
            // instance ids are taken from this transaction, not from the device entry.
            if (protocol!.TryGetDeviceProfileByApiTypeId(device.Type, out var deviceProfile))
            {
                newDevices.Devices.Add(new NewDevice
                {
                    ProtocolAdapterInternalId = transactionInfo.ProtocolAdapterId,
                    ProtocolInternalId = transactionInfo.Protocold,
                    ProtocolInstanceAddress = transactionInfo.ProtocolInstanceId,
                    DeviceInternalId = device.Id,
                    DeviceProfileInternalId = deviceProfile!.Id,
                    ApiTypeId = device.Type,
                    ConnectionStatusEvent = connectionStatusEvent,
                    ApiDeviceId = device.ApiDeviceId
                });
                return;
            }

            Log.Error("Failed to add device: {DeviceId} with api type id: {DeviceType}", device.Id, device.Type);
        }

        /// <summary>
        /// ProcessApiRegisteredMessage
        /// </summary>
        /// <param name="msg"></param>
        private void ProcessApiRegisteredMessage(BasePAMessage msg)
        {
            var apiRegisteredMsg = new IncomingManagementServerMessage(Priorities.IMMEDIATE);

            // The Resource payload is forwarded as text; null data or a missing key gives null
            // settings.
            var registerAPISettingsJson = msg.Data?[ResourceId]?.ToString();
            var apiRegistered = new ApiRegistered
            {
                ProtocolAdapterInternalId = msg.ProtocolAdapterId,
                ProtocolInternalId = msg.ProtocolId,
                ProtocolInstanceAddress = msg.ProtocolInstanceId,
                RegisterAPISettingsJson = registerAPISettingsJson
            };

            apiRegisteredMsg.ApiRegistered = apiRegistered;

            sendOutgoingMessage(apiRegisteredMsg);
        }

        /// <summary>
        /// ProcessPaCustomAlertMessage
        /// </summary>
        /// <param name="msg"></param>
        private void ProcessPaCustomAlertMessage(BasePAMessage msg)
        {
            var paCustomAlertMsg = new IncomingManagementServerMessage(Priorities.IMMEDIATE);

            // Resource is deserialized with the shared serializer options into the alert message,
            // and the alert is sent at immediate priority.
            var alert = new PACustomAlert
            {
                ProtocolAdapterInternalId = msg.ProtocolAdapterId,
                ProtocolInternalId = msg.ProtocolId,
                ProtocolInstanceAddress = msg.ProtocolInstanceId,
                Message = JsonSerializer.Deserialize<PACustomAlertMessage>(msg.Data[ResourceId], jsonSerializerOptions)
            };

            paCustomAlertMsg.PACustomAlert = alert;

            sendOutgoingMessage(paCustomAlertMsg);
        }

        /// <summary>
        /// ProcessHealthCheckStateMessage
        /// </summary>
        /// <param name="msg"></param>
        private void ProcessHealthCheckStateMessage(BasePAMessage msg)
        {
            var healthCheckStateMsg = new IncomingManagementServerMessage(Priorities.IMMEDIATE);

            // The Resource node is passed on as it is, together with the reply's request id and
            // adapter id.
            var healthCheckState = new ProtocolAdapterHealthCheckState
            {
                RequestId = msg.RequestId,
                ProtocolAdapterInternalId = msg.ProtocolAdapterId,
                HealthCheckStateResponse = msg.Data[ResourceId]
            };

            healthCheckStateMsg.ProtocolAdapterHealthCheckState = healthCheckState;

            sendOutgoingMessage(healthCheckStateMsg);
        }

        /// <summary>
        /// ProcessRemoteControlResponseMessage
        /// </summary>
        /// <param name="msg"></param>
        private void ProcessRemoteControlResponseMessage(BasePAMessage msg)
        {
            var remoteControlResponseMessage = new IncomingManagementServerMessage(Priorities.IMMEDIATE);

            // The same shape as the health-state message, carrying the remote control Resource
            // node instead.
            var remoteControlResponse = new ProtocolAdapterRemoteControlResponse
            {
                RequestId = msg.RequestId,
                ProtocolAdapterInternalId = msg.ProtocolAdapterId,
                RemoteControlResponseResource = msg.Data[ResourceId]
            };

            remoteControlResponseMessage.ProtocolAdapterRemoteControlResponse = remoteControlResponse;

            sendOutgoingMessage(remoteControlResponseMessage);
        }

        /// <summary>
        /// CollectDataFile
        /// </summary>
        /// <param name="msg"></param>
        private void CollectDataFile(BasePAMessage msg)
        {
            // A Resource that deserializes to null is logged and nothing is sent.
            var dataFile = System.Text.Json.JsonSerializer.Deserialize<DataFileType>(msg.Data[ResourceId]);

            if (dataFile == null)
            {
                Log.Error("Received empty datafile response from a protocol adapter: {MsgProtocolAdapterId}", msg.ProtocolAdapterId);
                return;
            }

            var outgoing = new IncomingManagementServerMessage();

            var requestInputs = new Dictionary<string, string>();

            if (action != null)
            {
                // Each action input contributes only its first value, keyed by input name.
                requestInputs = action.Inputs.ToDictionary(x => x.Key, x => x.Value.Values.Value!.FirstOrDefault());
            }

            var actionMetadata = transactionInfo.ActionTrackingInfo;

            // The response as it stands at this point travels with the data-file message.
            outgoing.ActionResponse = response;

            outgoing.DataFileMessage = new DataFileMessage
            {
                DataFile = dataFile,
                DeviceInternalId = msg.DeviceId,
                ProtocolAdapterInternalId = msg.ProtocolAdapterId,
                RequestId = msg.RequestId,
                RequestInputs = requestInputs,
                RuleId = actionMetadata?.RuleId,
                UserId = actionMetadata?.UserId
            };

            sendOutgoingMessage(outgoing);
        }

        /// <summary>
        /// SendMessage
        /// </summary>
        /// <param name="send"></param>
        /// <returns>bool</returns>
        private bool SendMessage(SendMessage send)
        {
            // For a single adapter the handler must exist and be connected before any message is
            // built. In cluster mode the check is left to SendMessageToPA, which tries each
            // physical adapter in turn.
            if (!transactionInfo.UseClusterLoadBalancing)
            {
                if (!PAManager.GetHandler(transactionInfo.ProtocolAdapterId, out var handler) || !handler.Connected)
                {
                    Log.Warning("Protocol adapter:{TransactionInfoProtocolAdapterId} is disconnected.", transactionInfo.ProtocolAdapterId);
                    errorCode = ErrorCodes.PaConnectionError;
                    response.ConnectionStatusEvent = ConnectionStatusEvent.Disconnected;
                    return false;
                }
            }

            //use the protocols
            var token = new JsonObject();
            if (protocol is null)
            {
                ProtocolManager.GetProtocol("E8275217-F953-4635-87CB-6C941BB220AE", out var prot);
                prot?.JsonMessageFactory.TryGetMessageCopy(send.id, ref token);
            }
            else
            {
                // A copy of the protocol's template for this send id becomes the message body;
                // with no template the send fails with ProtocolMessageCannotBeSent.
                if (!protocol.JsonMessageFactory.TryGetMessageCopy(send.id, ref token))
                {
                    Log.Error("Failed to find json message for id:{SendId}", send.id);
                    errorCode = ErrorCodes.ProtocolMessageCannotBeSent;
                    return false;
                }
            }

            // Action assignments are applied first and recorded variables after them, so a
            // variable wins where both write the same path.
            AssignmentApplication.ApplyAssignments(send, token, action);

            send.VariableReference?.ForEach(x => InsertVariable(token, send.id, x.variableId, x.path));

            if (transactionInfo.IsBatchTransaction && transactionInfo.TransactionStack == null)
            {
                // Managed devices request with no relevant devices.  TE Transaction handler handled sending response already, no message to send
                return true;
            }

            // Stacks over 100 devices or 16384 id characters are split into several messages;
            // smaller stacks go out as one message.
            if (transactionInfo.IsBatchTransaction && MessageExceedsSingleBatchSize())
            {
                return SendBatchedMessages(send, token);
            }

            var numDevicesInMessage = 0;

            var obj = AssembleMessageObjectWithoutDeviceAndRequestIds(send, token);

            // A single transaction sends trid as a one-element array. It counts one device only
            // when a device id is present; with zero devices, SendMessageToPA leaves cluster
            // weights untouched.
            if (!transactionInfo.IsBatchTransaction)
            {
                obj.Add("trid", System.Text.Json.JsonSerializer.SerializeToNode(new List<uint> { transactionInfo.RequestId }));
                if (!string.IsNullOrEmpty(transactionInfo.DeviceId))
                {
                    obj.Add("did", transactionInfo.DeviceId);
                    numDevicesInMessage = 1;
                }
            }
            else
            {
                AddDeviceAndRequestIdsToMessageObject(obj, transactionInfo.TransactionStack);
                numDevicesInMessage = transactionInfo.TransactionStack.Length;
            }

            return SendMessageToPA(obj, numDevicesInMessage);
        }

        private bool SendBatchedMessages(SendMessage send, JsonNode? bodyToken)
        {
            var numDevicesSent = 0;

            // Each pass takes the next slice after those already sent, and every slice holds at
            // least one entry, so the loop always advances. Example: 250 short device ids go out
            // as 100, 100 and 50. The first failed slice returns false; earlier slices stay sent.
            while (numDevicesSent < transactionInfo.TransactionStack.Length)
            {
                var batchedDeviceAndRequestIds = GetBatchedDeviceAndRequestIds(numDevicesSent);
                numDevicesSent += batchedDeviceAndRequestIds.Count;

                var obj = AssembleMessageObjectWithoutDeviceAndRequestIds(send, bodyToken);
                AddDeviceAndRequestIdsToMessageObject(obj, batchedDeviceAndRequestIds);

                if (!SendMessageToPA(obj, batchedDeviceAndRequestIds.Count))
                {
                    return false;
                }
            }

            return true;
        }

        private IList<(uint RequestId, string DeviceId)> GetBatchedDeviceAndRequestIds(int skip)
        {
            var transactionStack = transactionInfo.TransactionStack;

            var currentSum = 0;
            var currentDeviceCount = 0;
            var haveTakenAtLeastOne = false;
            var largestRequestIdLength = GetLargestRequestIdLength();

            // TakeWhile counts each candidate before deciding and always accepts the first one,
            // even if it alone exceeds the limits. It stops at the first entry that pushes the
            // total past 16384 or the count past 100. Example: 10-digit ids with 36-character
            // device ids cost 46 each, so 100 entries total 4600 and the count limit ends the
            // slice; 300-character device ids cost 310 each, so the slice stops at 52 (16120),
            // because 53 entries would total 16430.
            var batch = transactionStack.Skip(skip).TakeWhile(x =>
            {
                currentSum += largestRequestIdLength + x.DeviceId.Length;
                currentDeviceCount++;
                if (haveTakenAtLeastOne)
                {
                    if (currentSum > BatchSizeForDeviceAndRequestIds || currentDeviceCount > BatchDeviceCountLimit)
                    {
                        return false;
                    }
                }

                if (!haveTakenAtLeastOne)
                {
                    haveTakenAtLeastOne = true;
                }

                return true;
            }).ToList();

            return batch;
        }

        private bool MessageExceedsSingleBatchSize()
        {
            // Uses the same per-entry estimate as GetBatchedDeviceAndRequestIds, so a stack that
            // passes here fits into one slice there.
            if (transactionInfo.TransactionStack.Length > BatchDeviceCountLimit)
            {
                return true;
            }

            var largestRequestIdLength = GetLargestRequestIdLength();

            return transactionInfo.TransactionStack.Sum(x => largestRequestIdLength + x.DeviceId.Length) > BatchSizeForDeviceAndRequestIds;
        }

        private int GetLargestRequestIdLength()
        {
            // Only the first and last entries are measured. Example: first 999999998 (9 digits)
            // and last 1000000003 (10) give 10, the width of uint.MaxValue; first 4294967290 and a
            // wrapped last of 5 give 10 from the first. An empty stack yields the default tuple,
            // whose id 0 has width 1.
            var lengthOfFirstRequestId = transactionInfo.TransactionStack.FirstOrDefault().RequestId.ToString().Length;
            var lengthOfLastRequestId = transactionInfo.TransactionStack.LastOrDefault().RequestId.ToString().Length;
            // Most likely, the length of first and last should be equal.  But if the batch wraps 0, the last might be one less than first
            // edge case that the last it is one more than the first and the first is 9 digits and the last 10 digits but under uint max is improbable
            return lengthOfFirstRequestId < lengthOfLastRequestId ? $"{uint.MaxValue}".Length : lengthOfFirstRequestId;
        }

        private JsonObject AssembleMessageObjectWithoutDeviceAndRequestIds(SendMessage send, JsonNode? bodyToken)
        {
            // Header fields shared by every message of this send: message id, device profile API
            // id, upper-cased protocol id and protocol instance id. Batched messages build this
            // object fresh for each slice.
            var obj = new JsonObject
            {
                {"mid", send.id},
                {"dpid", transactionInfo.DeviceProfileApiId},
                {"pid", protocol?.Id?.ToUpper()},
                {"rid", transactionInfo.ProtocolInstanceId}
            };

            // A switch with its own timeout moves the expiry to now plus that many milliseconds
            // and stores it on transactionInfo, so later messages of this transaction carry the
            // new value.
            if (currentBlock.Switch != null && currentBlock.Switch.TryGetTimeout(out var nonDefaultTimeout))
            {
                transactionInfo.UnixTransactionExpirtyTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() + nonDefaultTimeout;
            }

            obj.Add("uet", transactionInfo.UnixTransactionExpirtyTime);

            // Empty children are stripped from the body before it is attached.
            obj.Add("body", JsonHelper.RemoveEmptyChildren(bodyToken));

            if (!string.IsNullOrEmpty(transactionInfo?.OperationId))
            {
                obj.Add("opid", transactionInfo.OperationId);
            }

            return obj;
        }

        private void AddDeviceAndRequestIdsToMessageObject(JsonObject obj, IList<(uint RequestId, string DeviceId)> batchedDeviceAndRequestIds)
        {
            // Example: entries (7,"d1") and (8,"d2") give "trid":[7,8] and "did":"d1,d2"; the
            // order of ids matches the order of devices.
            var requestIds = batchedDeviceAndRequestIds.Select(x => x.RequestId).ToList();
            Log.Debug("All request IDs to be sent in message batch: {Join}", string.Join(',', requestIds));
            obj.Add("trid", System.Text.Json.JsonSerializer.SerializeToNode(requestIds));
            obj.Add("did", string.Join(",", batchedDeviceAndRequestIds.Select(x => x.DeviceId)));
        }

        private bool SendMessageToPA(JsonObject obj, int numDevicesInMessage)
        {
            var messageSent = false;
            var finalMessage = obj.ToString();

            // Candidates are tried in the order given. The first with a connected handler that
            // accepts the text wins and ends the loop; each rejected candidate is logged and the
            // next is tried.
            foreach (var pa in GetNextPAToSendMessageTo())
            {
                if (PAManager.GetHandler(pa, out var handler) && handler.Connected &&
                    PAConnectionManager.GetConnection().SendMessage(pa, finalMessage))
                {
                    // In cluster mode the devices are charged to the adapter that took the message
                    // and recorded here, so DecrementPAWeightsFromPreviouslySentMessages can
                    // return exactly that amount.
                    if (transactionInfo.UseClusterLoadBalancing && numDevicesInMessage > 0)
                    {
                        TEAvailableMSServices.PAClusterManager.ModifyPAWeight(pa, numDevicesInMessage);
                        if (!physicalPaWeights.ContainsKey(pa))
                        {
                            physicalPaWeights[pa] = numDevicesInMessage;
                        }
                        else
                        {
                            physicalPaWeights[pa] += numDevicesInMessage;
                        }
                    }

                    if (transactionInfo.IsBatchTransaction)
                    {
                        PAStatisticsService.AddBatchCountForMessageToPa(pa, numDevicesInMessage);
                    }

                    messageSent = true;
                    break;
                }

                Log.Warning("Failed to send message for to protocol adapter:'{ProtocolAdapterId}' because it's disconnected.", pa);
            }

            // No candidate took the message, so the send is reported as a connection error.
            if (!messageSent)
            {
                errorCode = ErrorCodes.PaConnectionError;
                if (transactionInfo.UseClusterLoadBalancing)
                {
                    Log.Warning("Failed to send message to any protocol adapter in PA cluster {TransactionInfoProtocolAdapterId}", transactionInfo.ProtocolAdapterId);
                }
            }

            return messageSent;
        }

        private IEnumerable<string> GetNextPAToSendMessageTo()
        {
            // Outside a cluster the only candidate is the transaction's own adapter; in a cluster
            // the cluster manager supplies the physical adapters to try.
            if (!transactionInfo.UseClusterLoadBalancing)
            {
                return new List<string>{transactionInfo.ProtocolAdapterId};
            }

            return TEAvailableMSServices.PAClusterManager.GetNextAvailableLowestWeightPhysicalProtocolAdapter(transactionInfo.ProtocolAdapterId);
        }

        private void DecrementPAWeightsFromPreviouslySentMessages()
        {
            if (!transactionInfo.UseClusterLoadBalancing || physicalPaWeights.Count <= 0)
            {
                return;
            }

            // Subtracts each recorded amount to undo what SendMessageToPA added; for example, 40
            // devices sent to A and 10 to B are removed as A -40 and B -10. Clearing the map makes
            // a second call do nothing.
            foreach (var item in physicalPaWeights)
            {
                TEAvailableMSServices.PAClusterManager.ModifyPAWeight(item.Key, -item.Value);
            }

            physicalPaWeights.Clear();
        }

        /// <summary>
        /// SendResponse
        /// </summary>
        private void SendResponse()
        {
            // Copies the run's accumulated state, error code and message into the response before
            // action data, overrides and priority are layered on top.
            response.DeviceState = state;
            response.TimeStamp = DateTimeOffset.UtcNow.ToString("s");
            response.ErrorCode = (uint)errorCode;
            response.Message = protocolAdapterMsg;

            DecrementPAWeightsFromPreviouslySentMessages();

            if (action != null)
            {
                response.IsLongRunning = action.IsLongRunning;
                if ((response.IsLongRunning || response.IsMetatransactionResponse) && string.IsNullOrEmpty(response.Message))
                {
                    response.Message = response.ActionName + " started";
                }


                response.ActionName = action.Name;

            }

            // Each override replaces its response field only when set; unset fields keep what the
            // run produced, so an override can force Success or swap the error code while the
            // message stays.
            if (transactionOverrides != null)
            {
                if (transactionOverrides?.RequestId.HasValue == true)
                {
                    response.RequestId = transactionOverrides.RequestId.Value;
                }

                if (transactionOverrides?.ActionName != null)
                {
                    response.ActionName = transactionOverrides.ActionName;
                }

                if (!string.IsNullOrEmpty(transactionOverrides?.Message))
                {
                    response.Message = transactionOverrides.Message;
                }

                if (transactionOverrides?.Success.HasValue == true)
                {
                    response.Success = transactionOverrides.Success.Value;
                }

                if (transactionOverrides?.IsMetatransactionResponse.HasValue == true)
                {
                    response.IsMetatransactionResponse = transactionOverrides.IsMetatransactionResponse.Value;
                }

                if (transactionOverrides?.ErrorCode != null)
                {
                    response.ErrorCode = transactionOverrides.ErrorCode.Value;
                }

                if (transactionOverrides?.PartialSuccess.HasValue == true)
                {
                    response.PartialSuccess = transactionOverrides.PartialSuccess.Value;
                }

                if (transactionOverrides?.BatchTransactionId.HasValue == true)
                {
                    response.BatchTransactionId = transactionOverrides.BatchTransactionId.Value;
                }

                if (transactionOverrides?.ActionTrackingInfo != null)
                {
                    response.ActionTrackingInfo = transactionOverrides.ActionTrackingInfo;
                }
            }

            // Priority is settled last, after any override has changed the response.
            SpecifyPriorityForResponse(transactionOverrides?.ActionPriority);

            var outgoing = new IncomingManagementServerMessage
            {
                ActionResponse = response
            };

            sendOutgoingMessage(outgoing);
        }

        /// <summary>
        /// StepAdvance
        /// </summary>
        private void StepAdvance()
        {
            // Performs one transition for the current state by issuing a command to
            // TransactionFSM. States with no branch here, such as the waiting states and End, do
            // nothing, which is what lets Advance stop.
            if (process.CurrentState == TransactionFSM.State.Init)
            {
                // A run always begins at the definition's entry block, at its first item.
                currentBlock = transaction.EntryBlock;
                currentItemIndex = 0;
                process.MoveNext(TransactionFSM.Command.Start);
            }
            else if (process.CurrentState == TransactionFSM.State.NewBlock)
            {
                //first time in new block, sort out receive and send items
                if (((List<dynamic>)currentBlock.Items).Count > 0)
                {
                    process.MoveNext(TransactionFSM.Command.AvailableBlockItems);
                }
                else //no items in block
                {
                    process.MoveNext(TransactionFSM.Command.NoBlockItems);
                }
            }
            else if (process.CurrentState == TransactionFSM.State.FetchNewBlockItem)
            {
                // Items that are not SendMessage are handled as ReceiveMessage.
                var item = ((List<dynamic>)currentBlock.Items)[currentItemIndex];
                if (item is SendMessage)
                {
                    process.MoveNext(TransactionFSM.Command.SendBlockItem);
                }
                else
                {
                    process.MoveNext(TransactionFSM.Command.ReceiveBlockItem);
                    // An initiation receive arms no timer, so nothing here times it out. Other
                    // receives use their own timeout in milliseconds when it parses as an int,
                    // otherwise timeoutinMs; for example, "5000" waits 5 s, while "" or "5s" uses
                    // the default.
                    if (!((ReceiveMessage)item).InitiationReceive)
                    {
                        var itemTimeout = ((ReceiveMessage)item).timeout;

                        if (!string.IsNullOrEmpty(itemTimeout) && int.TryParse(itemTimeout, out var ms))
                        {
                            timer = new Timer(ms);
                        }
                        else
                        {
                            timer = new Timer(timeoutinMs);
                        }

                        timer.Elapsed += delegate (object sender, ElapsedEventArgs args) { TimeoutExpired(); };
                        timer.Start();
                    }
                }
            }
            else if (process.CurrentState == TransactionFSM.State.CheckBlockTail)
            {
                // The switch kinds are tested in the order message type, string, boolean, numeric,
                // and the first set one picks the waiting state. The message-type switch takes its
                // timeout from itself, the field switches from their receive message;
                // InitiationSwitch skips the timer as for receives.
                if (currentBlock.Switch is not null)
                {
                    var switchItemTimeout = string.Empty;
                    if (currentBlock.Switch.OnMessage is not null)
                    {
                        process.MoveNext(TransactionFSM.Command.ReceiveMessageTypeSwitchItem);
                        switchItemTimeout = currentBlock.Switch.OnMessage.timeout;
                    }
                    else if (currentBlock.Switch.OnStringField is not null)
                    {
                        process.MoveNext(TransactionFSM.Command.ReceiveStringFieldSwitchItem);
                        switchItemTimeout = currentBlock.Switch.OnStringField.ReceiveMessage.timeout;
                    }
                    else if (currentBlock.Switch.OnBooleanField is not null)
                    {
                        process.MoveNext(TransactionFSM.Command.ReceiveBooleanFieldSwitchItem);
                        switchItemTimeout = currentBlock.Switch.OnBooleanField.ReceiveMessage.timeout;
                    }
                    else if (currentBlock.Switch.OnNumericField is not null)
                    {
                        process.MoveNext(TransactionFSM.Command.ReceiveDecimalFieldSwitchItem);
                        switchItemTimeout = currentBlock.Switch.OnNumericField.ReceiveMessage.timeout;
                    }

                    if (!currentBlock.Switch.InitiationSwitch)
                    {
                        if (!string.IsNullOrEmpty(switchItemTimeout) && int.TryParse(switchItemTimeout, out var ms))
                        {
                            timer = new Timer(ms);
                        }
                        else
                        {
                            timer = new Timer(timeoutinMs);
                        }

                        timer.Elapsed += delegate (object sender, ElapsedEventArgs args) { TimeoutExpired(); };
                        timer.Start();
                    }
                }
                else
                {
                    //based on switch will be different
                    blockAction = currentBlock.BlockAction;

                    // With no switch, the block's own action is taken at once.
                    process.MoveNext(TransactionFSM.Command.GoToBlockAction);
                }
            }
            else if (process.CurrentState == TransactionFSM.State.BlockAction)
            {
                if (blockAction.GoToBlock is not null)
                {
                    //we took a path so consider is a partial success
                    response.PartialSuccess = true;

                    // Continues in the referenced block from its first item.
                    currentBlock = blockAction.GoToBlock.Reference;
                    currentItemIndex = 0;
                    process.MoveNext(TransactionFSM.Command.GoToNewBlock);
                }
                else
                {
                    //replace the default message
                    if (blockAction.Terminate.Log is not null && variables.TryGetValue(blockAction.Terminate.Log.variableId, out var value))
                    {
                        // A terminate log names a variable whose extracted value becomes the
                        // response message; if it was never extracted, the earlier message stays.
                        protocolAdapterMsg = value;
                    }

                    if (blockAction.Terminate.success)
                    {
                        response.Success = true;

                        process.MoveNext(TransactionFSM.Command.TransactionSuccess);
                    }
                    else
                    {
                        // A failing terminate raises errorCode to UnexpectedPaMessageReceived
                        // unless a code with a larger numeric value is already set, which is kept.
                        errorCode = (uint)errorCode < (uint)ErrorCodes.UnexpectedPaMessageReceived ? ErrorCodes.UnexpectedPaMessageReceived : errorCode;

                        process.MoveNext(TransactionFSM.Command.TransactionError);
                    }
                }
            }
            else if (process.CurrentState == TransactionFSM.State.Send)
            {
                var send = ((List<dynamic>)currentBlock.Items)[currentItemIndex];
                // SendMessage returns false for a disconnected adapter, a missing template, or a
                // failure to send to any adapter; it sets errorCode itself before SendFail is
                // issued. Example: with two items at index 0, the index becomes 1, and 1 ≤ 1 gives
                // SendSuccessMoreItems.
                if (SendMessage(send as SendMessage))
                {
                    currentItemIndex++;
                    if (currentItemIndex <= ((List<dynamic>)currentBlock.Items).Count - 1)
                    {
                        process.MoveNext(TransactionFSM.Command.SendSuccessMoreItems);
                    }
                    else
                    {
                        process.MoveNext(TransactionFSM.Command.SendSuccessNoMoreItems);
                    }
                }
                else
                {
                    process.MoveNext(TransactionFSM.Command.SendFail);
                }
            }
            else if (process.CurrentState == TransactionFSM.State.Fail)
            {
                // retryCtr is reloaded from retries on each reset. When an earlier GoToBlock set
                // PartialSuccess, the outcome is issued as TransactionSuccess with Success false;
                // otherwise NoRetriesRemaining is issued.
                if (retryCtr > 0)
                {
                    retryCtr--;
                    process.MoveNext(TransactionFSM.Command.RetriesRemaining);
                }
                else
                {
                    if (response.PartialSuccess)
                    {
                        response.Success = false;

                        process.MoveNext(TransactionFSM.Command.TransactionSuccess);
                    }
                    else
                    {
                        response.Success = false;

                        process.MoveNext(TransactionFSM.Command.NoRetriesRemaining);
                    }
                }
            }
            else if (process.CurrentState == TransactionFSM.State.Terminate)
            {
                // The response is sent on every pass through Terminate, before the repeat decision
                // is made.
                SendResponse();

                if (period > 0)
                {
                    if (count == 0)
                    {
                        process.MoveNext(TransactionFSM.Command.NoCountsRemaining);
                    }
                    else
                    {
                        if (count > 0)
                        {
                            process.MoveNext(TransactionFSM.Command.CountRemainingPeriodic);
                            count--;
                        }
                        else
                        {
                            process.MoveNext(TransactionFSM.Command.PeriodicNoCount);
                        }

                        timer = new Timer(period * 1000);
                        timer.Elapsed += delegate (object sender, ElapsedEventArgs args) { PeriodExpired(); };
                        timer.Start();
                    }
                }
                else
                {
                    // With the constructor's count of -1 this takes NoCountsRemaining; a positive
                    // count is decremented and the run repeats through CountRemainingAperiodic.
                    if (count > 0)
                    {
                        count--;

                        process.MoveNext(TransactionFSM.Command.CountRemainingAperiodic);
                    }
                    else
                    {
                        process.MoveNext(TransactionFSM.Command.NoCountsRemaining);
                    }
                }
            }
            else if (process.CurrentState == TransactionFSM.State.Reset)
            {
                // A repeat starts from a fresh response, state and variable set, then issues Start
                // as the first run did.
                ResetTransaction();
                process.MoveNext(TransactionFSM.Command.Start);
            }
            else if (process.CurrentState == TransactionFSM.State.Stop)
            {
                // The timer is stopped so no late callback acts on a finished transaction before
                // the owner is told to expire it.
                timer?.Stop();
                expireTransaction(transactionInfo);
                process.MoveNext(TransactionFSM.Command.EndTransaction);
            }
        }

        /// <summary>
        /// ResetTransaction
        /// </summary>
        private void ResetTransaction()
        {
            // Rebuilds every per-run field. The response is seeded with identifiers from
            // transactionInfo, protocol and transaction, so later steps only fill in outcome
            // fields.
            retryCtr = retries;
            response = new ActionResponse
            {
                ProtocolAdapterInternalId = transactionInfo.ProtocolAdapterId,
                ProtocolInternalId = protocol?.Id,
                DeviceInternalId = transactionInfo.DeviceId,
                DeviceProfileInternalId = transactionInfo.DeviceProfileId,
                ProtocolInstanceAddress = transactionInfo.ProtocolInstanceId,
                ActionId = transaction?.id,
                Priority = action?.Priority,
                ActionName = transaction?.Name,
                RequestId = transactionInfo.RequestId,
                ActionTrackingInfo = transactionInfo.ActionTrackingInfo,
                BatchTransactionId = transactionInfo.BatchTransactionId
            };

            protocolAdapterMsg = string.Empty;
            errorCode = ErrorCodes.None;
            currentBlock = transaction?.EntryBlock;
            currentItemIndex = 0;
            state = new State();

            // Variables from an earlier pass are dropped, so each pass can insert only values it
            // extracted itself.
            variables.Clear();
        }

        /// <summary>
        /// TimeoutExpired
        /// </summary>
        private void TimeoutExpired()
        {
            // Runs on a thread-pool thread. It disposes the timer so it fires no more, then, under
            // the lock, acts only if the machine still waits on a reply; in any other state the
            // expiry is ignored.
            timer?.Close();

            lock (transitionLock)
            {
                if (process.CurrentState == TransactionFSM.State.WaitOnReceive
                    || process.CurrentState == TransactionFSM.State.WaitOnMessageTypeSwitch
                    || process.CurrentState == TransactionFSM.State.WaitOnStringFieldSwitch
                    || process.CurrentState == TransactionFSM.State.WaitOnBooleanFieldSwitch
                    || process.CurrentState == TransactionFSM.State.WaitOnNumericFieldSwitch)
                {
                    process.MoveNext(TransactionFSM.Command.ReceiveTimeOut);
                    // Set before Advance runs the failure steps, so the timeout code is what
                    // SendResponse reports.
                    errorCode = ErrorCodes.ProtocolMessageReceiveTimeout;
                    Advance();
                }
            }
        }

        /// <summary>
        /// ModifyJsonToMatchSegmentsReference
        /// </summary>
        /// <param name="data"></param>
        /// <param name="segmentsToReference"></param>
        /// <returns>JsonObject</returns>
        private JsonNode? ModifyJsonToMatchSegmentsReference(JsonObject data, Dictionary<string, string> segmentsToReference)
        {
            // Renames reply fields to the names their segments reference, and skips pairs whose id
            // equals the reference. The first token found at any depth under the id is copied
            // under its parent with the reference as key, and the old key is removed. Example:
            // {"r":{"t":21}} with segment t referencing temp becomes {"r":{"temp":21}}.
            foreach (var value in segmentsToReference)
            {
                if (value.Key == value.Value)
                {
                    continue;
                }

                var jToken = data.SelectToken(".." + value.Key, false);
                var jParent = jToken?.Parent;

                // An id absent from the reply is skipped, leaving the data unchanged for that
                // segment.
                if (jParent == null)
                {
                    continue;
                }

                var newJToken = jParent.SelectToken(".." + value.Key, false);
                if (newJToken is not null)
                {
                    newJToken.Remove();
                }

                jParent[value.Value] = jToken!.DeepClone();
            }

            return data;
        }

        /// <summary>
        /// SearchMessageCollectionForReference
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="segments"></param>
        private void SearchMessageCollectionForReference(MessageCollection msg, Dictionary<string, string> segments)
        {
            // recursively search for segments with a reference
            if (msg.Object != null && msg.Object.Any())
            {
                // Nested objects are walked depth-first before the segments at this level.
                // Dictionary.Add throws on a referenced segment id seen twice anywhere in the
                // tree, so such ids must be unique across the whole message.
                foreach (var myObject in msg.Object)
                {
                    SearchMessageCollectionForReference(myObject, segments);
                }
            }


            if (msg.Segment == null || !msg.Segment.Any())
            {
                return;
            }

            foreach (var segment in msg.Segment)
            {
                if (!string.IsNullOrEmpty(segment.reference))
                {
                    segments.Add(segment.id, segment.reference);
                }
            }
        }

        /// <summary>
        /// SpecifyPriorityForResponse
        /// </summary>
        /// <param name="priorityOverride"></param>
        private void SpecifyPriorityForResponse(Priorities? priorityOverride)
        {
            // With an action, an existing priority is kept and only a missing one takes the
            // action's, so the override is ignored; a Disconnected reply's IMMEDIATE therefore
            // survives. Without an action, an override replaces any priority, and otherwise a
            // missing priority becomes BATCH.
            if (action is not null)
            {
                //If action is defined automatically assign action priority
                response.Priority ??= action.Priority;
            }
            else
            {
                //if priority is not assigned and there is no override value, assign default value of batch
                if (priorityOverride.HasValue)
                {
                    response.Priority = priorityOverride;
                }
                else
                {
                    response.Priority ??= Priorities.BATCH;
                }
            }
        }
        #endregion Private
    }
}
