/*
 * Drives one protocol transaction for a device or a batch of devices as a state machine. It walks
 * the blocks of a parsed transaction definition, sends JSON messages to protocol adapters, waits
 * for matching replies or timeouts, and finally sends an ActionResponse through the supplied
 * callback. Start, Stop, timer callbacks and incoming messages all enter through RunTransitions or
 * TryProcessIncomingMessageOrRememberIt, which serialize work on a long-term lock and park at most
 * one message that arrives while transitions run. Advance calls StepAdvance repeatedly until a
 * wait state or End is reached. With cluster load balancing, the adapter weights added on send are
 * subtracted again on the next reply or on the final response.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using BlushingPenguin.JsonPath;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ProtocolDefinitions.Loader;
using Dratavo.Connect.ProtocolDefinitions.Loader.DataManipulation;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.TransactionEngine.Connections;
using Dratavo.Connect.TransactionEngine.DataManipulation;
using Dratavo.Connect.TransactionEngine.MessageHandlers;
using Dratavo.Connect.TransactionEngine.Messages;
using Dratavo.Connect.TransactionEngine.Statistics;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using Timer = System.Threading.Timer;

namespace Dratavo.Connect.TransactionEngine.Transactions;

/// <summary>
/// Holds the mutable progress of one transaction run: the current block and item index, the chosen
/// block action, collected state, variables, the error code and the response under construction.
/// ResetTransaction restores these before each run.
/// </summary>
internal sealed class Transaction
{
    /// <summary>
    /// Key under which adapter replies carry their payload. It is read for plain results, API
    /// registration, custom alerts, health checks, remote control responses and data files.
    /// </summary>
    private const string ResourceId = "Resource";
    /// <summary>
    /// Upper bound on the estimated characters of request ids plus device ids in one batched
    /// message. Per device, the estimate is the estimated request id digit count plus the device id
    /// length.
    /// </summary>
    private const int BatchSizeForDeviceAndRequestIds = 16_384; // 2^14
    /// <summary>
    /// Maximum number of devices per batched message; a stack longer than this is always split.
    /// </summary>
    private const int BatchDeviceCountLimit = 100;
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Held for a whole run of transitions so that only one thread drives the state machine at a
    /// time. RunTransitions takes it with Monitor.Enter; incoming messages take it with
    /// Monitor.TryEnter.
    /// </summary>
    private readonly object transitionsLongTermLock = new ();
    /// <summary>
    /// Values captured from replies by ExtractVariable. They are written into outgoing messages by
    /// InsertVariable, or into the final message text by a terminate log, and are cleared on each
    /// reset.
    /// </summary>
    private readonly Dictionary<string, string> variables;
    private readonly TransactionInfo transactionInfo;
    private readonly Action<TransactionInfo> expireTransaction;
    private readonly Action<IncomingManagementServerMessage> sendOutgoingMessage;
    private readonly Protocol protocol;
    private readonly Action action;
    private readonly uint period;
    private readonly TransactionProcess process;
    private readonly int retries;
    private readonly Dratavo.Connect.ProtocolDefinitions.Parser.Transaction transaction;
    private readonly Dictionary<string, ProfileProperty> profile;
    /// <summary>
    /// Weight this transaction has added to each physical adapter since the last reply, keyed by
    /// adapter id, so the same amounts can be subtracted again.
    /// </summary>
    private readonly Dictionary<string, int> physicalPaWeights = new ();
    private readonly JsonSerializerOptions jsonSerializerOptions = JsonSerializerUtilities.CreateDefaultOptions();
    /// <summary>
    /// Guards transitionsInProgress and delayedIncomingMessage. The constructor points it at the
    /// process object, so that instance serves as the lock.
    /// </summary>
    private readonly object stateChangingShortTermLock;

    /// <summary>
    /// Remaining repetitions, consumed in the Terminate state; a negative value means no counted
    /// repetitions.
    /// </summary>
    private int count;
    private State state;
    /// <summary>
    /// Action picked by the last block tail or switch case; StepAdvance reads it in the BlockAction
    /// state.
    /// </summary>
    private BlockAction blockAction;
    private Block currentBlock;
    /// <summary>
    /// Index into currentBlock.Items of the item being sent or awaited. It is reset to 0 whenever a
    /// new block is entered.
    /// </summary>
    private int currentItemIndex;
    private ErrorCodes errorCode;
    private string protocolAdapterMsg = string.Empty;
    private ActionResponse response;
    /// <summary>
    /// Retries left in this run. ResetTransaction restores it from retries, and each
    /// RetriesRemaining transition consumes one.
    /// </summary>
    private int retryCtr;
    /// <summary>
    /// One-shot timer for either a receive timeout or a periodic interval. It is disposed and
    /// replaced whenever a new wait starts, and cleared when a reply is accepted or the transaction
    /// stops.
    /// </summary>
    private Timer timer;
    private int timeoutinMs;
    /// <summary>
    /// True while some thread holds the long-term lock and runs transitions. It is read and written
    /// only under stateChangingShortTermLock.
    /// </summary>
    private bool transitionsInProgress;
    private TransactionOverrides transactionOverrides;
    /// <summary>
    /// Single slot for a message that arrived while transitions were in progress. A newer arrival
    /// replaces it, and the lock holder drains it before releasing.
    /// </summary>
    private BasePAMessage delayedIncomingMessage;

    /// <summary>
    /// Transaction constructor
    /// </summary>
    /// <param name="protocol">Protocol associated with transaction</param>
    /// <param name="action">Action associated with transaction</param>
    /// <param name="transactionInfo">Transaction specific parameters</param>
    /// <param name="transaction">TransactionDefinition</param>
    /// <param name="expireTransaction">Method to call to expire transaction remotely on unsuccessful conclusion</param>
    /// <param name="sendResultMessage">Method to call to send result ActionResponse to MS</param>
    /// <param name="profile">Override data for variables in state</param>
    /// <param name="transactionOverrides">Override data for values in the response</param>
    internal Transaction(Protocol protocol,
        Action action,
        TransactionInfo transactionInfo,
        Dratavo.Connect.ProtocolDefinitions.Parser.Transaction transaction,
        Action<TransactionInfo> expireTransaction,
        Action<IncomingManagementServerMessage> sendResultMessage,
        Dictionary<string, ProfileProperty> profile = null,
        TransactionOverrides transactionOverrides = null)
    {
        this.protocol = protocol;
        this.action = action;
        this.transactionInfo = transactionInfo;
        this.transaction = transaction;
        this.expireTransaction = expireTransaction;
        sendOutgoingMessage = sendResultMessage;
        // With count -1 and period 0, the Terminate state takes the aperiodic branch and issues
        // NoCountsRemaining after the first response.
        count = -1;
        retries = 0;
        period = 0;
        process = new TransactionProcess();
        this.profile = profile;
        // Default receive timeout in milliseconds, used when a receive item or switch gives no
        // parsable timeout of its own.
        timeoutinMs = TransactionSettings.GetTransactionTimeout();
        variables = new Dictionary<string, string>();

        // The process object doubles as the short-term lock, so no separate lock object is
        // allocated.
        stateChangingShortTermLock = process;
        this.transactionOverrides = transactionOverrides;
        // ResetTransaction builds the first response from transactionInfo, protocol, transaction
        // and action, and clears variables. It must therefore run after all of these fields are
        // assigned above.
        ResetTransaction();
    }

    /// <summary>
    /// Handles a message
    /// </summary>
    /// <param name="msg">Received message</param>
    internal void IncomingMessage(BasePAMessage msg)
    {
        // Replies for other request ids are dropped here. IsWaitingOn later compares only message
        // ids, so this is the one request id check.
        if (msg.RequestId != transactionInfo.RequestId)
        {
            return;
        }

        // The message runs now on this thread, or is parked if another thread is mid-transition.
        TryProcessIncomingMessageOrRememberIt(msg);
    }

    internal bool IsPeriodic()
    {
        // period is readonly and the constructor sets it to 0, so this returns false.
        return period != 0;
    }

    /// <summary>
    /// Does this transaction want an incoming message with the declared id and request Id?
    /// </summary>
    internal bool IsWaitingOn(string msgId, uint requestId)
    {
        // Each waiting state checks the message id against what that state expects, and the
        // requestId argument is not consulted. Non-waiting states return false, so a reply that
        // arrives while the transaction is sending is ignored.
        if (process.CurrentState == TransactionFSM.State.WaitOnReceive)
        {
            // Matches the awaited receive item's id with an exact, case-sensitive string
            // comparison.
            return (currentBlock.Items[currentItemIndex] as ReceiveMessage).id.Equals(msgId);
        }

        if (process.CurrentState == TransactionFSM.State.WaitOnMessageTypeSwitch)
        {
            // Any of the switch's message cases may match.
            return currentBlock.Switch.OnMessage.MessageCase.Any(ca => ca.ReceiveMessage.id.Equals(msgId));
        }

        if (process.CurrentState == TransactionFSM.State.WaitOnStringFieldSwitch)
        {
            return currentBlock.Switch.OnStringField.ReceiveMessage.id.Equals(msgId);
        }

        if (process.CurrentState == TransactionFSM.State.WaitOnBooleanFieldSwitch)
        {
            return currentBlock.Switch.OnBooleanField.ReceiveMessage.id.Equals(msgId);
        }

        if (process.CurrentState == TransactionFSM.State.WaitOnNumericFieldSwitch)
        {
            return currentBlock.Switch.OnNumericField.ReceiveMessage.id.Equals(msgId);
        }

        return false;
    }

    internal void Start()
    {
        RunTransitions((() =>
        {
            // Only a transaction still in Init is started; a Start after it has moved on does
            // nothing.
            if (process.CurrentState == TransactionFSM.State.Init)
            {
                Advance();
            }
        }));
    }

    internal void Stop()
    {
        RunTransitions((() =>
        {
            // Stop is issued whatever the current state. Advance then runs the Stop state, which
            // disposes the timer and expires the transaction through the owner's callback.
            process.MoveNext(TransactionFSM.Command.Stop);
            Advance();
        }));
    }

    /// <summary>
    /// Handles reception of a message (the subject of a transaction)
    /// </summary>
    /// <param name="msg">Received message</param>
    private void ProcessIncomingMessage(BasePAMessage msg)
    {
        // Unexpected messages are dropped before they touch the response or the timer.
        if (!IsWaitingOn(msg.MessageId, msg.RequestId))
        {
            return;
        }

        // Only these two error ids change the code; any other value leaves the current errorCode
        // as it is.
        switch (msg.ErrorId)
        {
            case "APIServerError": errorCode = ErrorCodes.ProtocolProcessingError; break;
            case "Unauthorized": errorCode = ErrorCodes.DeviceRejectedMessage; break;
        }

        // The response records the instance that actually replied and, when present, its operation
        // id.
        response.ProtocolInstanceAddress = msg.ProtocolInstanceId;
        if (msg.OperationId != null)
        {
            response.OperationId = msg.OperationId;
        }

        try
        {
            // Connection status arrives as an unsigned number under the key cse. A missing key
            // leaves the response unchanged, and a malformed value is only logged, so processing
            // continues.
            var conStatusValue = msg.Data.SelectToken("cse");
            if (conStatusValue != null)
            {
                response.ConnectionStatusEvent = (ConnectionStatusEvent)conStatusValue.GetValue<uint>();
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to extract 'connection status'");
        }

        //cancel timeout
        timer?.Dispose();
        timer = null;

        //received msg is handled by current transaction
        if (process.CurrentState == TransactionFSM.State.WaitOnReceive)
        {
            // A non-receive item at this position is treated as a collection failure.
            if (currentBlock.Items[currentItemIndex] is not ReceiveMessage message)
            {
                process.MoveNext(TransactionFSM.Command.CollectionFail);
            }
            else
            {
                // Data is collected before variables are extracted, so variable paths are read
                // from the data after segment renaming.
                CollectData(msg, message.Reference);
                message.VariableDefinition?.ForEach(x => ExtractVariable(msg, x.id, x.path));
                currentItemIndex++;
                // Example: in a block of 3 items, index 2 after the increment gives 2 <= 2, so
                // ReceiveSuccessMoreItems is issued. Once the index reaches 3,
                // ReceiveSuccessNoMoreItems moves on to the block tail.
                process.MoveNext(currentItemIndex <= currentBlock.Items.Count - 1 ? TransactionFSM.Command.ReceiveSuccessMoreItems : TransactionFSM.Command.ReceiveSuccessNoMoreItems);
            }
        }
        else if (process.CurrentState == TransactionFSM.State.WaitOnMessageTypeSwitch)
        {
            // The first case whose message id matches wins, and its block action is stored for the
            // BlockAction state.
            foreach (var messageCase in currentBlock.Switch.OnMessage.MessageCase)
            {
                if (messageCase.ReceiveMessage.id.Equals(msg.MessageId))
                {
                    blockAction = messageCase.BlockAction;
                    CollectData(msg, messageCase.ReceiveMessage.Reference);
                    messageCase.ReceiveMessage.VariableDefinition?.ForEach(x => ExtractVariable(msg, x.id, x.path));
                    process.MoveNext(TransactionFSM.Command.GoToBlockAction);
                    break;
                }
            }
        }
        else if (process.CurrentState == TransactionFSM.State.WaitOnStringFieldSwitch)
        {
            // The helper picks the case from a field of the message and writes the chosen block
            // action. No match is a collection failure, and data is collected only for a matched
            // case.
            if (!SwitchCaseHelper.FindCaseOnStringSwitch(currentBlock.Switch.OnStringField, msg, out blockAction))
            {
                process.MoveNext(TransactionFSM.Command.CollectionFail);
            }
            else
            {
                CollectData(msg, currentBlock.Switch.OnStringField.ReceiveMessage.Reference);
                currentBlock.Switch.OnStringField.ReceiveMessage.VariableDefinition?.ForEach(x => ExtractVariable(msg, x.id, x.path));
                process.MoveNext(TransactionFSM.Command.GoToBlockAction);
            }
        }
        else if (process.CurrentState == TransactionFSM.State.WaitOnBooleanFieldSwitch)
        {
            // Same pattern as the string switch, for a boolean field.
            if (!SwitchCaseHelper.FindCaseOnBooleanSwitch(currentBlock.Switch.OnBooleanField, msg, out blockAction))
            {
                process.MoveNext(TransactionFSM.Command.CollectionFail);
            }
            else
            {
                CollectData(msg, currentBlock.Switch.OnBooleanField.ReceiveMessage.Reference);
                currentBlock.Switch.OnBooleanField.ReceiveMessage.VariableDefinition?.ForEach(x => ExtractVariable(msg, x.id, x.path));
                process.MoveNext(TransactionFSM.Command.GoToBlockAction);
            }
        }
        else if (process.CurrentState == TransactionFSM.State.WaitOnNumericFieldSwitch)
        {
            // Same pattern again, for a numeric field.
            if (!SwitchCaseHelper.FindCaseOnNumericSwitch(currentBlock.Switch.OnNumericField, msg, out blockAction))
            {
                process.MoveNext(TransactionFSM.Command.CollectionFail);
            }
            else
            {
                CollectData(msg, currentBlock.Switch.OnNumericField.ReceiveMessage.Reference);
                currentBlock.Switch.OnNumericField.ReceiveMessage.VariableDefinition?.ForEach(x => ExtractVariable(msg, x.id, x.path));
                process.MoveNext(TransactionFSM.Command.GoToBlockAction);
            }
        }

        //respond to events
        Advance();
    }

    /// <summary>
    /// Iterates through transaction state transitions until awaiting input (receive message or timeout)
    /// </summary>
    private void Advance()
    {
        // The do-while runs at least one step, even in a wait state. StepAdvance has no branch for
        // wait states, so that step changes nothing.
        do
        {
            StepAdvance();
        } while (process.CurrentState != TransactionFSM.State.WaitOnReceive &&
                 process.CurrentState != TransactionFSM.State.WaitOnMessageTypeSwitch &&
                 process.CurrentState != TransactionFSM.State.WaitOnStringFieldSwitch &&
                 process.CurrentState != TransactionFSM.State.WaitOnBooleanFieldSwitch &&
                 process.CurrentState != TransactionFSM.State.WaitOnNumericFieldSwitch &&
                 process.CurrentState != TransactionFSM.State.WaitOnPeriodicInterval &&
                 process.CurrentState != TransactionFSM.State.End);
    }

    /// <summary>
    /// Handles adding data from the received message to the DeviceStateData Dictionary
    /// </summary>
    /// <param name="baseMsg">Message modelled on the received message</param>
    /// <param name="receivedMsg">Message containing collection specifications</param>
    private void CollectData(BasePAMessage baseMsg, MessageCollection receivedMsg)
    {
        // Maps each segment id to its reference name across the whole collection tree.
        var segmentsToReference = new Dictionary<string, string>();
        SearchMessageCollectionForReference(receivedMsg, segmentsToReference);

        // Renamed segments are written back into the message data, so the handlers below and
        // UpdateState see the referenced names.
        baseMsg.Data = ModifyJsonToMatchSegmentsReference((JsonObject)baseMsg.Data, segmentsToReference);

        // Any accepted reply releases the load this transaction placed on cluster adapters.
        DecrementPAWeightsFromPreviouslySentMessages();

        // Special message ids are matched case-insensitively. Each is forwarded as its own
        // management-server message and skips the state handling below.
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

        // A disconnect carrying a device id only raises the response priority and drops that
        // device from the shared new-device cache; its data is not merged.
        if (baseMsg.MessageId.Equals("Disconnected", StringComparison.InvariantCultureIgnoreCase) &&
            !string.IsNullOrWhiteSpace(baseMsg.DeviceId))
        {
            response.Priority = Priorities.High;
            if (TransactionHandler.Instance.NewDeviceInternalInfoMapping.TryRemove(baseMsg.DeviceId, out _))
            {
                Log.Information("Removed cached info for disconnected device {BaseMsgDeviceId} from the TE cache",
                    baseMsg.DeviceId);
            }

            return;
        }

        if (baseMsg.MessageId.Equals("RemoteControlResponse", StringComparison.InvariantCultureIgnoreCase))
        {
            ProcessRemoteControlResponseMessage(baseMsg);
            return;
        }

        // The collection is forwarded as a data file, instead of being merged into state, if any
        // direct child object has a datafile segment.
        var dataFileMessage = receivedMsg.Object.Any(x => x.Segment.Any(y => y.type == PropertyType.datafile));
        if (dataFileMessage)
        {
            CollectDataFile(baseMsg);
        }
        else if (profile != null)
        {
            var jsonObjectData = (JsonObject)baseMsg.Data;
            receivedMsg.UpdateState(profile, state, jsonObjectData);
        }
        else
        {
            // Without a profile, the payload under Resource becomes the response message text, or
            // null when it is absent.
            protocolAdapterMsg = baseMsg.Data?[ResourceId]?.ToString();
        }
    }

    /// <summary>
    /// Copies the value at a JSON path into variables. A later extraction for the same id
    /// overwrites the earlier one, and a missing path is only logged.
    /// </summary>
    private void ExtractVariable(BasePAMessage baseMsg, string id, string path)
    {
        var keyValuePairs = (JsonObject)baseMsg.Data;

        if (!JsonHelper.TryGetTokenValue(path, keyValuePairs, out var value))
        {
            Log.Error("Variable extraction failed for variable:{Id} in msg:{BaseMsgMessageId}", id, baseMsg.MessageId);
            return;
        }

        variables[id] = value;
    }

    /// <summary>
    /// Writes a recorded variable into an outgoing message. An unrecorded id or a failed assignment
    /// is logged, and sending goes on.
    /// </summary>
    private void InsertVariable(JsonObject msg, string msgId, string id, string path)
    {
        if (!variables.TryGetValue(id, out var value) ||
            !JsonHelper.TryAssignTokenValue(path, msg, value))
        {
            Log.Error("Variable insertion: Variable:{Id} has not been recorded for msg:{MsgId}", id, msgId);
        }
    }

    /// <summary>
    /// Timer callback for the periodic interval. It runs through RunTransitions and acts only if
    /// the transaction is still waiting for that interval.
    /// </summary>
    private void PeriodExpired(object timerStateObj)
    {
        RunTransitions((() =>
        {
            if (process.CurrentState == TransactionFSM.State.WaitOnPeriodicInterval)
            {
                Log.Error(
                    "Transaction has expired. Dropping trid:{TransactionInfoRequestId} did:{TransactionInfoDeviceId} opid:{TransactionInfoOperationId}",
                    transactionInfo?.RequestId, transactionInfo?.DeviceId, transactionInfo?.OperationId);
                process.MoveNext(TransactionFSM.Command.PeriodTimeOut);
                Advance();
            }
        }));
    }

    /// <summary>
    /// Builds a NewDevices message from the Devices array, drops devices whose cached cluster info
    /// already matches, and forwards the rest at high priority. Any exception is logged and nothing
    /// is sent.
    /// </summary>
    private void ProcessNewDevicesMessage(BasePAMessage msg)
    {
        try
        {
            var newDevices = new NewDevices();
            var devices = (msg.Data as JsonObject)?["Devices"];
            var conStatusNode = (msg.Data as JsonObject)?["cse"];
            // The status defaults to the zero enum value when the cse key is absent.
            var conStatusEvent = (ConnectionStatusEvent)0;
            if (conStatusNode != null)
            {
                conStatusEvent = (ConnectionStatusEvent)conStatusNode.GetValue<uint>();
            }

            if (devices == null)
            {
                Log.Error("Invalid format for New Devices message");
                return;
            }

            var discoveredDeviceList = JsonSerializer.Deserialize<List<DiscoveredDevice>>(devices.ToJsonString(), jsonSerializerOptions);
            foreach (var device in discoveredDeviceList)
            {
                // Devices whose api type has no device profile are logged and left out.
                AddToNewDevicesList(device, newDevices, conStatusEvent);
            }

            if (newDevices.Devices.Count > 0)
            {
                // Every entry carries this transaction's adapter id, so the first device's id
                // stands for all of them.
                var physicalPaId = newDevices.Devices[0].ProtocolAdapterInternalId;
                // Filtering happens only when the adapter belongs to a cluster; otherwise all
                // devices are sent.
                if (TEAvailableMSServices.PAClusterManager.
                    TryGetClusterProtocolAdapterIdFromPhysicalProtocolAdapterId(physicalPaId,
                            out var clusterPaId))
                {
                    // The connection status on the cached row could be 'unknown' in corner cases, which would
                    // cause us to falsely think that we've already passed this message along to MS. Therefore,
                    // we ignore the connection status and only (mostly) check the PA and device internal IDs.
                    var notFilteredNewDevices = GetNewDevicesNotMatchingCurrentDeviceInternalInfoForCluster(newDevices, clusterPaId);
                    var notFilteredNewDeviceCount = notFilteredNewDevices.Devices.Count;
                    if (notFilteredNewDeviceCount == 0)
                    {
                        Log.Debug(
                            "Devices in new device message from protocol adapter {ProtocolAdapterInternalId} already match all internal info, skipping",
                            physicalPaId);
                        return;
                    }

                    if (notFilteredNewDeviceCount != newDevices.Devices.Count)
                    {
                        Log.Debug(
                            "Filtered device count in new device message from protocol adapter {ProtocolAdapterInternalId} from {DevicesCount} to {NumNewDevicesNotMatching}",
                            physicalPaId, newDevices.Devices.Count, notFilteredNewDeviceCount);
                    }

                    newDevices = notFilteredNewDevices;
                }

                var newDevicesMsg = new IncomingManagementServerMessage(Priorities.High);
                newDevicesMsg.NewDevices = newDevices;
                sendOutgoingMessage(newDevicesMsg);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to process incoming new devices");
        }
    }

    /// <summary>
    /// Returns the devices whose cached internal info differs or is absent; a null or empty input
    /// gives an empty list. Checking each device also writes its current info into the cache.
    /// </summary>
    private static NewDevices GetNewDevicesNotMatchingCurrentDeviceInternalInfoForCluster(NewDevices allNewDevices, string clusterProtocolAdapterInternalId)
    {
        var allNewDevicesNotMatching = new NewDevices();

        if (allNewDevices == null || allNewDevices.Devices.Count == 0)
        {
            return allNewDevicesNotMatching;
        }

        // The protocol id and instance address are read from the first device. AddToNewDevicesList
        // fills them for every device from the same transactionInfo.
        var protocolInternalId = allNewDevices.Devices[0].ProtocolInternalId;
        var protocolInstanceAddress = allNewDevices.Devices[0].ProtocolInstanceAddress;
        foreach (var newDevice in allNewDevices.Devices)
        {
            if (!SingleNewDeviceMatchesAllExistingInternalInfo(newDevice, protocolInternalId, protocolInstanceAddress, clusterProtocolAdapterInternalId))
            {
                allNewDevicesNotMatching.Devices.Add(newDevice);
            }
        }

        return allNewDevicesNotMatching;
    }

    /// <summary>
    /// Upserts the device's info into the shared cache and reports whether an equal entry was
    /// already there. A new key leaves the flag false; an existing key sets it from the tuple
    /// comparison.
    /// </summary>
    private static bool SingleNewDeviceMatchesAllExistingInternalInfo(NewDevice newDevice,
        string protocolInternalId, string protocolInstanceAddress, string protocolAdapterInternalId)
    {
        var deviceInternalId = newDevice.DeviceInternalId;
        var deviceProfileInternalId = newDevice.DeviceProfileInternalId;

        var internalInfo = (deviceProfileInternalId,
            protocolInternalId,
            protocolInstanceAddress,
            protocolAdapterInternalId
        );
        var matchingInternalInfoExists = false;

        Log.Information(
            "Updating cached info for connected, clustered device {DeviceInternalId} in the TE cache",
            deviceInternalId);
        TransactionHandler.Instance.NewDeviceInternalInfoMapping.AddOrUpdate(deviceInternalId,
            internalInfo,
            (_, existingInternalInfo) =>
            {
                // Value tuple equality compares all four strings element by element. Example: the
                // same profile, protocol and instance with a different cluster adapter counts as
                // changed and replaces the entry.
                if (internalInfo == existingInternalInfo)
                {
                    matchingInternalInfoExists = true;
                    return existingInternalInfo;
                }

                matchingInternalInfoExists = false;
                return internalInfo;
            }
        );

        return matchingInternalInfoExists;
    }

    /// <summary>
    /// Adds one discovered device when the protocol knows its api type. The adapter, protocol and
    /// instance identifiers come from this transaction, not from the device.
    /// </summary>
    private void AddToNewDevicesList(DiscoveredDevice device, NewDevices newDevices, ConnectionStatusEvent connectionStatusEvent)
    {
        if (protocol.TryGetDeviceProfileByApiTypeId(device.Type, out var deviceProfile))
        {
            newDevices.Devices.Add(new NewDevice
            {
                ProtocolAdapterInternalId = transactionInfo.ProtocolAdapterId,
                ProtocolInternalId = transactionInfo.Protocold,
                ProtocolInstanceAddress = transactionInfo.ProtocolInstanceId,
                DeviceInternalId = device.Id,
                DeviceProfileInternalId = deviceProfile.Id,
                ApiTypeId = device.Type,
                ConnectionStatusEvent = connectionStatusEvent,
                ApiDeviceId = device.ApiDeviceId
            });
        }
        else
        {
            Log.Error("Failed to add device: {DeviceId} with api type id: {DeviceType}", device.Id, device.Type);
        }
    }

    /// <summary>
    /// Forwards the raw Resource payload as API registration settings; a missing payload gives null
    /// settings.
    /// </summary>
    private void ProcessApiRegisteredMessage(BasePAMessage msg)
    {
        var outgoing = new IncomingManagementServerMessage(Priorities.High);
        var apiSettingsString = msg.Data?[ResourceId]?.ToString();
        var apiRegistered = new ApiRegistered
        {
            ProtocolAdapterInternalId = msg.ProtocolAdapterId,
            ProtocolInternalId = msg.ProtocolId,
            ProtocolInstanceAddress = msg.ProtocolInstanceId,
            RegisterAPISettingsJson = apiSettingsString
        };
        outgoing.ApiRegistered = apiRegistered;
        sendOutgoingMessage(outgoing);
    }

    /// <summary>
    /// Deserializes the Resource payload into a custom alert message and forwards it at high
    /// priority.
    /// </summary>
    private void ProcessPaCustomAlertMessage(BasePAMessage msg)
    {
        var outgoing = new IncomingManagementServerMessage(Priorities.High);
        var paCustomAlert = new PACustomAlert
        {
            ProtocolAdapterInternalId = msg.ProtocolAdapterId,
            ProtocolInternalId = msg.ProtocolId,
            ProtocolInstanceAddress = msg.ProtocolInstanceId,
            Message = msg.Data[ResourceId]?.Deserialize<PACustomAlertMessage>(jsonSerializerOptions),
        };
        outgoing.PACustomAlert = paCustomAlert;
        sendOutgoingMessage(outgoing);
    }

    /// <summary>
    /// Forwards the Resource node unchanged as the adapter's health check state, tagged with the
    /// request id.
    /// </summary>
    private void ProcessHealthCheckStateMessage(BasePAMessage msg)
    {
        var outgoing = new IncomingManagementServerMessage(Priorities.High);
        var healthCheckData = new ProtocolAdapterHealthCheckState
        {
            RequestId = msg.RequestId,
            ProtocolAdapterInternalId = msg.ProtocolAdapterId,
            HealthCheckStateResponse = msg.Data[ResourceId]
        };

        outgoing.ProtocolAdapterHealthCheckState = healthCheckData;
        sendOutgoingMessage(outgoing);
    }

    /// <summary>
    /// Same shape as the health check handler, for a remote control response.
    /// </summary>
    private void ProcessRemoteControlResponseMessage(BasePAMessage msg)
    {
        var outgoing = new IncomingManagementServerMessage(Priorities.High);
        var remoteControlResponseData = new ProtocolAdapterRemoteControlResponse
        {
            RequestId = msg.RequestId,
            ProtocolAdapterInternalId = msg.ProtocolAdapterId,
            RemoteControlResponseResource = msg.Data[ResourceId]
        };

        outgoing.ProtocolAdapterRemoteControlResponse = remoteControlResponseData;
        sendOutgoingMessage(outgoing);
    }

    /// <summary>
    /// Sends the data file together with the current response. A null deserialization result is
    /// logged and nothing is sent.
    /// </summary>
    private void CollectDataFile(BasePAMessage msg)
    {
        var dataFileType = JsonSerializer.Deserialize<DataFileType>(msg.Data[ResourceId]);
        if (dataFileType is null)
        {
            Log.Error("Received empty datafile response from a protocol adapter: {MsgProtocolAdapterId}", msg.ProtocolAdapterId);
            return;
        }

        // Use the default values specified in the action. If we had a way to override action input in the data 
        // file messages flow from the MS->TE->PA->TE, we could do that here. We don't have that functionality for
        // now, so we only use the first value of each input.
        var requestInputs = new Dictionary<string, string>();
        if (action is not null)
        {
            // Each input maps to its first default value, or to null when it has none.
            requestInputs = action.Inputs.ToDictionary(x => x.Key, x => x.Value.Values.Value.FirstOrDefault());
        }

        var actionTrackingInfo = transactionInfo.ActionTrackingInfo;
        // The current response object is attached, so it carries whatever fields have been set so
        // far in this run.
        var outgoing = new IncomingManagementServerMessage
        {
            ActionResponse = response,
            DataFileMessage = new DataFileMessage
            {
                DataFile = dataFileType,
                DeviceInternalId = msg.DeviceId,
                ProtocolAdapterInternalId = msg.ProtocolAdapterId,
                RequestId = msg.RequestId,
                RequestInputs = requestInputs,
                RuleId = actionTrackingInfo?.RuleId,
                UserId = actionTrackingInfo?.UserId,
            }
        };
        sendOutgoingMessage(outgoing);
    }

    /// <summary>
    /// Sends Message specified by message id
    /// </summary>
    /// <param name="send">Spec for what to send</param>
    /// <returns>Success of message send</returns>
    private bool SendMessage(SendMessage send)
    {
        // Direct sends need the named adapter to be connected up front. Clustered sends defer this
        // check to SendMessageToPA, which tries each candidate adapter.
        if (!transactionInfo.UseClusterLoadBalancing)
        {
            if (!PAManager.GetHandler(transactionInfo.ProtocolAdapterId, out var handler) || !handler.Connected)
            {
                Log.Warning("Protocol adapter:{TransactionInfoProtocolAdapterId} is disconnected.", transactionInfo.ProtocolAdapterId);
                errorCode = ErrorCodes.NoProtocolAdapterAvailableToProcessTheRequest;
                response.ConnectionStatusEvent = ConnectionStatusEvent.PaDisconnected;
                return false;
            }
        }

        var token = new JsonObject();
        // Builds the body from the protocol's message template; a missing template fails the send
        // with InternalError.
        if (protocol != null)
        {
            if (!protocol.JsonMessageFactory.TryGetMessageCopy(send.id, out token))
            {
                Log.Error("Failed to find json message for id:{SendId}", send.id);
                errorCode = ErrorCodes.InternalError;
                return false;
            }
        }
        else
        {
            //use default place holder body if there is no protocol specified
            var hasDefaultProtocol = ProtocolManager.GetProtocol("E8275217-F953-4635-87CB-6C941BB220AE", out var defaultProtocol);
            if (hasDefaultProtocol)
            {
                if (defaultProtocol.JsonMessageFactory.TryGetMessageCopy(send.id, out var defaultToken)) token = defaultToken;
            }
        }

        // Action-driven assignments go in first, then recorded variables are inserted at their
        // paths.
        AssignmentApplication.ApplyAssignments(send, token, action);

        send.VariableReference?.ForEach(x => InsertVariable(token, send.id, x.variableId, x.path));

        // A batch transaction with no device stack reports success without sending anything, so
        // the state machine moves on.
        if (transactionInfo.IsBatchTransaction && transactionInfo.TransactionStack is null)
        {
            return true;
        }

        // Large batches are split into slices. Smaller ones fall through and go out as one message
        // carrying all ids.
        if (transactionInfo.IsBatchTransaction && MessageExceedsSingleBatchSize())
        {
            return SendBatchedMessages(send, token);
        }

        var numDevicesInMessage = 0;
        var obj = AssembleMessageObjectWithoutDeviceAndRequestIds(send, token);
        if (!transactionInfo.IsBatchTransaction)
        {
            // trid is always an array, even for a single request id, matching the batched form.
            obj.Add("trid", JsonSerializer.SerializeToNode(new List<uint> { transactionInfo.RequestId }));
            if (!string.IsNullOrEmpty(transactionInfo.DeviceId))
            {
                obj.Add("did", transactionInfo.DeviceId);
                // A single-device message counts as weight 1; a message with no device id adds no
                // weight.
                numDevicesInMessage = 1;
            }
        }
        else
        {
            AddDeviceAndRequestIdsToMessageObject(obj, transactionInfo.TransactionStack);
            // The weight of a batch is the number of devices in the stack.
            numDevicesInMessage = transactionInfo.TransactionStack.Length;
        }

        return SendMessageToPA(obj, numDevicesInMessage);
    }

    /// <summary>
    /// Sends the stack in consecutive slices until every entry is sent. The first failed slice
    /// stops the loop and returns false, and the earlier slices stay sent.
    /// </summary>
    private bool SendBatchedMessages(SendMessage send, JsonNode bodyToken)
    {
        var skip = 0;
        while (skip < transactionInfo.TransactionStack.Length)
        {
            var batchedDeviceAndRequestIds = GetBatchedDeviceAndRequestIds(skip);
            // skip advances by the slice size. GetBatchedDeviceAndRequestIds always takes at least
            // one entry, so the loop ends.
            skip += batchedDeviceAndRequestIds.Count;
            var obj = AssembleMessageObjectWithoutDeviceAndRequestIds(send, bodyToken);
            AddDeviceAndRequestIdsToMessageObject(obj, batchedDeviceAndRequestIds);
            if (!SendMessageToPA(obj: obj, batchedDeviceAndRequestIds.Count))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Takes entries from skip onward while the estimated size stays within
    /// BatchSizeForDeviceAndRequestIds and the count within BatchDeviceCountLimit. Example: an
    /// estimated id length of 10 and 36-character device ids cost 46 each. The size limit would
    /// allow 356 entries, but the 101st entry pushes the count past 100, so the slice ends at 100.
    /// </summary>
    private IList<(uint RequestId, string DeviceId)> GetBatchedDeviceAndRequestIds(int skip)
    {
        var deviceAndRequestIds = transactionInfo.TransactionStack;
        var currentSum = 0;
        var currentDeviceCount = 0;
        var haveTakenAtLeastOne = false;
        var largestRequestIdLength = GetLargestRequestIdLength();

        var idsToPullFromCache = deviceAndRequestIds.Skip(skip).TakeWhile(x =>
        {
            // The counters are updated before the check, so the entry that breaks a limit is the
            // one excluded. The first entry is always taken, even if it alone exceeds the size.
            currentSum += (largestRequestIdLength + x.DeviceId.Length);
            currentDeviceCount++;
            if (haveTakenAtLeastOne && (currentSum > BatchSizeForDeviceAndRequestIds || currentDeviceCount > BatchDeviceCountLimit))
            {
                return false;
            }

            if (!haveTakenAtLeastOne)
            {
                haveTakenAtLeastOne = true;
            }

            return true;
        });

        // ToList materializes the lazy TakeWhile once; enumerating it again would rerun the
        // closure with counters already advanced.
        return idsToPullFromCache.ToList();
    }

    /// <summary>
    /// True when the stack has more than 100 entries or the estimated total exceeds 16,384. It uses
    /// the same per-entry estimate as the slicing.
    /// </summary>
    private bool MessageExceedsSingleBatchSize()
    {
        if (transactionInfo.TransactionStack.Length > BatchDeviceCountLimit)
        {
            return true;
        }

        var largestRequestIdLength = GetLargestRequestIdLength();
        var sum = transactionInfo.TransactionStack.Sum(x => largestRequestIdLength + x.DeviceId.Length);

        return sum > BatchSizeForDeviceAndRequestIds;
    }

    /// <summary>
    /// Estimates the digit count of any request id in the stack from its first and last entries.
    /// Example: first 999 and last 1005 give 3 &lt; 4, so the estimate is 10, the digit count of
    /// int.MaxValue. First 1000 and last 1005 give 4.
    /// </summary>
    private int GetLargestRequestIdLength()
    {
        int smallestLength = transactionInfo.TransactionStack.FirstOrDefault().RequestId.ToString().Length;
        int largestLength = transactionInfo.TransactionStack.LastOrDefault().RequestId.ToString().Length;
        if (smallestLength < largestLength)
        {
            // Overestimate the number of digits to be safe
            return int.MaxValue.ToString().Length;
        }
        else
        {
            return smallestLength;
        }
    }

    /// <summary>
    /// Builds the header shared by single and batched messages; the caller adds trid and did.
    /// </summary>
    private JsonObject AssembleMessageObjectWithoutDeviceAndRequestIds(SendMessage send, JsonNode bodyToken)
    {
        var obj = new JsonObject();
        // t is the send time in Unix milliseconds, and muid is a fresh id per message, so each
        // batch slice gets its own.
        obj.Add("t", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        obj.Add("muid", Guid.NewGuid().ToString());
        obj.Add("mid", send.id);
        obj.Add("dpid", transactionInfo.DeviceProfileApiId);
        obj.Add("pid", protocol?.Id?.ToUpper());
        obj.Add("rid", transactionInfo.ProtocolInstanceId);
        // A switch-level timeout in the current block replaces the stored expiry with now plus
        // that many milliseconds. This updates transactionInfo, so later messages reuse the new
        // expiry.
        if (currentBlock.Switch != null && currentBlock.Switch.TryGetTimeout(out var switchLevelTimeout))
        {
            transactionInfo.UnixTransactionExpirtyTime =
                DateTimeOffset.Now.ToUnixTimeMilliseconds() + switchLevelTimeout;
        }

        obj.Add("uet", transactionInfo.UnixTransactionExpirtyTime);
        // Empty children are stripped from the body before it is attached.
        obj.Add("body", bodyToken.RemoveEmptyChildren());
        if (!string.IsNullOrEmpty(transactionInfo?.OperationId))
        {
            obj.Add("opid", transactionInfo.OperationId);
        }

        return obj;
    }

    /// <summary>
    /// trid goes out as a JSON array of numbers and did as one comma-joined string, both in the
    /// same order, so position links each request id to its device.
    /// </summary>
    private void AddDeviceAndRequestIdsToMessageObject(JsonObject obj,
        IList<(uint RequestId, string DeviceId)> batchedDeviceAndRequestIds)
    {
        var requestIds = batchedDeviceAndRequestIds.Select(x => x.RequestId).ToList();
        Log.Debug("All request IDs to be sent in message batch: {Join}", string.Join(',', requestIds));
        obj.Add("trid", JsonSerializer.SerializeToNode(requestIds));
        obj.Add("did", string.Join(",", batchedDeviceAndRequestIds.Select(x => x.DeviceId)));
    }

    /// <summary>
    /// Serializes once, then tries candidate adapters in order until one accepts the message; at
    /// most one adapter receives it.
    /// </summary>
    private bool SendMessageToPA(JsonObject obj, int numDevicesInMessage)
    {
        var messageSent = false;
        var messageToSend  = obj.ToString();
        foreach (var physicalPaToSendMessageTo in GetNextPAToSendMessageTo())
        {
            // An unknown, disconnected or failed adapter is logged, and the next candidate is
            // tried.
            if (!PAManager.GetHandler(physicalPaToSendMessageTo, out var handler) || !handler.Connected
                                             || !PAConnectionManager.GetConnection().SendMessage(physicalPaToSendMessageTo, messageToSend))
            {
                Log.Warning("Failed to send message for to protocol adapter:'{ProtocolAdapterId}' because it's disconnected.", physicalPaToSendMessageTo);
                continue;
            }

            // perform this tracking on a per cluster PA basis
            if (transactionInfo.UseClusterLoadBalancing && numDevicesInMessage > 0)
            {
                // Weight added to a cluster adapter is recorded locally, so that exactly the same
                // amount can be subtracted later. Example: two sends of 100 and 20 devices to one
                // adapter record 120.
                TEAvailableMSServices.PAClusterManager.ModifyPAWeight(physicalPaToSendMessageTo, numDevicesInMessage);
                if (!physicalPaWeights.ContainsKey(physicalPaToSendMessageTo))
                {
                    physicalPaWeights[physicalPaToSendMessageTo] = numDevicesInMessage;
                }
                else
                {
                    physicalPaWeights[physicalPaToSendMessageTo] += numDevicesInMessage;
                }
            }
            
            // Track batch statistics
            if (transactionInfo.IsBatchTransaction)
            {
                // Batch statistics count devices per message sent to each adapter.
                PAStatisticsService.AddBatchCountForMessageToPa(physicalPaToSendMessageTo, numDevicesInMessage);
            }

            messageSent = true;
            break;
        }

        // When every candidate fails, the transaction error becomes
        // NoProtocolAdapterAvailableToProcessTheRequest.
        if (!messageSent)
        {
            errorCode = ErrorCodes.NoProtocolAdapterAvailableToProcessTheRequest;
            if (transactionInfo.UseClusterLoadBalancing)
            {
                Log.Warning("Failed to send message to any protocol adapter in PA cluster {TransactionInfoProtocolAdapterId}", transactionInfo.ProtocolAdapterId);
            }
        }
       
        return messageSent;
    }
    
    private IEnumerable<string> GetNextPAToSendMessageTo()
    {
        // Direct mode yields just the configured adapter; cluster mode takes the candidate
        // sequence from the cluster manager for this cluster id.
        if (!transactionInfo.UseClusterLoadBalancing)
        {
            return new List<string> { transactionInfo.ProtocolAdapterId };
        }

        return TEAvailableMSServices.PAClusterManager.GetNextAvailableLowestWeightPhysicalProtocolAdapter(transactionInfo.ProtocolAdapterId);
    }

    /// <summary>
    /// Reset the PA weights for the next message to send.
    /// </summary>
    private void DecrementPAWeightsFromPreviouslySentMessages()
    {
        // NOTE: This only works for the transactions we use for health checks, which rely exclusively on the direct
        // query execution and direct update execution transactions. If we use other transactions for health checks,
        // we need to ensure that we are able to distinguish the responses from other traffic, or ensure that there
        // is never simultaneous traffic to the PAs in the cluster.
        if (transactionInfo.UseClusterLoadBalancing && physicalPaWeights.Count > 0)
        {
            // Each recorded weight is subtracted once and the map is cleared. After CollectData
            // has run, the later call from SendResponse therefore subtracts nothing more.
            foreach (var (physicalPaId, assignedWeight) in physicalPaWeights)
            {
                TEAvailableMSServices.PAClusterManager.ModifyPAWeight(physicalPaId, -assignedWeight);
            }
            physicalPaWeights.Clear();
        }
    }

    /// <summary>
    /// Send
    /// </summary>
    private void SendResponse()
    {
        // Fills the response from this run's state, releases cluster weights, applies action
        // details and then overrides, resolves priority, and sends it. The overrides are applied
        // after the computed values, so they win.
        response.DeviceState = state;
        response.TimeStamp = DateTimeOffset.UtcNow.ToString("s");
        response.ErrorCode = (uint)errorCode;
        response.Message = protocolAdapterMsg;
        DecrementPAWeightsFromPreviouslySentMessages();

        if (action != null)
        {
            response.IsLongRunning = action.IsLongRunning;
            // The default text uses ActionName as it stands before action.Name is assigned below,
            // that is, the value from ResetTransaction or an earlier step.
            if (response.IsLongRunning || response.IsMetatransactionResponse)
            {
                if (string.IsNullOrEmpty(response.Message))
                {
                    response.Message = $"{response.ActionName} started";
                }
            }

            response.ActionName = action.Name;
        }

        // Each override field is applied only when set, and replaces what this run computed.
        // Example: an override ErrorCode replaces the code taken from errorCode above.
        if (transactionOverrides is not null)
        {
            if (transactionOverrides?.RequestId.HasValue == true)
            {
                response.RequestId = transactionOverrides.RequestId.Value;
            }

            if (transactionOverrides.ActionName is not null)
            {
                response.ActionName = transactionOverrides.ActionName;
            }

            if (!string.IsNullOrEmpty(transactionOverrides.Message))
            {
                response.Message = transactionOverrides.Message;
            }

            if (transactionOverrides.Success.HasValue)
            {
                response.Success = transactionOverrides.Success.Value;
            }

            if (transactionOverrides.IsMetatransactionResponse.HasValue)
            {
                response.IsMetatransactionResponse = transactionOverrides.IsMetatransactionResponse.Value;
            }

            if (transactionOverrides.ErrorCode.HasValue)
            {
                response.ErrorCode = transactionOverrides.ErrorCode.Value;
            }

            if (transactionOverrides.PartialSuccess.HasValue)
            {
                response.PartialSuccess = transactionOverrides.PartialSuccess.Value;
            }

            if (transactionOverrides.BatchTransactionId.HasValue)
            {
                response.BatchTransactionId = transactionOverrides.BatchTransactionId.Value;
            }

            if (transactionOverrides.ActionTrackingInfo is not null)
            {
                response.ActionTrackingInfo = transactionOverrides.ActionTrackingInfo;
            }
        }

        // Priority is resolved after the overrides, so the override priority is used when there is
        // no action.
        SpecifyPriorityForResponse(transactionOverrides?.ActionPriority);

        var outgoing = new IncomingManagementServerMessage();
        outgoing.ActionResponse = response;
        sendOutgoingMessage(outgoing);
    }

    /// <summary>
    /// Performs single transaction transition
    /// </summary>
    private void StepAdvance()
    {
        // Initial step: enters the entry block at its first item.
        if (process.CurrentState == TransactionFSM.State.Init)
        {
            currentBlock = transaction.EntryBlock;
            currentItemIndex = 0;
            process.MoveNext(TransactionFSM.Command.Start);
        }
        else if (process.CurrentState == TransactionFSM.State.NewBlock)
        {
            // An empty block goes straight to its tail handling.
            process.MoveNext(currentBlock.Items.Count > 0 ? TransactionFSM.Command.AvailableBlockItems : TransactionFSM.Command.NoBlockItems);
        }
        else if (process.CurrentState == TransactionFSM.State.FetchNewBlockItem)
        {
            // Send items move to the Send state; any other item is treated as a receive.
            var item = currentBlock.Items[currentItemIndex];
            if (item is SendMessage _)
            {
                process.MoveNext(TransactionFSM.Command.SendBlockItem);
                return;
            }

            // Timeout reset must happen before we wait for the incoming response.
            process.MoveNext(TransactionFSM.Command.ReceiveBlockItem);
            var receiveMessage = (ReceiveMessage)item;

            // Initiation receives wait without a timer, so only a message or Stop ends the wait.
            if (receiveMessage.InitiationReceive)
            {
                return;
            }

            var localTimeout = receiveMessage.timeout;
            timer?.Dispose();

            // Per-item timeouts are milliseconds as text; empty or unparsable text falls back to
            // the default. The timer fires once because its period is Timeout.Infinite.
            if (!string.IsNullOrEmpty(localTimeout) && int.TryParse(localTimeout, out var parsedLocalTimeout))
            {
                timer = new Timer(TimeoutExpired, null, parsedLocalTimeout, Timeout.Infinite);
            }
            else
            {
                timer = new Timer(TimeoutExpired, null, timeoutinMs, Timeout.Infinite);
            }
        }
        else if (process.CurrentState == TransactionFSM.State.CheckBlockTail)
        {
            // With a switch, the first non-null variant, in the order message, string, boolean,
            // numeric, decides the wait state. The message switch keeps its timeout on the switch
            // itself; the field switches keep it on their receive message.
            if (currentBlock.Switch != null)
            {
                var timeout = string.Empty;
                if (currentBlock.Switch.OnMessage != null)
                {
                    process.MoveNext(TransactionFSM.Command.ReceiveMessageTypeSwitchItem);
                    timeout = currentBlock.Switch.OnMessage.timeout;
                }
                else if (currentBlock.Switch.OnStringField != null)
                {
                    process.MoveNext(TransactionFSM.Command.ReceiveStringFieldSwitchItem);
                    timeout = currentBlock.Switch.OnStringField.ReceiveMessage.timeout;
                }
                else if (currentBlock.Switch.OnBooleanField != null)
                {
                    process.MoveNext(TransactionFSM.Command.ReceiveBooleanFieldSwitchItem);
                    timeout = currentBlock.Switch.OnBooleanField.ReceiveMessage.timeout;
                }
                else if (currentBlock.Switch.OnNumericField != null)
                {
                    process.MoveNext(TransactionFSM.Command.ReceiveDecimalFieldSwitchItem);
                    timeout = currentBlock.Switch.OnNumericField.ReceiveMessage.timeout;
                }

                // An initiation switch waits without a timer.
                if (currentBlock.Switch.InitiationSwitch)
                {
                    return;
                }

                timer?.Dispose();
                if (!string.IsNullOrEmpty(timeout) && int.TryParse(timeout, out var localTimeout))
                {
                    timer = new Timer(TimeoutExpired, null, localTimeout, Timeout.Infinite);
                }
                else
                {
                    timer = new Timer(TimeoutExpired, null, timeoutinMs, Timeout.Infinite);
                }
            }
            else
            {
                // Without a switch, the block's own action is taken directly.
                blockAction = currentBlock.BlockAction;
                process.MoveNext(TransactionFSM.Command.GoToBlockAction);
            }
        }
        else if (process.CurrentState == TransactionFSM.State.BlockAction)
        {
            if (blockAction.GoToBlock != null)
            {
                // Jumping to another block marks partial success. The Fail state uses this to end
                // with TransactionSuccess instead of NoRetriesRemaining.
                response.PartialSuccess = true;
                currentBlock = blockAction.GoToBlock.Reference;
                currentItemIndex = 0;
                process.MoveNext(TransactionFSM.Command.GoToNewBlock);
            }
            else
            {
                // A terminate log copies the named variable into the response message; an
                // unrecorded variable leaves the message as it was.
                if (blockAction.Terminate.Log != null &&
                    variables.TryGetValue(blockAction.Terminate.Log.variableId, out var value))
                {
                    protocolAdapterMsg = value;
                }

                if (blockAction.Terminate.success)
                {
                    response.Success = true;
                    process.MoveNext(TransactionFSM.Command.TransactionSuccess);
                }
                else
                {
                    // A failed termination sets ReceivedUnknown when the reported status is
                    // ConnectedUnknown. Otherwise any code numerically below
                    // NoResponseReceivedFromDevice is raised to it, and higher codes are kept.
                    if (response.ConnectionStatusEvent == ConnectionStatusEvent.ConnectedUnknown)
                    {
                        errorCode = ErrorCodes.ReceivedUnknown;
                    }
                    else if ((uint)errorCode < (uint)ErrorCodes.NoResponseReceivedFromDevice)
                    {
                        errorCode = ErrorCodes.NoResponseReceivedFromDevice;
                    }

                    process.MoveNext(TransactionFSM.Command.TransactionError);
                }
            }
        }
        else if (process.CurrentState == TransactionFSM.State.Send)
        {
            // On a failed send, SendMessage or SendMessageToPA has already set errorCode.
            if (SendMessage(currentBlock.Items[currentItemIndex] as SendMessage))
            {
                currentItemIndex++;
                process.MoveNext(currentItemIndex <= currentBlock.Items.Count - 1 ? TransactionFSM.Command.SendSuccessMoreItems : TransactionFSM.Command.SendSuccessNoMoreItems);
            }
            else
            {
                process.MoveNext(TransactionFSM.Command.SendFail);
            }
        }
        else if (process.CurrentState == TransactionFSM.State.Fail)
        {
            // Retries are taken one at a time. With none left, a run that reached another block
            // still ends through TransactionSuccess, but Success stays false.
            if (retryCtr > 0)
            {
                retryCtr--;
                process.MoveNext(TransactionFSM.Command.RetriesRemaining);
            }
            else if (response.PartialSuccess)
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
        else if (process.CurrentState == TransactionFSM.State.Terminate)
        {
            // The response goes out on every pass through Terminate, before the repetition
            // decision.
            SendResponse();

            // Periodic mode: count 0 stops, a positive count is decremented after moving on, and a
            // negative count repeats without limit. Each repeat arms a one-shot timer of period
            // seconds; for example, period 5 gives 5000 ms.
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

                    timer?.Dispose();
                    timer = new Timer(PeriodExpired, null, (int)period * 1000, Timeout.Infinite);
                }
            }
            else
            {
                // Aperiodic mode: a positive count repeats at once and is decremented, while the
                // constructor's -1 leads to NoCountsRemaining.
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
            // Each repetition starts from a fresh response, cleared variables and the entry block.
            ResetTransaction();
            process.MoveNext(TransactionFSM.Command.Start);
        }
        else if (process.CurrentState == TransactionFSM.State.Stop)
        {
            // Stopping cancels any pending timeout or interval and tells the owner to expire this
            // transaction before ending.
            timer?.Dispose();
            timer = null;
            expireTransaction(transactionInfo);
            process.MoveNext(TransactionFSM.Command.EndTransaction);
        }
    }

    /// <summary>
    /// Restores per-run state before the first run and every repeated run. A new ActionResponse is
    /// created, so later steps here no longer change the object already handed to
    /// sendOutgoingMessage.
    /// </summary>
    private void ResetTransaction()
    {
        retryCtr = retries;
        // Response identifiers come from transactionInfo and the definitions. The priority starts
        // from the action and is null when there is no action.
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
        errorCode = ErrorCodes.Success;

        currentBlock = transaction?.EntryBlock;
        currentItemIndex = 0;
        // state collects device values from replies through UpdateState and is attached to the
        // response in SendResponse.
        state = new State();

        variables.Clear();
    }

    /// <summary>
    /// Receive timer callback. It acts only in one of the five receive wait states, so a timer that
    /// fires after the wait has ended does nothing.
    /// </summary>
    private void TimeoutExpired(object timerStateObj)
    {
        RunTransitions((() =>
        {
            if (process.CurrentState == TransactionFSM.State.WaitOnReceive ||
                process.CurrentState == TransactionFSM.State.WaitOnMessageTypeSwitch ||
                process.CurrentState == TransactionFSM.State.WaitOnStringFieldSwitch ||
                process.CurrentState == TransactionFSM.State.WaitOnBooleanFieldSwitch ||
                process.CurrentState == TransactionFSM.State.WaitOnNumericFieldSwitch)
            {
                process.MoveNext(TransactionFSM.Command.ReceiveTimeOut);
                // The code is set before Advance, so the failure path and the response see
                // ReceivedUnknown.
                errorCode = ErrorCodes.ReceivedUnknown;
                Advance();
            }
        }));
    }

    /// <summary>
    /// Renames segments in the reply. For each id whose reference differs, the first match of a
    /// recursive search is copied under the reference name in its parent, and the old key is
    /// removed. Example: {"a":{"x":1}} with x referenced as y becomes {"a":{"y":1}}.
    /// </summary>
    private JsonNode ModifyJsonToMatchSegmentsReference(
        JsonObject data,
        Dictionary<string, string> segmentsToReference)
    {
        foreach (var (segmentName, modifiedSegmentName) in segmentsToReference)
        {
            if (segmentName != modifiedSegmentName)
            {
                var dataAtReference = data.SelectToken($"..{segmentName}");
                var parentOfDataAtReference = dataAtReference?.Parent;
                if (parentOfDataAtReference != null)
                {
                    var segment = parentOfDataAtReference.SelectToken($"..{segmentName}");
                    segment?.Remove();
                    // DeepClone is needed because the found node still belongs to a parent, and a
                    // System.Text.Json node can have only one parent.
                    parentOfDataAtReference[modifiedSegmentName] = dataAtReference!.DeepClone();
                }
            }
        }

        return data;
    }

    /// <summary>
    /// Walks child collections depth-first before the collection's own segments, recording id to
    /// reference for each segment that has a reference. Dictionary.Add throws ArgumentException if
    /// the same segment id appears twice.
    /// </summary>
    private void SearchMessageCollectionForReference(MessageCollection msg,
        Dictionary<string, string> segments)
    {
        if (msg.Object != null && msg.Object.Any())
        {
            foreach (var messageCollection in msg.Object)
            {
                SearchMessageCollectionForReference(messageCollection, segments);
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
    /// This runs through the logic to determine the priority for the ActionResponse that will be sent back to the
    /// server. There are two cases that can arise. The first is that we are processing an action from the server
    /// that came in from the public API endpoint. In this case, the action will have its priority set in the action
    /// object for this transaction. The second is that we are processing a health check message, in which case the
    /// action will be null, and it is expected that the priorityOverride will be specified.
    /// </summary>
    /// <param name="priorityOverride">If there is no action object, than this should be specified to set the response priority</param>
    private void SpecifyPriorityForResponse(Priorities? priorityOverride)
    {
        // With an action, a priority already on the response, such as High from a disconnect, is
        // kept; otherwise the action's priority is used.
        if (action != null)
        {
            if (response.Priority == null)
            {
                response.Priority = action.Priority;
            }
        }
        else
        {
            // Without an action, an explicit override wins, then an existing priority, then Low.
            if (priorityOverride != null)
            {
                response.Priority = priorityOverride;
            }
            else
            {
                var priorityOrDefault = response.Priority ?? Priorities.Low;
                if (response.Priority == null)
                {
                    response.Priority = priorityOrDefault;
                }
            }
        }
    }

    /// <summary>
    /// Prevents running transitions in parallel from multiple threads,
    /// so when for instance timeout and PA response happen at the same time,
    /// they don't get processed in parallel, messing up the state.
    /// </summary>
    /// <param name="transitionsLogic">Process inputs and runs related transactions.</param>
    private void RunTransitions(System.Action transitionsLogic)
    {
        // The long-term lock is held for the whole callback and for the drain of parked messages.
        // The flag is set under the short lock, so TryProcessIncomingMessageOrRememberIt sees the
        // transition as busy and parks messages instead of blocking.
        Monitor.Enter(transitionsLongTermLock);
        try
        {
            lock (stateChangingShortTermLock)
            {
                transitionsInProgress = true;
            }

            transitionsLogic();
            // Messages parked while transitionsLogic ran are processed before the lock is
            // released.
            TriggerMessageProcessingSynchronized();
        }
        finally
        {
            lock (stateChangingShortTermLock)
            {
                transitionsInProgress = false;
                // The long-term lock is released inside the short lock, so a thread checking under
                // the short lock sees the cleared flag and the release together.
                Monitor.Exit(transitionsLongTermLock);
            }
        }
    }

    /// <summary>
    /// Runs the message on the calling thread if no transition is active and the long-term lock is
    /// free; otherwise parks it for the current holder. A null message is ignored.
    /// </summary>
    private void TryProcessIncomingMessageOrRememberIt(BasePAMessage message)
    {
        if (message is null)
        {
            return;
        }

        bool lockAcquired = false;
        try
        {
            lock (stateChangingShortTermLock)
            {
                if (!transitionsInProgress && Monitor.TryEnter(transitionsLongTermLock)) // Ensure no race condition between checking transitionsInProgress and entering the long-term lock
                {
                    lockAcquired = true; // Note, the long-term lock is acquired here, so we can manipulate the transitionsInProgress flag while already holding the lock
                    transitionsInProgress = true;
                }
                else
                {
                    lockAcquired = false;
                    if (delayedIncomingMessage != null)
                    {
                        // Only one message can wait, so the older one is discarded.
                        Log.Error("Existing delayed message is lost, it is replaced by the new one");
                    }

                    delayedIncomingMessage = message;
                    return;
                }
            }

            // Runs the message, then any message parked in the meantime.
            TriggerMessageProcessingSynchronized(message);
        }
        finally
        {
            if (lockAcquired)
            {
                lock (stateChangingShortTermLock)
                {
                    transitionsInProgress = false;
                    Monitor.Exit(transitionsLongTermLock);
                }
            }
        }
    }

    /// <remarks>
    /// May only be called while already holding the long-term lock
    /// </remarks>
    private void TriggerMessageProcessingSynchronized(BasePAMessage messageToProcess = null)
    {
        // Processes the given message, then keeps taking the parked slot under the short lock
        // until it is empty. Messages parked during processing are handled by this same thread.
        do
        {
            if (messageToProcess != null)
            {
                ProcessIncomingMessage(messageToProcess);
            }

            lock (stateChangingShortTermLock)
            {
                messageToProcess = delayedIncomingMessage;
                delayedIncomingMessage = null;
            }
        } while (messageToProcess != null);
    }
}
