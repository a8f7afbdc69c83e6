using System.Collections.Concurrent;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.ProtocolDefinitions;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Protocols;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus;

/// <summary>
/// This service coordinates (the potentially parallel) protocol-specific connection status updates of devices, and
/// from these protocol-specific connection status updates computes a single active protocol and connection status for
/// each device.
/// It does not fetch any connection status updates from protocols itself and instead needs to be explicitly informed
/// about the results of the protocol-specific connection checks (i.e., online or offline for protocol abc).
/// None of the methods in this service should do modifying calls to the database. ICacheManagerDevice takes care of
/// persisting changes in device data to db.
/// </summary>
public class DeviceProtocolConnectionService : IDeviceProtocolConnectionService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);
    private IProtocolAdaptersService ProtocolAdaptersService { get; }
    private IProtocolDefinitionService ProtocolDefinitionService { get; }
    private ICacheManager CacheManager { get; }
    /// <summary>
    /// Resolved on every access rather than captured at construction.
    /// </summary>
    private ICacheManagerDevice CacheManagerDevice => CacheManager.GetCacheManagerDevice();
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
    private IRulesService2 RulesService2 { get; }
    private IExecutionContextService ExecutionContextService { get; }
    private IProtocolInstanceCleanupService ProtocolInstanceCleanupService { get; }

    private ConcurrentDictionary<int, DeviceConnectionStatusInfo> DeviceConnectionStatusesByDeviceId { get; } = [];

    /// <summary>
    /// Null when no user context is active, for example in background processing.
    /// </summary>
    private int? ExecutionContextUserId => ExecutionContextService?.ExecutionContext?.User?.UserId;

    public DeviceProtocolConnectionService(IProtocolAdaptersService protocolAdaptersService,
                                           ICacheManager cacheManager,
                                           IDeviceTypesInMemoryService deviceTypesInMemoryService,
                                           IRulesService2 rulesService2,
                                           IExecutionContextService executionContextService,
                                           IProtocolInstanceCleanupService protocolInstanceCleanupService,
                                           IProtocolDefinitionService protocolDefinitionService)
    {
        ProtocolAdaptersService = protocolAdaptersService;
        CacheManager = cacheManager;
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        RulesService2 = rulesService2;
        ExecutionContextService = executionContextService;
        ProtocolInstanceCleanupService = protocolInstanceCleanupService;
        ProtocolDefinitionService = protocolDefinitionService;
    }

    public async Task RunAsync()
    {
        // note that updates from protocol adapters can also occur (before or) while we're still doing the initial computation of
        // connection statuses (during startup, here)
        await SetDeviceConnectionStatusesOnStartupAsync();
    }

    /// <summary>
    /// Used when protocol adapters are about to be deleted, processes connection status updates with the appropriate
    /// event for each device that could be affected.
    /// </summary>
    /// <param name="protocolAdapterIdsBeingDeleted"></param>
    public async Task ProcessProtocolAdaptersAboutToBeDeletedAsync(IEnumerable<int> protocolAdapterIdsBeingDeleted)
    {
        await ProcessDeviceConnectionStatusUpdateByProtocolAdapterIdsAsync(protocolAdapterIdsBeingDeleted, ConnectionStatusEvent.PaDeleted, true);
    }

    public async Task ProcessDeviceConnectionStatusUpdateByProtocolAdapterIdsAsync(IEnumerable<int> protocolAdapterIds,
                                                                                   ConnectionStatusEvent cse,
                                                                                   bool protocolAdaptersAreBeingDeleted = false)
    {
        if (protocolAdapterIds == null)
        {
            return;
        }

        // Includes instances as requested by the adapters service flags; DistinctBy keeps the
        // first instance per Id so an instance shared by adapters is handled once.
        var instances = protocolAdapterIds
            .SelectMany(paId => ProtocolAdaptersService.GetProtocolInstancesByProtocolAdapterId(paId, true, false))
            .DistinctBy(pi => pi.Id)
            .ToList();

        // The same flag marks both the instances and the adapter as being deleted, which makes
        // processing remove the tracked entries and end in OFFLINE when nothing remains.
        await ProcessDeviceConnectionStatusUpdatesByProtocolInstancesAsync(instances, cse, protocolAdaptersAreBeingDeleted,
                                                                           protocolAdaptersAreBeingDeleted);
    }

    /// <summary>
    /// For each device known to use one of the given protocol instances, processes a connection status update for
    /// the protocol of that instance.
    /// </summary>
    /// <param name="protocolInstanceIds"></param>
    /// <param name="cse"></param>
    public async Task ProcessDeviceConnectionStatusUpdatesByProtocolInstanceIdsAsync(IEnumerable<int> protocolInstanceIds,
                                                                                     ConnectionStatusEvent cse)
    {
        if (protocolInstanceIds == null)
        {
            return;
        }

        var instances = protocolInstanceIds
            .Select(piid => ProtocolAdaptersService.GetProtocolInstanceById(piid))
            .Where(pi => pi != null)
            .DistinctBy(pi => pi.Id)
            .ToList();

        await ProcessDeviceConnectionStatusUpdatesByProtocolInstancesAsync(instances, cse);
    }

    public async Task ProcessDeviceConnectionStatusUpdatesByProtocolInstancesAsync(IList<ProtocolInstance> protocolInstances,
                                                                                   ConnectionStatusEvent cse,
                                                                                   bool protocolInstancesAreBeingDeleted = false,
                                                                                   bool protocolAdapterIsBeingDeleted = false)
    {
        if (protocolInstances == null)
        {
            return;
        }

        // Each (device, protocol) pair is processed once per call even when several given
        // instances share a protocol, since a device tracks one instance per protocol.
        HashSet<(int deviceId, int protocolId)> alreadyProcessedDevicesAndProtocols = new();
        foreach (var protocolInstance in protocolInstances)
        {
            var protocolInstanceId = protocolInstance.Id;
            var protocolId = protocolInstance.ProtocolToProtocolAdapter.ProtocolId;
            // Iterates a live ConcurrentDictionary: devices added or removed during the loop may
            // or may not be seen, and no exception is thrown.
            foreach (var (deviceId, info) in DeviceConnectionStatusesByDeviceId)
            {
                if (!alreadyProcessedDevicesAndProtocols.Contains((deviceId, protocolId)))
                {
                    // The check runs under the lock, but the lock is released before the await,
                    // since awaiting inside a lock is not allowed; the entry may change before
                    // processing.
                    lock (info.Locker)
                    {
                        if (!info.HasKnownConnectionStatusForProtocolInstance(protocolId, protocolInstanceId))
                        {
                            continue;
                        }
                    }

                    await ProcessDeviceConnectionStatusUpdateInternalAsync(deviceId, protocolId, protocolInstanceId, cse, protocolInstancesAreBeingDeleted, protocolAdapterIsBeingDeleted);
                    alreadyProcessedDevicesAndProtocols.Add((deviceId, protocolId));
                }
            }
        }
    }

    public void UpdateDeviceLastContactTimeByProtocolInstanceIds(IEnumerable<int> protocolInstanceIds,
                                                                 DateTimeOffset now,
                                                                 bool isSuccessful)
    {
        // Throws if protocolInstanceIds is null, unlike the other entry points that return early.
        var hashSet = new HashSet<int>(protocolInstanceIds);
        foreach (var deviceId in CacheManagerDevice.GetDeviceIdsWhere(d => d.ProtocolInstanceId != null && hashSet.Contains(d.ProtocolInstanceId.Value)))
        {
            // The check time is written on every call; the seen time only on success, so
            // LastSeenTime never moves forward on a failed check.
            CacheManagerDevice.UpdateDeviceState(deviceId, null, new SyntheticDTO { LastConnectionCheckTime = now });
            if (isSuccessful)
            {
                CacheManagerDevice.UpdateDeviceState(deviceId, null, new SyntheticDTO { LastSeenTime = now });
            }
        }
    }

    public async Task ProcessDeviceConnectionStatusUpdateAsync(int deviceId,
                                                               int protocolId,
                                                               int protocolInstanceId,
                                                               ConnectionStatusEvent cse)
    {
        await ProcessDeviceConnectionStatusUpdateInternalAsync(deviceId, protocolId, protocolInstanceId, cse, false, false);
    }

    /// <summary>
    /// Sets the connection status of the device as specified
    /// (regardless of who is waiting on the connection status to be updated).
    /// </summary>
    /// <param name="deviceId"></param>
    /// <param name="protocolId"></param>
    /// <param name="protocolInstanceId"></param>
    /// <param name="forcedStatus"></param>
    public async Task ProcessDeviceConnectionStatusUpdateAsync(int deviceId, int protocolId, int protocolInstanceId, ConnectionStatus forcedStatus)
    {
        await ProcessDeviceConnectionStatusUpdateInternalAsync(deviceId, protocolId, protocolInstanceId, ConnectionStatusEvent.None, false, false, forcedStatus);
    }

    public async Task UpdateDeviceConnectionStatusOnInternalInfoMatchAsync(IDevice device, int protocolId, ProtocolInstance protocolInstance, ProtocolAdapter protocolAdapter, ConnectionStatusEvent cse, DeviceType deviceType)
    {
        try
        {
            ConnectionStatus forcedStatus;
            // A confirmed online event always forces ONLINE. Any other event keeps ONLINE only if
            // the same instance already had ONLINE or RELEVANT, so a match on a different instance
            // starts out INCONCLUSIVE.
            if (cse == ConnectionStatusEvent.ConnectedMessage)
            {
                forcedStatus = ConnectionStatus.DeviceOnline;
            }
            else
            {
                // An already known online status for this exact protocol instance is kept, otherwise the status is inconclusive
                var deviceConnectionStatusInfo = DeviceConnectionStatusesByDeviceId.GetOrAdd(device.Id, _ => new DeviceConnectionStatusInfo());
                lock (deviceConnectionStatusInfo.Locker)
                {
                    if (deviceConnectionStatusInfo.TryGetKnownStatusInfoForProtocol(protocolId, out var knownInfo) &&
                        knownInfo.ProtocolInstanceId == protocolInstance.Id &&
                        (knownInfo.ConnectionStatus == ConnectionStatus.DeviceOnline || knownInfo.ConnectionStatus == ConnectionStatus.RELEVANT))
                    {
                        forcedStatus = ConnectionStatus.DeviceOnline;
                    }
                    else
                    {
                        forcedStatus = ConnectionStatus.Unknown;
                    }
                }
            }

            await ProcessDeviceConnectionStatusUpdateInternalAsync(device.Id, protocolId, protocolInstance.Id, cse, false, false, forcedStatus);
        }
        catch (Exception e)
        {
            // device?.Id tolerates a null device here, but protocolInstance is dereferenced
            // unguarded.
            Log.Error(e, "Exception when setting device connection status after fingerprinting match for device with ID {DeviceId}, protocol with ID {ProtocolId}, protocol instance with ID {ProtocolInstanceId}, status event {ConnectionStatusEvent}", device?.Id, protocolId, protocolInstance.Id, cse);
        }
    }

    public void SetDeviceConnectionStatusesOnDeviceCreation(List<DeviceTemplate> deviceTemplates)
    {
        foreach (var dt in deviceTemplates)
        {
            SetDeviceConnectionStatusOnDeviceCreation(dt.DeviceId, dt.DeviceType, dt.ProtocolDefinition.Id, dt.ProtocolInstance.Id, dt.ConnectionStatus);
        }
    }

    //
    // internal logic
    //

    /// <summary>
    /// Set proper connection status for all devices at ManagementServer startup, such that we don't need to
    /// process already delivered connection status events.
    /// </summary>
    /// <returns></returns>
    private async Task SetDeviceConnectionStatusesOnStartupAsync()
    {
        // Create a copy of ids first; Protocol adapters are loaded from db at startup so device cache isn't fully loaded yet
        var ids = CacheManagerDevice.GetDeviceIdsWhere(d => d.ProtocolInstanceId.HasValue && d.ProtocolAdapterId.HasValue);
        foreach (var deviceId in ids)
        {
            // Fetch a new copy each time (as the device's connection status may have changed in the meantime without the
            // queued connection status update having been executed by now)
            var device = CacheManagerDevice.GetDeviceById(deviceId);
            // ProtocolInstanceId is non-null because the id filter required HasValue; a device
            // removed between the filter and this fetch would throw here.
            await ProcessDeviceConnectionStatusUpdateAsync(deviceId, device.ProtocolId, device.ProtocolInstanceId!.Value, ConnectionStatusEvent.PaReconnected);
        }
    }

    private void SetDeviceConnectionStatusOnDeviceCreation(int deviceId, DeviceType deviceType, int protocolId, int protocolInstanceId, ConnectionStatus deviceTemplateStatus)
    {
        try
        {
            // We may already have received a connection status event for the same device on another protocol adapter that
            // lead to calling ProcessDeviceConnectionStatusUpdateInternalAsync (adds device to DeviceConnectionStatusesByDeviceId in that process)
            // The effect is that we enter the wrong branch, continue receiving connection status events and do all calculations based off those until next startup.
            // To fix it, in this case, we call ForceUpdateConnectionStatus from within this function.
            var device = CacheManagerDevice.GetDeviceById(deviceId);
            if (device == null)
            {
                Log.Error("Failed to find device with ID {DeviceId} in the device cache during new device creation", deviceId);
                return;
            }

            var supportedProtocolIdsInOrder = deviceType.SupportedProtocols.Select(x => x.ProtocolId).ToList();

            // GetOrAdd keeps any entry created by an earlier event, and the force below then
            // overwrites that protocol's status with the template status.
            var deviceConnectionStatusInfo = DeviceConnectionStatusesByDeviceId.GetOrAdd(deviceId, _ => new DeviceConnectionStatusInfo());
            lock (deviceConnectionStatusInfo.Locker)
            {
                deviceConnectionStatusInfo.ForceUpdateConnectionStatus(protocolId, protocolInstanceId, deviceTemplateStatus);

                // Rules are not run here, only the cache is updated.
                UpdateDeviceActiveConnectionInfoInternal(deviceConnectionStatusInfo, device, supportedProtocolIdsInOrder, out _);
            }
        }
        catch (Exception e)
        {
            // Note that this method is called during device creation, thus, we can't really do anything about the exception here
            Log.Error(e, "Exception when setting connection status for new device with ID {DeviceId} on device creation", deviceId);
        }
    }

    public void OnDeviceHardDelete(int deviceId)
    {
        // Only hard deletes drop the entry; an entry with no tracked protocols is kept so a
        // returning device resumes.
        DeviceConnectionStatusesByDeviceId.TryRemove(deviceId, out var _);
    }

    private record struct ConnStatusInput(
        IDevice Device,
        DeviceType DeviceType,
        int ProtocolId,
        int ProtocolInstanceId,
        ConnectionStatusEvent Cse,
        bool ProtocolInstanceIsBeingDeleted,
        bool ProtocolAdapterIsBeingDeleted,
        ConnectionStatus? ForcedStatus = null);

    private bool TryBuildArgs(
        int deviceId,
        int protocolId,
        int protocolInstanceId,
        ConnectionStatusEvent cse,
        bool protocolInstanceIsBeingDeleted,
        bool protocolAdapterIsBeingDeleted,
        out ConnStatusInput input,
        ConnectionStatus? forcedStatus = null)
    {
        var device = CacheManagerDevice.GetDeviceById(deviceId);
        // A missing device or device type drops the update after logging; no state is touched.
        if (device == null)
        {
            Log.Error("Failed to find device with ID {DeviceId}", deviceId);
            {
                input = default;
                return false;
            }
        }

        var deviceType = DeviceTypesInMemoryService.FindById(device.DeviceTypeId);
        if (deviceType == null)
        {
            Log.Error("Failed to find device type with ID {DeviceDeviceTypeId}", device.DeviceTypeId);
            {
                input = default;
                return false;
            }
        }

        input = new ConnStatusInput(
            device,
            deviceType,
            protocolId,
            protocolInstanceId,
            cse,
            protocolInstanceIsBeingDeleted,
            protocolAdapterIsBeingDeleted,
            forcedStatus);
        return true;
    }

    internal async Task ProcessDeviceConnectionStatusUpdateInternalAsync(int deviceId,
                                                                         int protocolId,
                                                                         int protocolInstanceId,
                                                                         ConnectionStatusEvent cse,
                                                                         bool protocolInstanceIsBeingDeleted,
                                                                         bool protocolAdapterIsBeingDeleted,
                                                                         ConnectionStatus? forcedStatus = null)
    {
        if (!TryBuildArgs(
            deviceId,
            protocolId,
            protocolInstanceId,
            cse,
            protocolInstanceIsBeingDeleted,
            protocolAdapterIsBeingDeleted,
            out var args,
            forcedStatus))
        {
            return;
        }

        // Agents and linked printers take their own flows; all other types go straight to the
        // common update.
        if (args.DeviceType.IsAgent)
        {
            await HandleAgentFlowAsync(args);
            return;
        }

        if (args.DeviceType.IsLinkedPrinter)
        {
            await HandleLinkedPrinterFlowAsync(args);
            return;
        }

        await ProcessDeviceConnectionStatusUpdateAsync(args);
    }

    private async Task HandleAgentFlowAsync(ConnStatusInput agentArgs)
    {
        // The agent itself is always updated first, even when no linked printer follows.
        await ProcessDeviceConnectionStatusUpdateAsync(agentArgs);

        // For agents  connection status from a real-time protocol adapter, will be treated as, linked printer connection
        // status, just forced. As most linked protocol will return ONLINE when an agent has ONLINE activity at that time.
        // So, we assume that a protocol that is realtime and marked as `IsLinkedConnectionStatus`, should always have
        // agent device as an event source. This can be done via semantic protocol definition.
        if (!ProtocolUsesAgentLinkedStatusFlow(agentArgs.ProtocolId))
        {
            return;
        }

        // Prefer agent-owned linkage for writes. Printer-only link_id_list is read-only in UI.
        if (!TryGetLinkedPrinterInternalId(agentArgs.Device.Id, out var printerInternalId) || string.IsNullOrEmpty(printerInternalId))
        {
            return;
        }

        // If several devices share the internal id, only the first returned id is used.
        if (!TryGetSingleDeviceIdByInternalId(printerInternalId, out var linkedPrinterDeviceId) || !linkedPrinterDeviceId.HasValue)
        {
            Log.Debug("Didn't find any linked devices for id {LinkedPrinterId}, AgentId: {AgentId}", printerInternalId, agentArgs.Device.InternalId);
            return;
        }

        if (!TryBuildArgs(
            linkedPrinterDeviceId.Value,
            agentArgs.ProtocolId,
            agentArgs.ProtocolInstanceId,
            agentArgs.Cse,
            agentArgs.ProtocolInstanceIsBeingDeleted,
            agentArgs.ProtocolAdapterIsBeingDeleted,
            out var printerArgs,
            agentArgs.ForcedStatus))
        {
            return;
        }

        // Do not override connection status for agents and printers connected on different protocol adapters
        if (printerArgs.Device.ProtocolId != agentArgs.ProtocolId)
        {
            Log.Debug(
                "Skipping linked update: linked device {LinkedId} active on protocol {LinkedPid}, event protocol {EventPid}; agent {AgentId}",
                printerArgs.Device.Id,
                printerArgs.Device.ProtocolId,
                agentArgs.ProtocolId,
                agentArgs.Device.InternalId);
            return;
        }

        // when the agent is confirmed or forced online, a linked printer that isn't online yet becomes inconclusive
        if (agentArgs.Cse == ConnectionStatusEvent.ConnectedMessage ||
            agentArgs.ForcedStatus == ConnectionStatus.DeviceOnline)
        {
            // Only set forced status when link is not online already, because we can get events for connAdapter update in general,
            // for these linked connections, and agent is more reliable to determine connection status, this check is needed.
            if (printerArgs.Device.ConnectionStatus != ConnectionStatus.DeviceOnline)
            {
                printerArgs.ForcedStatus = ConnectionStatus.Unknown;
            }
        }

        await ProcessDeviceConnectionStatusUpdateAsync(printerArgs);
    }

    private async Task HandleLinkedPrinterFlowAsync(ConnStatusInput input)
    {
        // Keep non-semantic protocol behavior unchanged to avoid regressions for protocols that do not use linked-status mode.
        if (!ProtocolUsesAgentLinkedStatusFlow(input.ProtocolId))
        {
            await ProcessDeviceConnectionStatusUpdateAsync(input);
            return;
        }

        // we are not updated for any protocol instance changes of printer, hence this should be fine
        if (!TryGetLinkedAgentInternalId(input.Device.Id, out var linkedAgentInternalId) ||
            string.IsNullOrWhiteSpace(linkedAgentInternalId) ||
            string.Equals(linkedAgentInternalId, input.Device.InternalId, StringComparison.Ordinal))
        {
            await ProcessDeviceConnectionStatusUpdateAsync(input);
            return;
        }

        // A status that cannot be determined and lost-device requests are processed for the printer as they are.
        if (input.ForcedStatus == ConnectionStatus.CANNOT_BE_DETERMINED || input.Cse == ConnectionStatusEvent.DEVICE_LOST_REQUEST)
        {
            await ProcessDeviceConnectionStatusUpdateAsync(input);
            return;
        }

        if (!TryGetSingleDeviceIdByInternalId(linkedAgentInternalId, out var linkedAgentDeviceId) || !linkedAgentDeviceId.HasValue)
        {
            input.ForcedStatus = ConnectionStatus.Unknown;
            await ProcessDeviceConnectionStatusUpdateAsync(input);
            return;
        }

        var linkedAgent = CacheManagerDevice.GetDeviceById(linkedAgentDeviceId.Value);
        if (linkedAgent == null)
        {
            input.ForcedStatus = ConnectionStatus.Unknown;
            await ProcessDeviceConnectionStatusUpdateAsync(input);
            return;
        }

        var linkedAgentType = DeviceTypesInMemoryService.FindById(linkedAgent.DeviceTypeId);
        // A linked device that isn't an agent, has no type, or is on another protocol makes the
        // printer INCONCLUSIVE.
        if (linkedAgentType?.IsAgent != true || linkedAgent.ProtocolId != input.ProtocolId)
        {
            input.ForcedStatus = ConnectionStatus.Unknown;
            await ProcessDeviceConnectionStatusUpdateAsync(input);
            return;
        }

        // Read side: printer is ONLINE only if both linked agent and printer are ONLINE.
        var agentOnline = linkedAgent.ConnectionStatus == ConnectionStatus.DeviceOnline;
        // The agent's cached status is read, not its tracked entries. Example: agent ONLINE and
        // printer event CONFIRMED_ONLINE gives ONLINE; agent OFFLINE with the same event gives
        // INCONCLUSIVE.
        var printerOnline = input.ForcedStatus == ConnectionStatus.DeviceOnline || input.Cse == ConnectionStatusEvent.ConnectedMessage;
        var combinedPrinterStatus = (agentOnline && printerOnline)
            ? ConnectionStatus.DeviceOnline
            : ConnectionStatus.Unknown;

        // Every remaining path forces a status, so the event state machine is bypassed for linked
        // printers.
        input.ForcedStatus = combinedPrinterStatus;
        await ProcessDeviceConnectionStatusUpdateAsync(input);
    }

    private bool ProtocolUsesAgentLinkedStatusFlow(int protocolId)
    {
        var protocolDefinition = ProtocolAdaptersService.GetProtocolById(protocolId);
        if (protocolDefinition == null)
        {
            return false;
        }

        if (!ProtocolDefinitionService.TryGetProtocolDefinition(protocolDefinition.InternalId, out var definition))
        {
            return false;
        }

        // A missing protocol or definition counts as not linked, keeping the plain update path.
        return definition.Protocol.IsLinkedConnectionStatus;
    }

    private bool TryGetLinkedAgentInternalId(int printerDeviceId, out string agentInternalId)
    {
        if (CacheManager.GetCacheManagerDevice().TryGetDeviceProp_Legacy(printerDeviceId, "synthetic#linked_agent_id", out agentInternalId) && !string.IsNullOrWhiteSpace(agentInternalId))
        {
            return true;
        }

        agentInternalId = null;
        return false;
    }

    private bool TryGetLinkedPrinterInternalId(int agentDeviceId, out string printerInternalId)
    {
        if (CacheManager.GetCacheManagerDevice().TryGetDeviceProp_Legacy(agentDeviceId, "synthetic#linked_printer_id", out printerInternalId) && !string.IsNullOrWhiteSpace(printerInternalId))
        {
            return true;
        }

        printerInternalId = null;
        return false;
    }

    private bool TryGetSingleDeviceIdByInternalId(string internalId, out int? deviceId)
    {
        deviceId = null;
        if (string.IsNullOrWhiteSpace(internalId))
        {
            return false;
        }

        var ids = CacheManagerDevice.GetDeviceIdsByInternalId(internalId);
        if (ids == null || ids.Count == 0)
        {
            return false;
        }

        deviceId = ids[0];
        return true;
    }

    private async Task ProcessDeviceConnectionStatusUpdateAsync(ConnStatusInput input)
    {
        try
        {
            bool eventIsForDeviceProtocol = false;
            var oldProtocolInstanceId = 0;
            // Deletion paths always run rules if an entry was removed, because the active protocol
            // may disappear.
            var shouldTriggerRules = input.ProtocolInstanceIsBeingDeleted || input.ProtocolAdapterIsBeingDeleted;
            var supportedProtocolIdsInOrder = input.DeviceType?.SupportedProtocols?.Select(x => x.ProtocolId).ToList();
            var deviceConnectionStatusInfo = DeviceConnectionStatusesByDeviceId.GetOrAdd(input.Device.Id, _ => new DeviceConnectionStatusInfo());

            ProtocolDefinition protocolDefinition = ProtocolAdaptersService.GetProtocolById(input.ProtocolId);
            lock (deviceConnectionStatusInfo.Locker)
            {
                if (shouldTriggerRules)
                {
                    // Nothing to do when the deleted instance was not the tracked one for this
                    // protocol.
                    if (!deviceConnectionStatusInfo.TryRemoveConnectionStatusInfoForProtocolInstance(input.ProtocolId, input.ProtocolInstanceId))
                    {
                        return;
                    }
                }
                else
                {
                    if (input.ForcedStatus != null)
                    {
                        // Read before the force so the old instance can be checked for orphaning
                        // afterwards.
                        eventIsForDeviceProtocol = deviceConnectionStatusInfo.TryGetKnownProtocolInstanceIdForProtocol(input.ProtocolId, out oldProtocolInstanceId);

                        // Forced status update (e.g. from fingerprinting match)
                        deviceConnectionStatusInfo.ForceUpdateConnectionStatus(input.ProtocolId, input.ProtocolInstanceId, input.ForcedStatus.Value);
                    }
                    else
                    {
                        eventIsForDeviceProtocol = deviceConnectionStatusInfo.TryGetKnownProtocolInstanceIdForProtocol(input.ProtocolId, out oldProtocolInstanceId);

                        if (!deviceConnectionStatusInfo.TryUpdateConnectionStatusFromEvent(input.Device.Id, input.ProtocolId, input.ProtocolInstanceId, input.Cse))
                        {
                            return;
                        }
                    }
                }

                // Only the deletion path can leave the dictionary empty, since every other branch
                // adds or keeps an entry.
                if (!deviceConnectionStatusInfo.HasAnyKnownConnectionStatusesForProtocols())
                {
                    // Special case where we find out that the device is not managed over a protocol adapter anymore (or no event for it at all)
                    // (Note that we don't remove the device from DeviceConnectionStatusesByProtocolId in case the device comes back)
                    deviceConnectionStatusInfo.ClearLatestActiveProtocolInfo();
                    
                    // status is: offline in case protocol adapter being deleted, else mute
                    var connectionStatus = input.ProtocolAdapterIsBeingDeleted ? ConnectionStatus.DeviceUnreachable : ConnectionStatus.MUTED;
                    // Cleared instance and adapter ids and no user id are written, and the queue
                    // is not triggered.
                    CacheManager.UpdateDeviceActiveConnectionInfo(input.Device.Id, input.ProtocolId, protocolDefinition?.InternalId, null, null, connectionStatus, null, false);

                    shouldTriggerRules = true;
                }
                else
                {
                    UpdateDeviceActiveConnectionInfoInternal(deviceConnectionStatusInfo, input.Device, supportedProtocolIdsInOrder, out shouldTriggerRules);
                }
            }

            // Evaluate the old protocol instance for orphan status if the device moved away from it
            if (eventIsForDeviceProtocol && oldProtocolInstanceId != input.ProtocolInstanceId)
            {
                ProtocolInstanceCleanupService.EvaluateAndSetIfProtocolInstanceIsOrphaned(oldProtocolInstanceId, input.ProtocolInstanceId);
            }

            // Rules run only for approved, non-deleted devices and only when the active info
            // changed or an entry was removed.
            if (shouldTriggerRules && CanRunRulesForDevice(input.Device))
            {
                await RunRulesForDeviceAsync(input.Device.Id);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when processing device connection status update for device with ID {DeviceId}, protocol with ID {ProtocolId}, protocol instance with ID {ProtocolInstanceId}, status event {ConnectionStatusEvent}", input.Device.Id, input.ProtocolId, input.ProtocolInstanceId, input.Cse);
        }
    }

    /// <summary>
    /// Updates the device's active connection info based off the device's known connection statuses per protocol.
    /// Returns whether the active protocol has changed.
    /// (Not thread-safe and requires lock on deviceConnectionStatusInfo.Locker)
    /// </summary>
    /// <param name="deviceConnectionStatusInfo"></param>
    /// <param name="device"></param>
    /// <param name="supportedProtocolIdsInOrder"></param>
    /// <param name="activeProtocolInfoWasUpdated"></param>
    private void UpdateDeviceActiveConnectionInfoInternal(DeviceConnectionStatusInfo deviceConnectionStatusInfo, IDevice device, List<int> supportedProtocolIdsInOrder, out bool activeProtocolInfoWasUpdated)
    {
        var deviceId = device.Id;

        var (latestActiveProtocolInfo, wasUpdated) = deviceConnectionStatusInfo.UpdateAndGetLatestActiveProtocolInfo(ProtocolAdaptersService, supportedProtocolIdsInOrder);
        activeProtocolInfoWasUpdated = wasUpdated;
        // Cache writes happen only on change, so repeated identical events cause no writes and no
        // rule runs.
        if (!activeProtocolInfoWasUpdated)
        {
            return;
        }

        var paInstance = ProtocolAdaptersService.GetProtocolInstanceById(latestActiveProtocolInfo.ProtocolInstanceId);
        // These lookups can fail after the in-memory state was already updated; the device then
        // keeps the new active info in memory while the cache holds the old one, and the caller
        // still sees the update flag as true.
        if (paInstance == null)
        {
            Log.Error("Failed to find protocol instance with ID {ProtocolInstanceId}", latestActiveProtocolInfo.ProtocolInstanceId);
            return;
        }

        var paId = paInstance.ProtocolToProtocolAdapter.ProtocolAdapterId;

        var pa = ProtocolAdaptersService.GetProtocolAdapterById(paId);
        if (pa == null)
        {
            Log.Error("Failed to find protocol adapter with ID {PaId}", paId);
            return;
        }

        var protocol = ProtocolAdaptersService.GetProtocolById(latestActiveProtocolInfo.ProtocolId);
        if (protocol == null)
        {
            Log.Error("Failed to find protocol with ID {ProtocolId}", latestActiveProtocolInfo.ProtocolId);
            return;
        }

        var activeConnectionStatus = latestActiveProtocolInfo.Status;
        // Immediate queue triggering only applies to ONLINE statuses on real-time adapters.
        var shouldTriggerQueueImmediately = activeConnectionStatus == ConnectionStatus.DeviceOnline && pa.ComponentType.IsRealTimeProtocolAdapter();

        // as the device doesn't have its connection status for different protocols persisted, we have to update it
        // upon (potentially) changing the connection status for any reason (this is done since we get notified about events
        // that we might throw away if the device doesn't support matching protocols, so we persist everything that could
        // potentially be important, which is the result of our computation with the latest received connection status events
        // paired with the latest protocols the device supports
        CacheManager.UpdateDeviceActiveConnectionInfo(deviceId,
                                                      latestActiveProtocolInfo.ProtocolId,
                                                      protocol.InternalId,
                                                      paInstance.Id,
                                                      pa.Id, 
                                                      activeConnectionStatus, 
                                                      ExecutionContextUserId, 
                                                      shouldTriggerQueueImmediately);
    }

    /// <summary>
    /// Whether rules may run for the device.
    /// </summary>
    /// <param name="device"></param>
    /// <returns></returns>
    private static bool CanRunRulesForDevice(IDevice device)
    {
        // device must be approved and not deleted
        return device.Approved && !device.Deleted;
    }

    private async Task RunRulesForDeviceAsync(int deviceId)
    {
        var ruleFilters = new RuleFilters()
        {
            deviceIds = new List<int>() { deviceId }
        };
        await RulesService2.RunRulesAsync(ruleFilters);
    }

    /// <summary>
    /// Per-device in-memory state of protocol-specific statuses and the chosen active protocol. Not
    /// thread-safe; callers lock Locker.
    /// </summary>
    private class DeviceConnectionStatusInfo
    {
        public readonly object Locker = new();

        /// <summary>
        /// One entry per protocol: a newer instance for the same protocol replaces the older one,
        /// never sits alongside it. All access must hold Locker.
        /// </summary>
        private Dictionary<int, ConnectionStatusInfoForProtocol> ConnectionStatusesByProtocolId { get; } = new(1);

        private LatestActiveProtocolInfo LatestActiveProtocolInfoForDevice { get; set; }

        public bool TryGetKnownProtocolInstanceIdForProtocol(int protocolId, out int protocolInstanceId)
        {
            if (ConnectionStatusesByProtocolId.TryGetValue(protocolId, out var info))
            {
                protocolInstanceId = info.ProtocolInstanceId;
                return true;
            }

            protocolInstanceId = 0;
            return false;
        }

        public bool TryGetKnownStatusInfoForProtocol(int protocolId, out ConnectionStatusInfoForProtocol info)
        {
            if (ConnectionStatusesByProtocolId.TryGetValue(protocolId, out info))
            {
                return true;
            }

            info = default;
            return false;
        }

        public bool HasAnyKnownConnectionStatusesForProtocols()
        {
            return ConnectionStatusesByProtocolId.Count > 0;
        }

        public bool HasKnownConnectionStatusForProtocolInstance(int protocolId, int protocolInstanceId)
        {
            return ConnectionStatusesByProtocolId.TryGetValue(protocolId, out var info) && info.ProtocolInstanceId == protocolInstanceId;
        }

        public bool TryUpdateConnectionStatusFromEvent(int deviceId, int protocolId, int protocolInstanceId, ConnectionStatusEvent cse)
        {
            var stateHasSucceeded = false;
            // A protocol seen for the first time starts as INCONCLUSIVE with the event's instance
            // before the event is applied.
            var oldInfo = ConnectionStatusesByProtocolId.GetOrAdd(
                protocolId,
                new ConnectionStatusInfoForProtocol(protocolInstanceId, ConnectionStatus.Unknown));
            var (oldProtocolInstanceId, connectionStatusForProtocol) = oldInfo;
            // GetNext returns null for a transition the state machine does not allow from the
            // current status.
            var newStatus = DeviceConnectionStatusStateMachine.GetNext(connectionStatusForProtocol, cse);

            // A changed protocol instance forces a write even for a disallowed transition, keeping
            // the old status but taking the new instance. Otherwise only a real status change
            // writes.
            if (protocolInstanceId != oldProtocolInstanceId || newStatus.HasValue && newStatus.Value != connectionStatusForProtocol)
            {
                // If protocol instance ID has changed, the protocol adapter has effectively removed the device and
                // added a new (or existing) device for the new protocol instance.
                // Hence, in that case we want to force the state change as CONFIRMED_ONLINE events received after a
                // fresh startup are valid for devices that already have a connection status awaiting that longer in
                // our in-memory cache.
                ConnectionStatusesByProtocolId[protocolId] = new ConnectionStatusInfoForProtocol(protocolInstanceId, newStatus ?? connectionStatusForProtocol);
                stateHasSucceeded = true;
            }

            // A disallowed transition returns true only if the instance change above was written,
            // so the caller still recomputes the active protocol in that case.
            if (newStatus == null)
            {
                Log.Debug("Invalid transition from device connection status {CurrentStatusForProtocol} for connection status event {ConnectionStatusEvent}, device ID {DeviceId}", connectionStatusForProtocol, cse, deviceId);
                return stateHasSucceeded;
            }

            // An allowed transition that leaves the status unchanged still returns true, so the
            // active info is recomputed.
            return true;
        }

        public void ForceUpdateConnectionStatus(int protocolId, int protocolInstanceId, ConnectionStatus connectionStatus)
        {
            ConnectionStatusesByProtocolId[protocolId] = new ConnectionStatusInfoForProtocol(protocolInstanceId, connectionStatus);
        }

        public bool TryRemoveConnectionStatusInfoForProtocolInstance(int protocolId, int protocolInstanceId)
        {
            // Removal happens only when the tracked instance matches, so deleting an instance the
            // device already moved away from leaves the newer entry in place.
            if (HasKnownConnectionStatusForProtocolInstance(protocolId, protocolInstanceId))
            {
                ConnectionStatusesByProtocolId.Remove(protocolId);
                return true;
            }
            return false;
        }

        public void ClearLatestActiveProtocolInfo()
        {
            LatestActiveProtocolInfoForDevice = LatestActiveProtocolInfo.Default;
        }

        /// <summary>
        /// Gets the active protocol info for the device.
        /// That is, the set of protocol ID, protocol instance ID and connection status of the protocol instance that currently
        /// is considered the active protocol/connection status for the device.
        /// In determining which protocol to use, the determining factors are the ordering of protocols defined by the
        /// device type underneath 'Defined Protocols' (i.e., whether a protocol A has been defined above or below another protocol B),
        /// and the connection status of the supported protocol instances.
        /// </summary>
        /// <param name="protocolAdaptersService">Protocol adapters service.</param>
        /// <param name="supportedProtocolIdsInOrder">Order of the supported protocols as defined by the device type (note
        /// that it might differ from the device's protocol<->instance mapping, hence the second parameter, and while
        /// technically a device that raw device templates added might support more protocols than the device type,
        /// we temporarily ignore this specific feature).</param>
        /// <exception cref="InvalidOperationException">Thrown in case there was still no active protocol/connection status
        /// computed on this (e.g., if no events for the device have been processed yet).</exception>
        /// <returns>A <see cref="LatestActiveProtocolInfo"/> struct as well as a value for the activeProtocolInfoWasUpdated
        /// property that indicates whether the active protocol has changed due to this function call.</returns>
        public (LatestActiveProtocolInfo latestActiveProtocolInfo, bool activeProtocolInfoWasUpdated) UpdateAndGetLatestActiveProtocolInfo(IProtocolAdaptersService protocolAdaptersService, IList<int> supportedProtocolIdsInOrder)
        {
            var determinedLatestActiveProtocolInfo = DetermineNewLatestActiveProtocolInfo(protocolAdaptersService, supportedProtocolIdsInOrder);
            return UpdateAndGetLatestActiveProtocolInfoInternal(determinedLatestActiveProtocolInfo);
        }

        /// <summary>
        /// Determines the "new" active protocol based off the list of supported protocol IDs and the connection statuses
        /// for each protocol. In case no connection status takes precedence it keeps the current active protocol, or else
        /// defaults to the first supported protocol.
        /// In determining the protocol, ONLINE and RELEVANT take precedence, followed by INCONCLUSIVE.
        /// </summary>
        /// <param name="protocolAdaptersService"></param>
        /// <param name="supportedProtocolIdsInOrder"></param>
        /// <returns></returns>
        private LatestActiveProtocolInfo DetermineNewLatestActiveProtocolInfo(IProtocolAdaptersService protocolAdaptersService, IList<int> supportedProtocolIdsInOrder)
        {
            // With zero or one supported protocol, the first tracked entry wins regardless of
            // status and no protocol instance lookup is done. Dictionary order is unspecified, so
            // with several tracked protocols and a type supporting only one, the picked entry is
            // not guaranteed; on an empty dictionary the result is (0, 0, default status).
            if (supportedProtocolIdsInOrder == null || supportedProtocolIdsInOrder.Count <= 1)
            {
                // shortcut if there's only one protocol in the list
                // should be faster as we don't need to retrieve the protocol instances but only the single instance tied
                // to the single protocol ID the device has already mapped to
                var onlyEntry = ConnectionStatusesByProtocolId.FirstOrDefault();
                return new LatestActiveProtocolInfo(onlyEntry.Key, onlyEntry.Value.ProtocolInstanceId, onlyEntry.Value.ConnectionStatus);
            }

            // get current active protocol info from the dictionary directly (similar to finding known protocol instance
            // for protocol ID above, but here we need to throw if there's no info known)
            LatestActiveProtocolInfo? latestActiveProtocolInfo = !ConnectionStatusesByProtocolId.TryGetValue(LatestActiveProtocolInfoForDevice.ProtocolId, out var info2)
                ? null
                : new LatestActiveProtocolInfo(LatestActiveProtocolInfoForDevice.ProtocolId, info2.ProtocolInstanceId, info2.ConnectionStatus);

            // Walks protocols in device type order. The current active protocol (if still tracked)
            // is the fallback; otherwise the first tracked protocol with a live instance is. An
            // INCONCLUSIVE entry overrides the fallback, so the last INCONCLUSIVE in order wins,
            // while the first ONLINE or RELEVANT stops the loop. Example: order [5, 7, 9] with
            // 5=OFFLINE, 7=INCONCLUSIVE, 9=INCONCLUSIVE picks 9; if 7 were ONLINE it picks 7.
            foreach (int protocolId in supportedProtocolIdsInOrder)
            {
                // Entries whose protocol instance no longer exists in the adapters service are
                // skipped, so a deleted instance can never become active.
                if (ConnectionStatusesByProtocolId.TryGetValue(protocolId, out var info) && protocolAdaptersService.GetProtocolInstanceById(info.ProtocolInstanceId) != null)
                {
                    var connectionStatus = info.ConnectionStatus;
                    latestActiveProtocolInfo ??= new LatestActiveProtocolInfo(protocolId, info.ProtocolInstanceId, connectionStatus);
                    if (connectionStatus == ConnectionStatus.DeviceOnline || connectionStatus == ConnectionStatus.RELEVANT)
                    {
                        latestActiveProtocolInfo = new LatestActiveProtocolInfo(protocolId, info.ProtocolInstanceId, connectionStatus);
                        break;
                    }

                    if (connectionStatus == ConnectionStatus.Unknown)
                    {
                        latestActiveProtocolInfo = new LatestActiveProtocolInfo(protocolId, info.ProtocolInstanceId, connectionStatus);
                    }
                }
            }

            // Reached only when the current active protocol is untracked and no supported protocol
            // has a tracked live instance; callers catch this through the outer try/catch and log
            // it.
            if (latestActiveProtocolInfo == null)
            {
                throw new InvalidOperationException($"Failed to find a valid protocol connection status for the device (number of tracked connection statuses: {ConnectionStatusesByProtocolId.Count})");
            }

            return latestActiveProtocolInfo.Value;
        }

        private (LatestActiveProtocolInfo latestActiveProtocolInfo, bool activeProtocolInfoWasUpdated) UpdateAndGetLatestActiveProtocolInfoInternal(LatestActiveProtocolInfo latestActiveProtocolInfo)
        {
            // Compared by value over protocol, instance and status, so a status change on the same
            // protocol also counts as an update and leads to a cache write and a rule run.
            var wasUpdated = LatestActiveProtocolInfoForDevice != latestActiveProtocolInfo;
            LatestActiveProtocolInfoForDevice = latestActiveProtocolInfo;
            return (latestActiveProtocolInfo, wasUpdated);
        }

        public record struct LatestActiveProtocolInfo(int ProtocolId, int ProtocolInstanceId, ConnectionStatus Status)
        {
            public static LatestActiveProtocolInfo Default => new(0, 0, ConnectionStatus.Unknown);
        }

        public record struct ConnectionStatusInfoForProtocol(int ProtocolInstanceId, ConnectionStatus ConnectionStatus);
    }
}
