/*
 * Sends one device action to many devices through their protocol adapters, and handles the action
 * responses that come back. The send path checks each device, swaps a cluster adapter for the
 * member adapter assigned to the device, and groups devices by adapter and protocol instance. It
 * then batches each group and splits devices by condition-adjusted input values. Messages go to
 * the transaction engine, with disconnected Telnet/SSH devices split into their own flagged
 * message. Init must run first so the response handler is registered. That handler resolves the
 * device, updates fingerprint, state, connection status and rule engine, then delivers the result
 * through the shared action result tracker and sends browser notifications.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Microsoft.FeatureManagement;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Outputs;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.DataCollection;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus;
using Dratavo.Connect.ManagementServer.Services.DeviceFirmware;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.GroupMappings;
using Dratavo.Connect.ManagementServer.Services.Helpers;
using Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Parser;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.TransactionEngine.MessageHandlers;
using Serilog;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions;

/// <summary>
/// Manipulates device actions
/// </summary>
public class DeviceActionFiringService(
    IMessageParser messageParser,
    ICommunicationService communicationService,
    IProtocolAdaptersService protocolAdaptersService,
    IProtocolAdapterAssignedDevicesManagerService protocolAdapterAssignedDevicesManagerService,
    IActionCreationService actionCreationService,
    ICacheManager cacheManager,
    IDeviceTypesInMemoryService deviceTypesInMemoryService,
    IPAClusterManager paClusterManagerService,
    IProfileAndStateParserService profileAndStateParserService,
    IRuleEngineStateManagementService ruleEngineStateManagementService,
    IDevicesService devicesService,
    IDeviceProtocolConnectionService deviceProtocolConnectionService,
    IGroupMappingsService groupMappingsService,
    IDataCollectionService dataCollectionService,
    IBrowserNotificationService browserNotificationService,
    IDevicesDatabaseService devicesDatabaseService,
    IActionResultTracker actionResultTracker,
    IDeviceFirmwareService deviceFirmwareService,
    IProtocolAdapterApiInstanceStatusConsensusService protocolAdapterApiInstanceStatusConsensusService,
    ISemanticEngineService semanticEngineService,
    IConditionEvaluator conditionEvaluator,
    IFeatureManagerSnapshot featureManagerSnapshot) : IDeviceActionFiringService, IDisposable
{
    /// <summary>
    /// One logger for every instance, tagged with this class through reflection on the static
    /// initializer's declaring type.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Action ID checked against response.ActionId. A successful or partially successful response
    /// with this ID and no state properties ends processing before any state, data collection or
    /// rule engine update.
    /// </summary>
    private const string DisconnectedNotificationId = "DisconnectedNotification";

    private IConditionEvaluator ConditionEvaluator { get; } = conditionEvaluator;
    private IMessageParser MessageParser { get; } = messageParser;
    private ICommunicationService CommunicationService { get; } = communicationService;
    private IProtocolAdaptersService ProtocolAdaptersService { get; } = protocolAdaptersService;
    private IProtocolAdapterAssignedDevicesManagerService ProtocolAdapterAssignedDevicesManagerService { get; } = protocolAdapterAssignedDevicesManagerService;
    private IActionCreationService ActionCreationService { get; } = actionCreationService;
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; } = deviceTypesInMemoryService;
    private ICacheManager CacheManager { get; } = cacheManager;
    private IPAClusterManager PaClusterManagerService { get; } = paClusterManagerService;
    private IProfileAndStateParserService ProfileAndStateParserService { get; } = profileAndStateParserService;
    private IRuleEngineStateManagementService RuleEngineStateManagementService { get; } = ruleEngineStateManagementService;
    private IDevicesService DevicesService { get; } = devicesService;
    /// <summary>
    /// Unlike the other dependencies, this one is assigned by Init rather than by the constructor,
    /// so it stays null until Init runs.
    /// </summary>
    private IDevicePingActionInMemoryService DevicePingActionInMemoryService { get; set; }
    private IGroupMappingsService GroupMappingsService { get; } = groupMappingsService;
    private IDataCollectionService DataCollectionService { get; } = dataCollectionService;
    private IBrowserNotificationService BrowserNotificationService { get; } = browserNotificationService;
    private IDevicesDatabaseService DevicesDatabaseService { get; } = devicesDatabaseService;
    private IActionResultTracker ActionResultTracker { get; } = actionResultTracker;
    private IDeviceFirmwareService DeviceFirmwareService { get; } = deviceFirmwareService;
    private IProtocolAdapterApiInstanceStatusConsensusService ProtocolAdapterApiInstanceStatusConsensusService { get; } = protocolAdapterApiInstanceStatusConsensusService;
    private IDeviceProtocolConnectionService DeviceProtocolConnectionService { get; } = deviceProtocolConnectionService;
    private ISemanticEngineService SemanticEngineService { get; } = semanticEngineService;
    private IFeatureManagerSnapshot FeatureManagerSnapshot { get; } = featureManagerSnapshot;

    /// <summary>
    /// Must be called before any action response can reach ProcessDeviceActionResponseHandlerAsync,
    /// because the handler is registered here and nowhere else in this class. Dispose removes the
    /// same handler, so Init and Dispose are meant to be paired.
    /// </summary>
    public void Init(IDevicePingActionInMemoryService devicePingActionInMemoryService)
    {
        DevicePingActionInMemoryService = devicePingActionInMemoryService;
        // From here on, every action response the communication service raises is routed to
        // ProcessDeviceActionResponseHandlerAsync together with a database context.
        CommunicationService.RegisterDeviceActionResponseEventAsyncListener(ProcessDeviceActionResponseHandlerAsync);
    }

    public void Dispose()
    {
        // Unregisters the handler that Init registered. After this, responses for actions still in
        // flight are no longer processed by this instance.
        CommunicationService.UnRegisterDeviceActionResponseEventAsyncListener(ProcessDeviceActionResponseHandlerAsync);
    }

    /// <summary>
    /// Every requested device ends with either a message sent or a failure result. The failures
    /// are: devices that fail validation, devices that fail cluster assignment, devices that fail
    /// the support check, and, through the finally block, any device the tracker still holds as not
    /// processed. Failures are gathered first and reported together before any message is built.
    /// </summary>
    public async Task SendDeviceActionToPAAsync(
        Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action,
        ActionResultCallback callback,
        IEnumerable<int> deviceIds,
        RuleRunCtxOptional ruleCtx,
        bool collectData,
        bool sendBrowserNotification = false,
        bool isFingerprintAction = false)
    {
        // The tracker starts with all requested IDs as not processed. IDs are forgotten when a
        // failure callback is delivered for them, when they are moved into a disconnected-device
        // message, or when their message is handed to the transaction engine. Whatever remains
        // gets the generic failure in the finally block.
        var idTracker = ActionResultTracker.GetTracker(deviceIds);
        try
        {
            // Computed once from the action and later added as the DataCollectionInstallable flag
            // on the tracking info of every message.
            var installableDataCollection = action.ActionSemanticType == ActionSemanticType.ProduceInstallableDataFile;
            // Devices are grouped by an identical ErrorKey, meaning the same message, names,
            // notification choice and user. Each distinct error therefore yields one log line and
            // at most one browser notification listing all its devices.
            var failures = new Dictionary<ErrorKey, List<IDevice>>();
            // The key uses the adapter ID after cluster resolution. Devices of one cluster spread
            // over several member adapters therefore land in separate groups and separate
            // messages.
            var devicesGroupedByPaAndInstance = new Dictionary<(int PaId, int InstanceId), List<(IDevice device, StateLite state)>>();

            foreach (var id in deviceIds)
            {
                var device = CacheManager.GetCacheManagerDevice().GetDeviceById(id);
                var deviceType = DeviceTypesInMemoryService.FindById(device.DeviceTypeId);
                var protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterById(device.ProtocolAdapterId);
                var protocolInstance = ProtocolAdaptersService.GetProtocolInstanceById(device.ProtocolInstanceId);
                var protocol = ProtocolAdaptersService.GetProtocolById(device.ProtocolId);
                string errMsg = null;
                // The checks run in order and the first failing one sets the message. For example,
                // a device with no adapter ID and an unknown device type is reported only as
                // "Gateway not available".
                if (!device.ProtocolAdapterId.HasValue || !device.ProtocolInstanceId.HasValue)
                {
                    errMsg = "Unable to send action: Gateway not available";
                }
                else if (deviceType == null)
                {
                    errMsg = $"Unable to send action: Device type with ID {device.DeviceTypeId} does not exist";
                }
                else if (protocolAdapter == null)
                {
                    errMsg = $"Unable to send action: Protocol adapter with ID {device.ProtocolAdapterId} does not exist";
                }
                else if (await FeatureManagerSnapshot.IsEnabledAsync("DirectPrint") && protocolAdapter.Purpose != ProtocolAdapterPurpose.DeviceManagement)
                {
                    // This check applies only while the DirectPrint feature flag is enabled. Then
                    // any adapter whose purpose is not DeviceManagement is rejected.
                    errMsg = $"Unable to send action: Protocol adapter with ID {device.ProtocolAdapterId} does not accept device actions because its purpose is {protocolAdapter.Purpose}";
                }
                else if (protocolInstance == null)
                {
                    errMsg = $"Unable to send action: Protocol instance with ID {device.ProtocolInstanceId} does not exist";
                }
                else if (protocol == null)
                {
                    errMsg = $"Unable to send action: Protocol definition with ID {device.ProtocolId} does not exist";
                }

                if (errMsg != null)
                {
                    // A browser notification is requested only when no rule ID is present, which
                    // means a user-initiated send. Null-conditional names allow for the lookups
                    // that failed.
                    RecordFailure(failures, device, errMsg,
                        deviceType?.Name, protocolAdapter?.Name, protocol?.Name, protocolInstance?.Name,
                        sendBrowserNotification: !ruleCtx.RuleId.HasValue, ruleCtx.UserId);
                    continue;
                }
                // Starts as the device's own adapter ID. For a cluster adapter that uses assigned
                // devices it is replaced by the member adapter picked below, and that ID becomes
                // the grouping key and the target of the messages.
                var id1 = protocolAdapter.Id;

                // If the PA is a cluster, assign the device to a protocol adapter and use that PA instead of the cluster PA
                if (protocolAdapter.IsCluster() && protocolAdapter.UsesAssignedDevices())
                {
                    // Returns a tuple. When deviceConfigured is false, the device is recorded as a
                    // failure and skipped. Otherwise protocolAdapterId names the member adapter to
                    // use.
                    var updatedPaId = await ProtocolAdapterAssignedDevicesManagerService.TryGetProtocolAdapterAssignedToDeviceAsync(id1, protocolAdapter.ComponentType, protocol.InternalId, protocolInstance.Address, device.InternalId, true).ConfigureAwait(false);
                    if (!updatedPaId.deviceConfigured)
                    {
                        errMsg = $"Failed to assign device to a protocol adapter; it will not receive the action " + action.Name;
                        RecordFailure(failures, device, errMsg,
                            deviceType.Name, protocolAdapter.Name, protocol.Name, protocolInstance.Name,
                            sendBrowserNotification: !ruleCtx.RuleId.HasValue, ruleCtx.UserId);
                        continue;
                    }

                    id1 = updatedPaId.protocolAdapterId;
                }

                // The state is read once per device and reused twice: for the support check and,
                // through batchStates, for condition evaluation in NormalizeAction. It may be
                // null, in which case null properties are passed on.
                var state = ProfileAndStateParserService.GetStateLite(device.Id);

                // Rejects actions the semantic engine reports as unsupported for this device type,
                // protocol and current state properties.
                if (!SemanticEngineService.CanActionBeRunForDevice(action, state?.Properties, deviceType.InternalId, protocol.InternalId))
                {
                    errMsg = $"Unable to run action {action.Name}: The action is not supported on the device's active protocol {protocol.Name}, device type {deviceType.Name}";

                    RecordFailure(failures, device, errMsg,
                        deviceType.Name, protocolAdapter.Name, protocol.Name, protocolInstance.Name,
                        sendBrowserNotification: !ruleCtx.RuleId.HasValue, ruleCtx.UserId);
                    continue;
                }

                // Creates the group list on first sight of a (adapter, instance) pair. Later
                // devices with the same pair are appended in request order.
                if (!devicesGroupedByPaAndInstance.TryGetValue((id1, device.ProtocolInstanceId.Value), out var deviceGroupingForPaAndInstance))
                {
                    deviceGroupingForPaAndInstance = [];
                    devicesGroupedByPaAndInstance.Add((id1, device.ProtocolInstanceId.Value), deviceGroupingForPaAndInstance);
                }

                deviceGroupingForPaAndInstance.Add((device, state));
            }

            // One timestamp is shared by every failure handled below, so all failed devices get
            // the same LastConnectionCheckTime.
            var now = DateTimeOffset.UtcNow;
            // Each failure group delivers a per-device failure callback and, where requested, one
            // notification. This happens before any message is sent.
            foreach (var (errorKey, val) in failures)
            {
                await HandleErrorAsync(callback, action, val, idTracker, errorKey, ruleCtx.UserId, now);
            }

            // Generate the device action to send to the transaction engine (action format changes when an action is targeted to multiple devices)
            foreach (var deviceGroupingForPaAndInstance in devicesGroupedByPaAndInstance)
            {
                var devices = deviceGroupingForPaAndInstance.Value.ToList();

                // Each (adapter, instance) group is sliced with the helper's default batch size.
                // Normalization and message creation run separately per batch.
                var batches = BatchingHelper.SliceBatches(devices, overrideBatchSize: null);

                var protocolAdapterId = deviceGroupingForPaAndInstance.Key.PaId;

                foreach (var batch in batches)
                {
                    var devicesForTransactionEngine = batch.Select(x => x.device).ToList();
                    // Keyed by device ID, so a device may appear only once in a batch.
                    // ToDictionary throws on a repeated key.
                    var batchStates = batch.ToDictionary(tuple => tuple.device.Id, tuple => tuple.state);

                    // Splits the batch into (action, devices) pairs whose input values were
                    // adjusted by the input data type conditions. The input list is passed in the
                    // order of action.Inputs, which is the order NormalizeAction's index walks.
                    // NormalizeActionInput removes matched devices from the list it receives, so
                    // devicesForTransactionEngine can be changed by this call.
                    var normalizedActions = NormalizeAction(action, action.Inputs.Values.ToList(), devicesForTransactionEngine, batchStates);

                    // Normalization returns nothing when the action or a cloned action is null, or
                    // when condition evaluation starts with no devices. In those cases the
                    // unchanged action is sent to the batch's device list.
                    if (normalizedActions.Count == 0)
                        normalizedActions.Add((action, devicesForTransactionEngine));

                    foreach (var normalizedAction in normalizedActions)
                    {
                        // The first device of the normalized group supplies the device type used
                        // to build messages for the whole group.
                        var deviceType = DeviceTypesInMemoryService.FindById(normalizedAction.devices.FirstOrDefault().DeviceTypeId);
                        // May produce several messages for one normalized action. Each is handled
                        // on its own below.
                        var msgsToSend = await MessageParser.CreateDeviceActionMessagesAsync(normalizedAction.action, normalizedAction.devices, deviceType, protocolAdapterId);

                        foreach (var msg in msgsToSend)
                        {
                            // Looked up by the grouping key, so for a cluster this is the assigned
                            // member adapter. Its ComponentType decides whether
                            // disconnected-device splitting applies.
                            var protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterById(deviceGroupingForPaAndInstance.Key.PaId);
                            // Tracking info is built fresh for each message, which keeps flag
                            // changes on one message from touching another.
                            // SendBrowserNotification copies the caller's choice.
                            msg.DeviceAction.ActionTrackingInfo = GetTrackingInfo(ruleCtx, collectData, installableDataCollection, action, isFingerprintAction);
                            msg.DeviceAction.ActionTrackingInfo.SendBrowserNotification = sendBrowserNotification;

                            // May send a separate message for disconnected devices and remove them
                            // from msg. It returns the number of devices left for msg, computed
                            // over normalizedAction.devices.
                            var deviceCount = await HandleDisconnectedDevicesAsync(idTracker, callback, protocolAdapter.ComponentType, isFingerprintAction, msg, normalizedAction.devices);

                            // When every device was disconnected the count is zero. msg is then
                            // not sent, because its devices already went out in the
                            // disconnected-device message.
                            if (deviceCount != 0)
                            {
                                // The devices still in msg count as processed before the send, so
                                // they are not reported as unprocessed in the finally block.
                                idTracker.ForgetAsProcessed(msg.DeviceAction.Devices?.Select(x => x.DeviceId));
                                await SendMsgToTransactionEngineAsync(msg, callback);
                            }
                        }
                    }
                }
            }
        }
        finally
        {
            // Runs even when an exception escapes. Every ID not yet forgotten by the tracker
            // receives a failed result with this message, unless the callback is null.
            await TriggerActionCallbackForNotProcessedDevicesAsync(callback, idTracker.NotProcessedIds, "Device actions were not properly processed").ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Splitting happens only for non-fingerprint actions sent through Telnet or SSH adapters. msg
    /// keeps the connected devices and a flagged copy carries the disconnected ones. Example:
    /// devices [A,B,C] with requests [r1,r2,r3] and B disconnected. msg becomes [A,C] with [r1,r3],
    /// the copy becomes [B] with [r2], and the method returns 3 − 1 = 2.
    /// </summary>
    private async Task<int> HandleDisconnectedDevicesAsync(IDeviceIdTracker idTracker, ActionResultCallback callback, ComponentType componentType, bool isFingerprintAction, IncomingTransactionEngineMessage msg, List<IDevice> devices)
    {
        // Stays empty when no splitting applies, so the return value is then simply devices.Count.
        var disconnectedDevices = new HashSet<string>();
        if (!isFingerprintAction)
        {
            if (componentType == ComponentType.Telnet || componentType == ComponentType.SSH)
            {
                disconnectedDevices = GatherDisconnectedDevices(devices);
                if (disconnectedDevices.Any())
                {
                    // A new transaction engine message for these devices
                    var newTransactionMessage = MessageSerializer<IncomingTransactionEngineMessage>.Clone(msg);
                    // The DisconnectedDevices flag is set only on the copy, marking its responses
                    // as coming from the disconnected-device path.
                    newTransactionMessage.DeviceAction.ActionTrackingInfo.ActionTrackingFlag |= ActionTrackingFlag.DisconnectedDevices;

                    // Find the action from the original message to determine if devices are in disconnected device list
                    foreach (var dev in msg.DeviceAction.Devices.ToList())
                    {
                        if (disconnectedDevices.Contains(dev.DeviceInternalId))
                        {
                            // Devices and RequestIds are parallel lists. The index is taken before
                            // removal so the request at the same position can be removed with its
                            // device.
                            var matchingIndex = msg.DeviceAction.Devices.IndexOf(dev);

                            msg.DeviceAction.Devices.Remove(dev);
                            msg.DeviceAction.RequestIds.Remove(msg.DeviceAction.RequestIds[matchingIndex]);
                            // A disconnected device counts as processed here, because it is
                            // carried by the copy rather than by msg.
                            idTracker.ForgetAsProcessed(dev.DeviceId);
                        }
                        else
                        {
                            // A connected device is found in the copy by internal ID, and it and
                            // its request at the same index are removed. The copy is left with
                            // only the disconnected devices.
                            var matchingIndex = newTransactionMessage.DeviceAction.Devices.IndexOf(newTransactionMessage.DeviceAction.Devices.First(x => dev.DeviceInternalId == x.DeviceInternalId));

                            newTransactionMessage.DeviceAction.Devices.Remove(newTransactionMessage.DeviceAction.Devices[matchingIndex]);
                            newTransactionMessage.DeviceAction.RequestIds.Remove(newTransactionMessage.DeviceAction.RequestIds[matchingIndex]);
                        }
                    }

                    // The disconnected-device message is sent immediately, before the caller
                    // decides whether msg is sent.
                    await SendMsgToTransactionEngineAsync(newTransactionMessage, callback);
                }
            }
        }

        return devices.Count - disconnectedDevices.Count;
    }

    /// <summary>
    /// Collects the internal IDs, not the numeric IDs, because the message's device entries are
    /// matched by DeviceInternalId.
    /// </summary>
    private HashSet<string> GatherDisconnectedDevices(List<IDevice> devices)
    {
        var disconnectedDevices = new HashSet<string>();
        foreach (var device in devices)
        {
            if (device.ConnectionStatus == ConnectionStatus.Disconnected)
            {
                disconnectedDevices.Add(device.InternalId);
            }
        }

        return disconnectedDevices;
    }

    /// <summary>
    /// Fingerprint actions carry only the Fingerprint flag and the chain ID. Otherwise the flags
    /// depend on who asked. Example: a rule run with collectData for a ping action gets
    /// RuleAlert|DataCollection|IsPing. A user request for the same action gets UserAction|IsPing,
    /// because collectData is ignored for user actions.
    /// </summary>
    private ActionTrackingInfo GetTrackingInfo(RuleRunCtxOptional ruleCtx, bool collectData, bool installableDataCollection, Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, bool isFingerprintAction)
    {
        if (isFingerprintAction)
        {
            // Returns early. Fingerprint actions carry no rule ID or user ID and none of the
            // installable or ping flags.
            return new()
            {
                ActionTrackingFlag = ActionTrackingFlag.Fingerprint,
                ChainId = ruleCtx.ChainId
            };
        }

        var trackingInfo = new ActionTrackingInfo()
        {
            RuleId = ruleCtx.RuleId,
            UserId = ruleCtx.UserId,
            ChainId = ruleCtx.ChainId
        };

        if (trackingInfo.RuleId.HasValue)
        {
            // Engine requested the action. Ask engine to track the response & collect data if requested
            trackingInfo.ActionTrackingFlag = ActionTrackingFlag.RuleAlert;
            if (collectData)
            {
                trackingInfo.ActionTrackingFlag |= ActionTrackingFlag.DataCollection;
            }
        }
        else
        {
            // User requested an action via the management server API; Ask management server to track the response & and issue a notification on failure
            trackingInfo.ActionTrackingFlag = ActionTrackingFlag.UserAction;
        }

        // Added regardless of whether a rule or a user triggered the action.
        if (installableDataCollection)
        {
            trackingInfo.ActionTrackingFlag |= ActionTrackingFlag.DataCollectionInstallable;
        }

        if (action.IsPingAction)
        {
            trackingInfo.ActionTrackingFlag |= ActionTrackingFlag.IsPing;
        }

        return trackingInfo;
    }

    /// <summary>
    /// Perform recursive DFS search to make sure that all possible combinations are represented in the final normalized action list
    /// eg. If action.inputs = [ Dict { "inputValue1", [Device1, Device2] }, Dict { "inputValue2", [Device2, Device3] } ]
    /// The DFS search will find all combinations that are possible by first going through the base
    /// case with inputValue1 then going through actionInputIndex = 1 for inputValue2 which will give us this NormalizedActionList
    /// [ (inputValue1 <- inputValue2, [Device1, Device2]), (inputValue1 <- inputValue3, [Device2, Device3])]
    /// </summary>
    /// <param name="action"></param>
    /// <param name="actionInputIndex"></param>
    /// <returns></returns>
    private List<(Action action, List<IDevice> devices)> NormalizeAction(Action action, List<ActionInput> actionInputs, List<IDevice> devices, Dictionary<int, StateLite> deviceStates, int actionInputIndex = 0)
    {
        // Recursion depth equals the number of inputs. Each level splits the current devices by
        // the distinct values the input takes for them. Example: input 1 splits {A,B,C} into
        // ["v1-x"]→{A} and ["v1"]→{B,C}; input 2 is then evaluated separately for {A} and for
        // {B,C}. Each path yields one action clone whose inputs hold that path's values, paired
        // with its devices.
        if (action == null)
            return [];
        // base case when the list could not reduce further to input values
        if (actionInputIndex == action.Inputs.Count)
            return [(action, devices)];
        var actionInput = actionInputs[actionInputIndex];
        var actionNormalizationList = new List<(Action, List<IDevice> devices)>();
        // Returns value lists mapped to the devices that need them. It also removes
        // condition-matched devices from the passed list.
        var normalizedActionInputs = NormalizeActionInput(actionInput, devices, deviceStates);
        // For all normalized input values
        foreach (var normalizedActionInput in normalizedActionInputs)
        {
            // Each increment in actionInputIndex uses a unique normalized input value as it goes forward
            var updatedAction = ActionCreationService.CloneAction(action);
            // If the clone is null these steps are skipped and the recursive call returns an empty
            // list, so that branch contributes nothing.
            updatedAction?.Inputs[actionInput.Id].Values.Value.Clear();
            updatedAction?.Inputs[actionInput.Id].Values.Value.AddRange(normalizedActionInput.Key);
            // Recurses on only the devices that need this value list, moving to the next input.
            actionNormalizationList.AddRange(
                NormalizeAction(updatedAction, actionInputs, normalizedActionInput.Value, deviceStates, actionInputIndex + 1));
        }
        return actionNormalizationList;
    }

    /// <summary>
    /// Each device gets the values produced by the first data type condition that holds for it.
    /// Devices that match none keep the original values. Example: values ["x"], devices [D1,D2,D3],
    /// first condition true for D1 and D3, applying to "x-a". The result is {["x-a"]:[D3,D1],
    /// ["x"]:[D2]}. The passed device list is emptied of matched devices.
    /// </summary>
    private Dictionary<List<string>, List<IDevice>> NormalizeActionInput(ActionInput actionInput, List<IDevice> devices, Dictionary<int, StateLite> deviceStates)
    {
        // dictionary to update nameKey -> device
        // In the case that there are data type conditions only partial apply is necessary
        // eg. From TE, MGS = OSPlatform + OSVersion + FirmwareVersion + Model
        // In this scenario the search would check if either OSPlatform or OSVersion or FirmwareVersion are the distinctive
        // features that should be appended to the input value. It will make multiple if necessary (if all 3 fell into that category)
        // and each is appended accordingly.
        var actionNormalizationMap = new Dictionary<List<string>, List<IDevice>>(new ListComparer());

        // Evaluate the data type condition or equality and update rename the actionInput list
        if (actionInput?.Type?.ConditionValues == null)
        {
            // There were no datatype conditions, so assign the original inputValue to all devices
            actionNormalizationMap[actionInput.Values.Value] = devices;
            return actionNormalizationMap;
        }

        foreach (var condition in actionInput.Type.ConditionValues)
        {
            // Stops early once every device has been claimed by an earlier condition.
            if (devices.Count == 0)
                break;

            // One boolean per device, expected in the same order as devices.
            var conditionResults = ConditionEvaluator.EvaluateBatch(condition, devices, deviceStates);

            // A result count that differs from the device count cannot be matched to devices by
            // index. Gathered groups are dropped and the devices still in the list receive the
            // original values.
            if (conditionResults.Count != devices.Count)
            {
                Log.Error("There was an issue in evaluating the condition.");
                actionNormalizationMap.Clear();
                actionNormalizationMap[actionInput.Values.Value] = devices;
                return actionNormalizationMap;
            }

            // Remove devices where the condition is true
            for (var i = devices.Count - 1; i >= 0; i--)
            {
                if (conditionResults[i])
                {
                    // Applies the condition to every value of the input, producing the adjusted
                    // list used as this device's group key.
                    var newValues = actionInput.Values.Value.Select((value) => condition.Apply(value)).ToList();

                    // These devices will need to be re-spun up with the new input data
                    if (!actionNormalizationMap.ContainsKey(newValues))
                        actionNormalizationMap[newValues] = [];
                    actionNormalizationMap[newValues].Add(devices[i]);

                    // Remove the device since there's no need to check subsequent input values
                    devices.RemoveAt(i);
                }
            }
        }

        // Unmatched devices join the original-value group, which already exists only if some
        // condition produced an identical list.
        if (devices.Count != 0)
        {
            // There are devices which did not pass through any datatype filtering, add to the existing values
            if (!actionNormalizationMap.ContainsKey(actionInput.Values.Value))
                actionNormalizationMap[actionInput.Values.Value] = [];
            actionNormalizationMap[actionInput.Values.Value].AddRange(devices);
        }

        return actionNormalizationMap;
    }

    /// <summary>
    /// Logs the invocation at debug level, then hands the message and callback to the communication
    /// service.
    /// </summary>
    private async Task SendMsgToTransactionEngineAsync(IncomingTransactionEngineMessage msg, ActionResultCallback callback)
    {
        Log.Debug("Sending device action to TE: {DeviceActionInvocation}", msg.DeviceAction);

        await CommunicationService.SendMsgToTransactionEngineAsync(msg, callback);
    }

    /// <summary>
    /// The order of steps matters. Device resolution and state processing come first, then the
    /// consensus service, then result delivery, last-contact times, notifications and timing. Any
    /// captured exception is rethrown only at the end, so the later side effects still run after a
    /// failure. When device lookup itself throws, the second stage, including result delivery, is
    /// skipped.
    /// </summary>
    protected async Task ProcessDeviceActionResponseHandlerAsync(ApplicationDbContext context, ActionResponse actionResponse)
    {
        var sw = new Stopwatch();
        sw.Start();
        var response = actionResponse;
        DeviceResponseResultItem processingResult = null;
        // Set once the result has been delivered, so the catch delivers a failure result only when
        // delivery has not yet happened.
        var processingErrorWasProcessed = false;
        var hasProcessingError = false;
        var retrieveDevice = false;
        Exception processingError = null;

        try
        {
            // Maps the reported internal ID to the device's active internal ID. The response is
            // rewritten so every later lookup and log uses the active one.
            var deviceId = CacheManager.GetCacheManagerDevice().GetActiveInternalIdForDevice(actionResponse.DeviceInternalId);
            if (deviceId != null && response.DeviceInternalId != deviceId)
            {
                Log.Information("apiDeviceID " + response.DeviceInternalId + " is internalId " + deviceId);
                response.DeviceInternalId = deviceId;
            }

            // Get the device & create an action
            retrieveDevice = ExtractDeviceIdFomActionResponse(response, out processingResult);
        }
        catch (Exception e)
        {
            processingError = e;
            hasProcessingError = true;
            Log.Fatal(e, "Failed to retrieve device id, resources associated with this transaction can stuck up to 24 hours. Transaction info: {info}", actionResponse.ToString());
        }

        if (!hasProcessingError)
        {
            try
            {
                if (retrieveDevice)
                    await ProcessDeviceActionResponseAsync(processingResult, sw, context, response);

                // Invoke validator response
                await ProtocolAdapterApiInstanceStatusConsensusService.OnDeviceActionResponseAsync(actionResponse).ConfigureAwait(false);

                await TriggerActionCallbackWithResponseAsync(response, context, processingResult);
                processingErrorWasProcessed = true;
            }
            catch (Exception e)
            {
                // The response is marked failed with a general processing error code before
                // delivery. The notifications below therefore see the failure too.
                response.Success = false;
                response.ErrorCode = (uint)ErrorCodes.GeneralResponseProcessingError;
                processingError = e;

                if (!processingErrorWasProcessed)
                {
                    await TriggerActionCallbackWithResponseAsync(response, context, processingResult, errorMsg: e.Message);
                }
            }
        }

        // Runs whenever a device was resolved, even if state processing threw.
        if (retrieveDevice)
        {
            SetDeviceLastContactTime(processingResult, response);
        }

        // A per-user notification is sent for user actions, or for responses with no tracking
        // info, and only when a user ID is present.
        if (response.ActionTrackingInfo == null || response.ActionTrackingInfo.ActionTrackingFlag.HasFlag(ActionTrackingFlag.UserAction))
        {
            // For the auto-generated actions by the TE/MGS, not to store those responses on the history as they are not coming from a user
            if (response.ActionTrackingInfo?.UserId != null)
            {
                // Fills a missing action name from the device type's profile when the action ID
                // resolves there, so the notification can show a name.
                if (processingResult.DeviceType != null && string.IsNullOrEmpty(response.ActionName) && ProfileAndStateParserService.TryGetActionName(processingResult.DeviceType, response.ActionId, out var actionName))
                {
                    response.ActionName = actionName;
                }

                // Batch responses share the batch transaction ID. Single responses fall back to
                // their request ID.
                var batchId = response.BatchTransactionId ?? response.RequestId;
                try
                {
                    BrowserNotificationService.SendDeviceActionResponseNotification(response, processingResult.DeviceId, processingResult.DeviceName, processingResult.DeviceType?.Name, processingResult.DeviceProtocolAdapter?.Name, processingResult.DeviceProtocol?.Name, processingResult.DeviceProtocolInstance?.Name, batchId, response.ActionTrackingInfo.UserId);
                }
                catch (Exception e)
                {
                    Log.WithContextParams(transactionId: (int)response.RequestId, deviceId: response.DeviceInternalId, deviceTypeId: response.DeviceProfileInternalId, protocolId: response.ProtocolInternalId)
                        .Error(e, "Cannot notify browser of the device action response. trid:{ResponseRequestId} Device:{ProcessingResultDeviceId}", response.RequestId, processingResult.DeviceId);
                }
            }
        }

        // Independent of the per-user notification above, so a response can trigger both.
        if (response.ActionTrackingInfo?.SendBrowserNotification ?? false)
        {
            try
            {
                BrowserNotificationService.SendDeviceActionResponseNotificationToAllUsers(response, processingResult.DeviceId, processingResult.DeviceName, processingResult.DeviceType?.Name, processingResult.DeviceProtocolAdapter?.Name, processingResult.DeviceProtocol?.Name, processingResult.DeviceProtocolInstance?.Name);
            }
            catch (Exception)
            {
                Log.WithContextParams(transactionId: (int)response.RequestId, deviceId: response.DeviceInternalId, deviceTypeId: response.DeviceProfileInternalId, protocolId: response.ProtocolInternalId)
                    .Error("Cannot notify browser of the device action response. trid:{ResponseRequestId} Device:{ProcessingResultDeviceId}", response.RequestId, processingResult.DeviceId);
            }
        }

        // The tick count is read once before logging. This same value is passed for both timing
        // placeholders.
        var swElapsedTicks = sw.ElapsedTicks;
        Log.WithContextParams(transactionId: (int)response.RequestId, deviceId: response.DeviceInternalId, deviceTypeId: response.DeviceProfileInternalId, protocolId: response.ProtocolInternalId)
            .Debug("Processing RequestId:{ResponseRequestId} - complete in {SwElapsedTicks} ticks complete callbacks handling at {CallbacksHandling} ticks", response.RequestId, sw.ElapsedTicks, swElapsedTicks);

        sw.Stop();

        // Thrown after all notifications and logging. The caller still learns of the failure, but
        // the side effects above are not lost.
        if (processingError != null)
        {
            throw processingError;
        }
    }

    /// <summary>
    /// LastConnectionCheckTime always moves to now. LastSeenTime also moves on success, on any
    /// ping, or when the error code is not classed as an action-invocation error. Example: a failed
    /// non-ping response with an invocation error code advances only the check time.
    /// </summary>
    private void SetDeviceLastContactTime(DeviceResponseResultItem processingResult, ActionResponse response)
    {
        var trackingInfo = response.ActionTrackingInfo;
        
        var now = DateTimeOffset.UtcNow;
        var syntheticDTO = new SyntheticDTO
        {
            LastConnectionCheckTime = now
        };

        var hasPingFlag = trackingInfo != null && trackingInfo.ActionTrackingFlag.HasFlag(ActionTrackingFlag.IsPing);
        
        if (response.Success || hasPingFlag || !ErrorCodesHelper.IsActionInvocationErrorCode(response.ErrorCode, true))
        {
            syntheticDTO.LastSeenTime = now;
        }

        CacheManager.GetCacheManagerDevice().UpdateDeviceState(processingResult.DeviceId, null, synthetics: syntheticDTO, userId: trackingInfo?.UserId);
    }

    /// <summary>
    /// Returns the device to update, chosen from the devices sharing the response's internal ID.
    /// When several match, they are narrowed to those whose type equals the response's profile, if
    /// that leaves any, and the last ID is taken. Example: matches [4,9,12] narrowed by type to
    /// [9,12] gives 12, with a warning.
    /// </summary>
    private bool ExtractDeviceIdFomActionResponse(ActionResponse response, out DeviceResponseResultItem result)
    {
        result = new DeviceResponseResultItem();
        Log.WithContextParams(transactionId: (int)response.RequestId, deviceId: response.DeviceInternalId, deviceTypeId: response.DeviceProfileInternalId, protocolId: response.ProtocolInternalId).Debug("Processing {ActionResponse}", response);

        // A response from a physical member adapter is relabeled with its cluster adapter's ID and
        // the physical ID is kept separately. Later adapter lookups therefore find the cluster
        // adapter.
        if (PaClusterManagerService.TryGetClusterProtocolAdapterIdFromPhysicalProtocolAdapterId(response.ProtocolAdapterInternalId, out var clusterProtocolAdapterInternalId))
        {
            Log.Debug("Resolved physical protocol adapter {ResponseProtocolAdapterInternalId} to cluster protocol adapter {ClusterPaInternalId}", response.ProtocolAdapterInternalId, clusterProtocolAdapterInternalId);
            response.PhysicalProtocolAdapterInternalId = response.ProtocolAdapterInternalId;
            response.ProtocolAdapterInternalId = clusterProtocolAdapterInternalId;
        }
        var cachedDevices = CacheManager.GetCacheManagerDevice();
        result.DeviceIdInternal = response.DeviceInternalId;
        var deviceIds = new List<int>();
        // A blank internal ID matches nothing, so the empty list leads to the unrecognized-device
        // path.
        if (!string.IsNullOrWhiteSpace(response.DeviceInternalId))
        {
            deviceIds = cachedDevices.GetDeviceIdsByInternalId(response.DeviceInternalId);
        }

        Log.Debug($"found {deviceIds.Count} devices matching internal Id {response.DeviceInternalId}");
        if (deviceIds?.Count > 1)
        {
            var deviceTypeFromResponse = DeviceTypesInMemoryService.FindByInternalId(response.DeviceProfileInternalId);
            if (deviceTypeFromResponse != null)
            {
                var devicesByDeviceType = cachedDevices.FilterDeviceIdsWhere(deviceIds, d => d.DeviceTypeId != null && d.DeviceTypeId == deviceTypeFromResponse.Id);
                if (devicesByDeviceType?.Count > 0)
                {
                    deviceIds = devicesByDeviceType;
                }
            }
        }

        if (deviceIds == null || deviceIds.Count == 0)
        {
            Log.WithContextParams(transactionId: (int)response.RequestId, protocolId: response.ProtocolInternalId, deviceTypeId: response.DeviceProfileInternalId).Warning("Unrecognized device:{ResponseDeviceInternalId}; ignoring message", response.DeviceInternalId);

            return false;
        }

        // With several candidates the last one wins and the others receive no update from this
        // response.
        var deviceId = deviceIds.Last();
        if (deviceIds.Count > 1)
        {
            Log.Warning(
                $"Found multiple device IDs during lookup for partial internal information: {string.Join(", ", deviceIds)}, will only update device {deviceId} " +
                $"(device internal ID: {response.DeviceInternalId}, protocol: {response.ProtocolInternalId}, instance: {response.ProtocolInstanceAddress}, PA: {response.ProtocolAdapterInternalId})");
        }

        result.DeviceId = deviceId;
        return true;
    }

    /// <summary>
    /// Fills the result item with name, state, type, adapter, instance and protocol for the
    /// handler's notifications, and applies the response to the device. A metatransaction response
    /// stops after the basic fields. An unapproved device after fingerprinting, a deleted device,
    /// or a disconnected notification without properties stops before the state update.
    /// </summary>
    private async Task ProcessDeviceActionResponseAsync(DeviceResponseResultItem result, Stopwatch sw, ApplicationDbContext context, ActionResponse response)
    {
        var swElapsedTicks = sw.ElapsedTicks; // start

        var deviceId = result.DeviceId;
        var cacheManagerDevice = CacheManager.GetCacheManagerDevice();
        var deviceName = cacheManagerDevice.GetName(deviceId);
        result.DeviceName = deviceName;

        var isSuccess = response.Success;
        var isPartialSuccess = response.PartialSuccess;

        if (!isSuccess)
            Log.Error("Action failed. Response: {ActionResponse}", response);

        var state = response.DeviceState;
        result.UpdatedStateFull = state;
        var stateLite = new StateLite(state);
        result.StateLite = stateLite;

        var deviceTypeId = cacheManagerDevice.GetDeviceTypeId(deviceId);
        var deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId);
        result.DeviceType = deviceType;

        // Metatransaction responses stop here: no connection status, fingerprint, state or rule
        // engine changes.
        if (response.IsMetatransactionResponse)
            return;

        // Only responses carrying a connection status event change the device's connection status.
        if (response.ConnectionStatusEvent != ConnectionStatusEvent.None)
        {
            await UpdateDeviceConnectionStatusAsync(response, deviceId);
        }

        var trackingInfo = response.ActionTrackingInfo;
        // A response with no tracking info is treated as a fingerprint response, the same as one
        // carrying the Fingerprint flag.
        var fingerprintActionResponse = trackingInfo == null || ((int)trackingInfo.ActionTrackingFlag & (int)ActionTrackingFlag.Fingerprint) != 0;

        if (!fingerprintActionResponse)
        {
            // We may have previously failed to calculate a fingerprint for the device, in such case we will check the response to see
            // if it is a measurement action response contining fingerprinting properties. If for present we will reprocess and calculate the fingerprint
            if (string.IsNullOrWhiteSpace(cacheManagerDevice.GetFingerprint(deviceId)))
            {
                if (isSuccess || isPartialSuccess)
                {
                    var deviceProfile = ProfileAndStateParserService.GetProfile(deviceTypeId);
                    if(deviceProfile.Actions != null)
                    {
                        if(deviceProfile.Fingerprint?.Operation != null)
                        {
                            if(deviceProfile.Actions.TryGetValue(deviceProfile.Fingerprint.Operation, out var currentAction))
                            {
                                // Matched by action name, comparing the profile's fingerprint
                                // operation action with the response's action name.
                                if(currentAction.Name == response.ActionName)
                                {
                                    Log.Information("Received fingerprinting action response for device {ResponseDeviceInternalId} which previously had no fingerprint, will calculate and assign fingerprint", response.DeviceInternalId);
                                    fingerprintActionResponse = true;
                                }
                            }
                                
                        }
                    }
                }
            }
        }

        if (fingerprintActionResponse)
        {
            // A fingerprint is computed only from successful or partially successful responses. If
            // it is computed, the device may be merged into an existing device with the same
            // fingerprint, and deviceId then points at that device.
            if ((isSuccess || isPartialSuccess) && TryProcessFingerprintingResponse(deviceId, deviceTypeId, cacheManagerDevice.GetInternalId(deviceId), state, deviceType, out var fingerprint))
            {
                deviceId = await FindAndReplaceMatchAsync(deviceId, fingerprint, response);
            }

            // Special cases:
            // - a-priori non-approved device: register new device; base fingerprint on all data
            // - fingerprinting failure results in having saved the device with a null fingerprint

            var isApproved = cacheManagerDevice.GetApproved(deviceId);
            // An unapproved device gets its state stored and is announced to the rule engine as
            // newly found, and processing ends. The regular state update path below is not taken.
            if (!isApproved)
            {
                // Update state & call callbacks on rule engine
                ProfileAndStateParserService.UpdateDeviceState(context, deviceId, stateLite, response.ActionTrackingInfo?.UserId);
                await RuleEngineStateManagementService.NewDevicesFoundAsync([(deviceId, deviceTypeId)],
                    new RuleEvalTrigger(deviceId, response));
                return;
            }
        }

        // Read again because deviceId may now refer to the matched device after a merge.
        var deviceApproved = cacheManagerDevice.GetApproved(deviceId);
        var deviceDeleted = cacheManagerDevice.GetDeleted(deviceId);

        if (!deviceApproved || deviceDeleted)
        {
            Log.WithContextParams(transactionId: (int)response.RequestId, deviceId: response.DeviceInternalId, deviceTypeId: deviceType.InternalId, protocolId: response.ProtocolInternalId).Warning("Ignoring state update from deleted/unapproved device. trid:{ResponseRequestId} Device:{DeviceId}", response.RequestId, deviceId);
            return;
        }

        var deviceProtocolAdapter = ProtocolAdaptersService.GetProtocolAdapterById(cacheManagerDevice.GetProtocolAdapterId(deviceId));
        result.DeviceProtocolAdapter = deviceProtocolAdapter;

        if (isSuccess || isPartialSuccess)
        {
            // A successful disconnected notification with no properties stops here, before data
            // collection and the rule engine update.
            if ((state == null || !state.Properties.Any()) && response.ActionId == DisconnectedNotificationId)
                return;
        }

        // Update device state, rule engine & and state-inbound MP
        HashSet<string> changes = null;
        // Without properties, changes stays null and the state, group mapping and firmware steps
        // are skipped. The rule engine still receives the update with null changes.
        if (state?.Properties != null && state.Properties.Any())
        {
            Log.WithContextParams(transactionId: (int)response.RequestId, protocolId: response.ProtocolInternalId, deviceId: response.DeviceInternalId, deviceTypeId: deviceType.InternalId, priority: (byte?)response.Priority)
                .Debug("Updating device state and invoking device response handlers trid:{ResponseRequestId} Device:{DeviceId}", response.RequestId, deviceId);

            // The returned change set feeds group mappings, the firmware check and the rule
            // engine.
            changes = ProfileAndStateParserService.UpdateDeviceState(context, deviceId, stateLite, response.ActionTrackingInfo?.UserId);
            GroupMappingsService.ExecuteGroupMappingDevice(deviceId, changes);
            DeviceFirmwareService.CheckNewFirmwareForDevice(deviceId, deviceTypeId, changes);
        }

        // These tick readings time each stage and are logged at the end.
        var foundDeviceTicks = sw.ElapsedTicks;

        // data collection
        DataCollectionService.IncomingDeviceStateUpdate(deviceId, response, stateLite);

        var collectDataTicks = sw.ElapsedTicks;

        // Update rule engine
        await RuleEngineStateManagementService.IncomingStateUpdateAsync(deviceId, cacheManagerDevice.GetName(deviceId), response, stateLite, changes);

        var updateRuleTicks = sw.ElapsedTicks;

        // Instance and protocol are resolved only on this full path. Early returns leave them
        // unset, and the notifications tolerate that through null-conditional access.
        var protocolInstance = ProtocolAdaptersService.GetProtocolInstanceById(cacheManagerDevice.GetProtocolInstanceId(deviceId));
        result.DeviceProtocolInstance = protocolInstance;
        var protocolDefinition = ProtocolAdaptersService.GetProtocolById(cacheManagerDevice.GetProtocolId(deviceId));
        result.DeviceProtocol = protocolDefinition;

        Log.WithContextParams(transactionId: (int)response.RequestId, protocolId: response.ProtocolInternalId, deviceId: response.DeviceInternalId, deviceTypeId: deviceType.InternalId) // end & FYI log
            .Debug("Processing RequestId:{ResponseRequestId}: found device at {FoundDeviceTicks} ticks, update device state at {UpdateStateTicks} ticks, collect data at {CollectDataTicks} ticks, rules update at {UpdateRuleTicks} ticks.", response.RequestId, swElapsedTicks, foundDeviceTicks, collectDataTicks, updateRuleTicks);
    }

    /// <summary>
    /// The text to hash is built as follows: the internal ID first when the profile asks for it,
    /// then "-" plus each element's trimmed value, in profile order. Example: internal ID "dev1"
    /// and elements [Serial, Model] with values " 123 " and "X" give "dev1-123-X", which is hashed
    /// with SHA-256. Any missing or blank element fails the whole fingerprint.
    /// </summary>
    private bool TryProcessFingerprintingResponse(int deviceId,  int deviceTypeId, string deviceInternalId, State state, DeviceType deviceType, out string fingerprint)
    {
        fingerprint = null;
        var fingerprintIdSb = new StringBuilder();
        var deviceProfile = ProfileAndStateParserService.GetProfile(deviceTypeId);

        if (state == null)
        {
            Log.WithContextParams(deviceId: deviceInternalId, deviceTypeId: deviceTypeId.ToString()).Error("A fingerprinting action for device {DeviceId} has no device state. Failed to process fingerprint action.", deviceId);

            return false;
        }

        if (deviceProfile.Fingerprint.UseInternalDeviceId)
        {
            fingerprintIdSb.Append(deviceInternalId);
        }

        if (deviceProfile.Fingerprint.FingerprintElements != null)
        {
            foreach (var element in deviceProfile.Fingerprint.FingerprintElements)
            {
                // One missing or whitespace-only element fails the fingerprint. No partial
                // fingerprint is stored.
                if (!state.Properties.TryGetValue(element, out var fingerprintProperty) || string.IsNullOrWhiteSpace(fingerprintProperty.Value))
                {
                    Log.WithContextParams(deviceId: deviceInternalId, deviceTypeId: deviceType.ToString()).Error("Fingerprinting action response does not contain a property for element '{Element}' and device id '{DeviceId}'. Failed to process fingerprint action.", element, deviceId);
                    return false;
                }

                fingerprintIdSb.Append("-").Append(fingerprintProperty.Value.Trim());
            }
        }

        Log.Debug("Processing fingerprinting action response for device {DeviceId}", deviceId);
        fingerprint = HashHelper.ComputeSha256Hash(fingerprintIdSb.ToString());
        return true;
    }

    /// <param name="deviceId"></param>
    /// <param name="fingerprint"></param>
    /// <param name="response"></param>
    /// <returns>The final device ID</returns>
    private async Task<int> FindAndReplaceMatchAsync(int deviceId, string fingerprint, ActionResponse response)
    {
        Log.Debug($"FindAndReplaceMatch device id {deviceId}  fingerprint {fingerprint}");

        var cacheManagerDevice = CacheManager.GetCacheManagerDevice();
        var matchDeviceId = cacheManagerDevice.GetDeviceIdByFingerprint(fingerprint);
        if (matchDeviceId != null)
        {
            Log.Debug($"Matched device id {matchDeviceId}");
        }

        // First time this fingerprint is seen: it is attached to the current device and nothing is
        // merged.
        if (matchDeviceId == null)
        {
            // Update fingerprint for the current device
            cacheManagerDevice.UpdateDeviceState(deviceId, null, synthetics: new SyntheticDTO { Fingerprint = fingerprint }, userId: response.ActionTrackingInfo?.UserId);

            return deviceId;
        }

        var matchedDeviceId = (int)matchDeviceId;
        var matchDevice = cacheManagerDevice.GetDeviceById(matchedDeviceId);
        var currentDevice = cacheManagerDevice.GetDeviceById(deviceId);
        // When the types differ, the helper compares the two types' API type IDs and decides
        // whether the matched device takes the current device's type.
        if(matchDevice.DeviceTypeId != currentDevice.DeviceTypeId )
        {
            var responseDeviceTypeApiIds = DeviceTypesInMemoryService.GetDeviceTypeProfile((int) matchDevice.DeviceTypeId).ApiTypeIds;
            var deviceApiIds = DeviceTypesInMemoryService.GetDeviceTypeProfile((int) currentDevice.DeviceTypeId).ApiTypeIds;
            if (DeviceVersionHelper.ShouldUpdateDeviceTypeId(responseDeviceTypeApiIds, deviceApiIds))
            {
                cacheManagerDevice.UpdateDeviceState(matchedDeviceId, null, synthetics: new SyntheticDTO { DeviceTypeId = (int)currentDevice.DeviceTypeId }, userId: response.ActionTrackingInfo?.UserId);
            }
        }

        {
            // The matched device takes over the current device's connection status on the protocol
            // instance the response came through, when that instance can be found.
            var protocolInstance = ProtocolAdaptersService.GetProtocolInstanceByAllInternalInfo(response.ProtocolInstanceAddress, response.ProtocolAdapterInternalId, response.ProtocolInternalId, true);
            if (protocolInstance != null)
            {
                await DeviceProtocolConnectionService.ProcessDeviceConnectionStatusUpdateAsync(matchedDeviceId, currentDevice.ProtocolId, protocolInstance.Id, currentDevice.ConnectionStatus);
            }
        }

        // The match can be the current device itself when its fingerprint was stored earlier. Then
        // nothing is deleted or merged.
        if (matchDevice.Id != currentDevice.Id)
        {
            // Point all the events to the current device ID & delete the old
            Log.Debug($"merging device {currentDevice.Id} into existing device {matchDevice.Id}");
            CacheManager.DeleteDevicesHard(new []{currentDevice.Id});
            CacheManager.GetCacheManagerDevice().MergeDevicesInternalIds(matchDevice.Id, currentDevice.Id);
            DeviceProtocolConnectionService.OnDeviceHardDelete(currentDevice.Id);
        }
        return matchedDeviceId;
    }


    /// <summary>
    /// The result is delivered by request ID, so it reaches whatever the tracker registered for
    /// that transaction. The bag carries the response and the database context to the receiver.
    /// Success comes from the response, and the second flag is false for metatransaction responses.
    /// </summary>
    private async Task TriggerActionCallbackWithResponseAsync(ActionResponse response, ApplicationDbContext context, DeviceResponseResultItem processingResult, string errorMsg = null)
    {
        var bag = new ActionContextBag();
        bag.Add<ActionResponseResultItem>(new ActionResponseResultItem(response));
        bag.Add<DbContextResultItem>(new DbContextResultItem(context));
        var context1 = new ActionResultContext(response.Success, !response.IsMetatransactionResponse, processingResult.DeviceId, errorMsg, bag);

        await ActionResultTracker.TryDeliverActionResultAsync(response.RequestId, context1);
    }

    /// <summary>
    /// Both the adapter and the protocol instance must resolve, otherwise the event is logged and
    /// dropped. Ping responses replace the event with one derived from the ping outcome. Other
    /// responses pass their event through unchanged.
    /// </summary>
    private async Task UpdateDeviceConnectionStatusAsync(ActionResponse response, int deviceId)
    {
        if (ProtocolAdaptersService.GetProtocolAdapterByInternalId(response.ProtocolAdapterInternalId) == null)
        {
            Log.Error($"Unable to update device connection status for device {deviceId}, connection status event {response.ConnectionStatusEvent}: " +
                $"Failed to find protocol adapter {response.ProtocolAdapterInternalId}");

            return;
        }

        var protocolInstance = ProtocolAdaptersService.GetProtocolInstanceByAllInternalInfo(response.ProtocolInstanceAddress, response.ProtocolAdapterInternalId, response.ProtocolInternalId, true);
        if (protocolInstance == null)
        {
            Log.Error($"Unable to update device connection status for device {deviceId}, connection status event {response.ConnectionStatusEvent}: " +
                $"Failed to find protocol instance with address {response.ProtocolInstanceAddress} for protocol adapter {response.ProtocolAdapterInternalId}");

            return;
        }

        var connectionStatus = response.ConnectionStatusEvent;
        if (response.ActionTrackingInfo.ActionTrackingFlag.HasFlag(ActionTrackingFlag.IsPing))
        {
            var now = DateTimeOffset.UtcNow;
            // Every ping response stamps the check time, whatever its outcome.
            CacheManager.GetCacheManagerDevice().UpdateDeviceState(deviceId, null, synthetics: new SyntheticDTO { LastConnectionCheckTime = now });

            if (response.Success)
            {
                // A successful ping also stamps LastSeenTime. A busy or invalid-response error
                // maps to ConnectedUnknown and any other error maps to PingFail.
                connectionStatus = ConnectionStatusEvent.PingSuccess;
                CacheManager.GetCacheManagerDevice().UpdateDeviceState(deviceId, null, synthetics: new SyntheticDTO { LastSeenTime = now });
            }
            else if (response.ErrorCode == (uint)ErrorCodes.DeviceBusy || response.ErrorCode == (uint)ErrorCodes.DeviceInvalidResponse)
                connectionStatus = ConnectionStatusEvent.ConnectedUnknown;
            else
                connectionStatus = ConnectionStatusEvent.PingFail;
        }

        await DeviceProtocolConnectionService.ProcessDeviceConnectionStatusUpdateAsync(deviceId, protocolInstance.ProtocolToProtocolAdapter.ProtocolId, protocolInstance.Id, connectionStatus);
    }

    /// <summary>
    /// Sends one failed result per remaining ID through the callback. It does nothing when either
    /// the callback or the ID list is null.
    /// </summary>
    private async Task TriggerActionCallbackForNotProcessedDevicesAsync(ActionResultCallback callback, IEnumerable<int> deviceIds, string errMsg)
    {
        if (callback == null || deviceIds == null) return;

        foreach (var deviceId in deviceIds)
        {
            var actionResultContext = new ActionResultContext(false, true, deviceId, errMsg, null);
            await ActionResultTracker.TryDeliverActionResultAsync(callback, actionResultContext);
        }
    }

    /// <summary>
    /// With a null callback it returns before ForgetAsProcessed, so the device stays in the tracker
    /// as not processed.
    /// </summary>
    private async Task TriggerActionCallbackForDeviceWithFailureAsync(ActionResultCallback callback, int deviceId, IDeviceIdTracker traker, string errMsg)
    {
        if (callback == null) return;

        traker.ForgetAsProcessed(deviceId);

        var actionResultContext = new ActionResultContext(false, true, deviceId, errMsg, null);
        await ActionResultTracker.TryDeliverActionResultAsync(callback, actionResultContext);
    }

    /// Record an association between some error while sending an action, and there devices that result
    /// such a failure. The failures dictionary is accross the entire attempt to send an action to all
    /// devices, so this can combine different failures from either the attempts to send to different groups of devices,
    /// or, unusually when there's more than one way to fix up inputs to the action, different standardizations of inputs
    private static void RecordFailure(
        Dictionary<ErrorKey, List<IDevice>> failures,
        IDevice device,
        string errMsg,
        string deviceTypeName, string protocolAdapterName, string protocolName, string protocolInstanceName,
        bool sendBrowserNotification, int? userId)
    {
        // Every field is part of the key. Example: the same message for devices on adapters "P1"
        // and "P2" yields two keys, and so two log lines and two notifications.
        var key = new ErrorKey(errMsg,
            deviceTypeName, protocolAdapterName, protocolName, protocolInstanceName,
            sendBrowserNotification, userId);

        if (!failures.TryGetValue(key, out var devices))
        {
            devices = new List<IDevice>();
            failures[key] = devices;
        }

        devices.Add(device);
    }

    /// <summary>
    /// Logs the error once per key. Each device then gets a failure callback and a
    /// LastConnectionCheckTime stamp. A single notification lists all the devices, with "Unknown"
    /// for any name that could not be looked up.
    /// </summary>
    private async Task HandleErrorAsync(ActionResultCallback callback, Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, List<IDevice> devices,
        IDeviceIdTracker idTracker, ErrorKey errorKey, int? userId, DateTimeOffset timestamp)
    {
        Log.Error(errorKey.Message);
        var deviceIds = new List<int>();
        var deviceNames = new List<string>();
        foreach (var device in devices)
        {
            await TriggerActionCallbackForDeviceWithFailureAsync(callback, device.Id, idTracker, errorKey.Message);
            deviceIds.Add(device.Id);
            deviceNames.Add(device.Name);

            // Failed devices still get their check time updated, using the timestamp shared by the
            // whole send.
            CacheManager.GetCacheManagerDevice().UpdateDeviceState(device.Id, null, synthetics: new SyntheticDTO { LastConnectionCheckTime = timestamp }, userId: userId);
        }
        if (errorKey.SendBrowserNotification)
            BrowserNotificationService.SendDeviceActionFailNotification(action.Name, errorKey.Message, deviceIds, deviceNames, errorKey.DeviceTypeName ?? "Unknown", errorKey.ProtocolAdapterName ?? "Unknown", errorKey.ProtocolName ?? "Unknown", errorKey.ProtocolInstanceName ?? "Unknown", errorKey.UserId);
    }

    // Tuple classes for dictionaries
    private record struct ErrorKey(
        string Message, string DeviceTypeName, string ProtocolAdapterName, string ProtocolName, string ProtocolInstanceName,
        bool SendBrowserNotification, int? UserId);

    /// <summary>
    /// Context-bag item that carries a Stopwatch, set at construction and read-only afterwards.
    /// </summary>
    private class DeviceActionFiringServiceResultItem : IActionContextBagItem
    {
        public Stopwatch Stopwatch { get; }

        public DeviceActionFiringServiceResultItem(Stopwatch stopwatch)
        {
            this.Stopwatch = stopwatch;
        }
    }
}
