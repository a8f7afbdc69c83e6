/*
 * Tracks which physical protocol adapters in each protocol adapter cluster own which devices,
 * grouped by API ID and API instance address, and spreads devices across them in proportion to
 * their weights. Each cluster's state sits in its own ClusterAssignedDeviceInfoInternal and is
 * changed only while that cluster's semaphore is held by one of the public entry points.
 * Assignment requests are first reduced to the devices not yet owned.
 * GetNumberOfDevicesToAssignToEachPaAsync then picks a count per adapter with a forward and a
 * reverse levelling pass, and the finalize methods record the result. When an adapter becomes
 * available, devices are pulled from adapters that are over their weighted threshold, and those
 * donors are told through the transaction engine in batched unassignment messages. When an adapter
 * drops or is removed, its devices are spread over the adapters that remain.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.DataStructures.ClusterStructure;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Holds no state except the per-cluster dictionary and the shared threshold base, so every result
/// depends on what earlier calls have recorded in each cluster's structures.
/// </summary>
public class ProtocolAdapterAssignedDevicesManagerService : IProtocolAdapterAssignedDevicesManagerService
{
    /// <summary>
    /// The protocol adapters may report their thresholds and we'd prefer to use those numbers instead of the default value stored in our settings
    /// whenever a PA reports that it has reached its threshold, but they need to be able to fall back to default behaviour if no number is reported (for things like Samsung KME that don't have a well-defined number)
    /// Therefore, we provided a base value 'DeviceCountReassignmentThresholdBase' based on the value in our configuration, which will be used if the protocol adapter doesn't accompany its threshold with a weight value,
    /// or if the threshold it reports is lower than the base value.
    /// </summary>
    protected static int DeviceCountReassignmentThresholdBase;

    /// <summary>
    /// Upper bound on the device IDs in one unassignment message; larger sets are split across
    /// several messages.
    /// </summary>
    private const int MaxNumDevicesToUnassignPerMessage = 200;

    /// <summary>
    /// Keyed by the cluster protocol adapter ID. Entries are created lazily by
    /// GetClusterAssignedDeviceInfo and removed only when a cluster's own ID is passed to
    /// RemoveProtocolAdaptersAsync.
    /// </summary>
    protected ConcurrentDictionary<int, ClusterAssignedDeviceInfoInternal> ClusterAssignedDeviceInfo { get; } = new ();

    public ProtocolAdapterAssignedDevicesManagerService(
        ICommunicationService communicationService,
        IProtocolAdaptersService protocolAdaptersService,
        IActionCreationService actionCreationService,
        IProtocolAdapterApiInstanceStatusConsensusService protocolAdapterApiInstanceStatusConsensusService)
    {
        CommunicationService = communicationService;
        ProtocolAdaptersService = protocolAdaptersService;
        ActionCreationService = actionCreationService;
        ProtocolAdapterApiInstanceStatusConsensusService = protocolAdapterApiInstanceStatusConsensusService;
        // The field is static, so every construction overwrites it for all instances with the
        // configured value; thresholds computed by GetDeviceThresholdForPa use whatever value was
        // set last.
        DeviceCountReassignmentThresholdBase = MSParameterInfo.DeviceAssignmentDeviceThreshold;
    }

    private ICommunicationService CommunicationService { get; }
    private IProtocolAdaptersService ProtocolAdaptersService { get; }
    private IActionCreationService ActionCreationService { get; }
    private IProtocolAdapterApiInstanceStatusConsensusService ProtocolAdapterApiInstanceStatusConsensusService { get; }
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Removes the protocol adapter ids provided, assuming they belong to the passed in cluster protocol adapter id, and reassigns the devices they were assigned to to another physical protocol adapter.
    /// </summary>
    /// <param name="protocolAdapterIdsToRemove">Ids of protocol adapters to be removed.</param>
    /// <param name="clusterProtocolAdapterId">Id of the virtual protocol adapter cluster the physical protocol adapters belong to.</param>
    /// <param name="protocolAdapterComponentType">Component type of the PA cluster.</param>
    /// <returns></returns>
    public async Task RemoveProtocolAdaptersAsync(IEnumerable<int> protocolAdapterIdsToRemove, int clusterProtocolAdapterId, ComponentType protocolAdapterComponentType)
    {
        // Fetching the cluster entry creates it if absent, so removal on an unknown cluster still
        // allocates an empty entry before doing the work.
        var clusterInfo = GetClusterAssignedDeviceInfo(clusterProtocolAdapterId, protocolAdapterComponentType);
        // Held across the whole loop so that no assignment or state update on this cluster can
        // interleave with the reassignments.
        await clusterInfo.Semaphore.WaitAsync().ConfigureAwait(false);

        try
        {
            foreach (var protocolAdapterId in protocolAdapterIdsToRemove)
            {
                if (protocolAdapterId == clusterProtocolAdapterId)
                {
                    // Dropping the cluster's entry from the dictionary does not stop this loop: it
                    // keeps using the captured clusterInfo, but later calls for this cluster start
                    // from a fresh, empty entry.
                    ClusterAssignedDeviceInfo.TryRemove(clusterProtocolAdapterId, out _);
                }
                
                var protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterById(protocolAdapterId);
                // Each removed adapter's devices are redistributed among the adapters still
                // tracked in clusterInfo. An adapter with no tracking entry is only logged and
                // skipped.
                await ReassignDevicesFromDroppedPaAsync(clusterInfo, protocolAdapter).ConfigureAwait(false);
            }
        }
        finally
        {
            clusterInfo.Semaphore.Release();
        }
    }

    /// <summary>
    /// Gets whether this protocol adapter is of the type that is tracked by this service
    /// </summary>
    /// <param name="protocolAdapterId"></param>
    /// <returns></returns>
    public bool ProtocolAdapterUsesAssignedDevices(int protocolAdapterId)
    {
        var protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterById(protocolAdapterId);
        // A null result from the lookup is treated as not using assigned devices rather than as an
        // error.
        return protocolAdapter != null && protocolAdapter.UsesAssignedDevices();
    }

    /// <summary>
    /// Gets whether this protocol adapter is of the type that is tracked by this service
    /// </summary>
    /// <param name="protocolAdapterId"></param>
    /// <returns></returns>
    public bool ProtocolAdapterUsesAssignedDevices(string protocolAdapterId)
    {
        var protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterByInternalId(protocolAdapterId);
        return protocolAdapter != null && protocolAdapter.UsesAssignedDevices();
    }

    public async Task AssignDevicesToClusterAsync(int clusterProtocolAdapterId, ComponentType protocolAdapterComponentType, string apiId, string apiInstanceAddress, IList<string> deviceInternalIds)
    {
        // An empty or null request returns before the semaphore is touched, so no cluster entry is
        // created for it.
        if (deviceInternalIds == null || deviceInternalIds.Count == 0)
        {
            return;
        }

        var clusterInfo = GetClusterAssignedDeviceInfo(clusterProtocolAdapterId, protocolAdapterComponentType);
        await clusterInfo.Semaphore.WaitAsync().ConfigureAwait(false);

        try
        {
            Log.Debug("Beginning assignment of {Count} devices to PA cluster with ID {ClusterProtocolAdapterId}", deviceInternalIds.Count, clusterProtocolAdapterId);
            // Only devices not already owned by some adapter for this same API ID and instance
            // address are kept, with duplicates removed. Devices owned under a different source do
            // not count as assigned here.
            var unassignedDevices = clusterInfo.GetUnassignedDevices(apiId, apiInstanceAddress, deviceInternalIds);
            
            if (unassignedDevices.Count == 0)
            {
                Log.Debug("All {Count} devices are already assigned to PA cluster with ID {ClusterProtocolAdapterId}", deviceInternalIds.Count, clusterProtocolAdapterId);
                return;
            }
            
            // Null or empty means no adapter can take the devices, either because none is
            // available or none can reach this API instance. The devices then stay unassigned
            // until a later call.
            var numDevicesToAssign = await GetNumberOfDevicesToAssignToEachPaAsync(clusterInfo, unassignedDevices.Count, apiId, apiInstanceAddress).ConfigureAwait(false);
            
            if (numDevicesToAssign == null || numDevicesToAssign.Count == 0)
            {
                return;
            }

            // The dictionary's per-adapter counts are applied to unassignedDevices in enumeration
            // order, so the counts must add up to unassignedDevices.Count for every device to be
            // placed.
            FinalizeAssigningDevicesToPas(clusterInfo, numDevicesToAssign, unassignedDevices, apiId, apiInstanceAddress);
            Log.Debug("Finished assigning {Count} devices to PA cluster with ID {ClusterProtocolAdapterId}", deviceInternalIds.Count, clusterProtocolAdapterId);
        }
        catch (Exception e)
        {
            // Failures are logged and swallowed, so callers never see an exception. The semaphore
            // is still released in finally.
            Log.Error(e, "Exception when assigning devices to cluster");
        }
        finally
        {
            clusterInfo.Semaphore.Release();
        }
    }

    /// <summary>
    /// Returns (true, id) when the device is found or newly placed, and (false, 0) otherwise.
    /// Placement happens only when tryAssignDeviceIfNotCurrentlyAssigned is true.
    /// </summary>
    public async Task<(bool deviceConfigured, int protocolAdapterId)> TryGetProtocolAdapterAssignedToDeviceAsync(int clusterProtocolAdapterId, ComponentType clusterProtocolAdapterComponentType, string apiId, string apiInstanceAddress, string deviceInternalId, bool tryAssignDeviceIfNotCurrentlyAssigned = true)
    {
        var protocolAdapterId = 0;
        var clusterInfo = GetClusterAssignedDeviceInfo(clusterProtocolAdapterId, clusterProtocolAdapterComponentType);
        await clusterInfo.Semaphore.WaitAsync().ConfigureAwait(false);

        try
        {
            // The reverse index can still list adapters whose tracking entry has been removed. The
            // inner TryGetValue skips those, so only available adapters can be returned as owners.
            if (clusterInfo.ApiIdAndApiInstanceAddressToPhysicalProtocolAdapters.TryGetValue((apiId, apiInstanceAddress), out var physicalProtocolAdapterIds))
            {
                // Note that we have to check every physical PA; the protocol adapter might be located on a PA that we've already
                // removed from our list of physical PAs, and we cannot reassign it unless we know whether it is currently on another
                // PA that we're aware of
                // We could keep a mapping of device ID to list of PAs and do a faster lookup, but since this is only supposed to
                // be called as memory cached devices expire this should be a rare occurrence
                foreach (var physicalProtocolAdapterId in physicalProtocolAdapterIds)
                {
                    if (clusterInfo.AssignedDevicesByAvailablePhysicalProtocolAdapters.TryGetValue(physicalProtocolAdapterId, out var protocolAdapterAssignedDeviceInfo))
                    {
                        if (protocolAdapterAssignedDeviceInfo.TryGetDevicesAssignedToPaByApiIdAndApiInstanceAddress(apiId, apiInstanceAddress, out var devicesAssignedToAdapter))
                        {
                            if (devicesAssignedToAdapter.Contains(deviceInternalId))
                            {
                                protocolAdapterId = physicalProtocolAdapterId;
                                return (true, protocolAdapterId);
                            }
                        }
                    }
                }
            }

            // With assignment disabled, a missing device is reported as unconfigured and no state
            // changes.
            if (!tryAssignDeviceIfNotCurrentlyAssigned)
            {
                Log.Warning("Device {DeviceInternalId} is not currently assigned to a physical PA, will not attempt to assign it", deviceInternalId);
                return (false, protocolAdapterId);
            }
            
            Log.Information("Device {DeviceInternalId} is not currently assigned to a physical PA, attempting to assign it", deviceInternalId);

            // Asking for a single device makes the allocator return exactly one entry, the
            // least-loaded reachable adapter, holding the whole count.
            var numDevicesToAssign = await GetNumberOfDevicesToAssignToEachPaAsync(clusterInfo, 1, apiId, apiInstanceAddress).ConfigureAwait(false);
                
            if (numDevicesToAssign == null || numDevicesToAssign.Count == 0)
            {
                Log.Warning("Unable to assign device {DeviceInternalId} to a physical PA", deviceInternalId);
                return (false, protocolAdapterId);
            }
                
            // The collection expression builds a one-element collection, so the single allocation
            // entry takes exactly this device.
            FinalizeAssigningDevicesToPas(clusterInfo, numDevicesToAssign, [deviceInternalId], apiId, apiInstanceAddress);
            Log.Information("Successfully assigned device {DeviceInternalId} to a physical PA", deviceInternalId);
            // Because the allocation for one device has exactly one entry, First() is the adapter
            // that was just given the device.
            protocolAdapterId = numDevicesToAssign.First().Key.ProtocolAdapterId;
            
            return (true, protocolAdapterId);
        }
        finally
        {
            clusterInfo.Semaphore.Release();
        }
    }

    /// <summary>
    /// Only adapters that use assigned devices and belong to a cluster are handled; other updates
    /// return without taking any lock.
    /// </summary>
    public async Task OnProtocolAdapterClusterStateUpdateAsync(ProtocolAdapter protocolAdapter, ProtocolAdapterClusterState newState)
    {
        if (protocolAdapter == null || !protocolAdapter.UsesAssignedDevices() || !protocolAdapter.ClusterProtocolAdapterId.HasValue)
        {
            return;
        }

        var clusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId.Value;
        var clusterInfo = GetClusterAssignedDeviceInfo(clusterProtocolAdapterId, protocolAdapter.ComponentType);

        await clusterInfo.Semaphore.WaitAsync().ConfigureAwait(false);

        try
        {
            Log.Debug("Received protocol adapter cluster state update for protocol adapter {ProtocolAdapterInternalId} to {ProtocolAdapterClusterState}", protocolAdapter.InternalId, newState);

            // TryAdd succeeds only the first time an adapter is seen as available. Repeated
            // Available updates for an adapter already tracked do not trigger another rebalance.
            if (newState == ProtocolAdapterClusterState.Available && clusterInfo.AssignedDevicesByAvailablePhysicalProtocolAdapters.TryAdd(protocolAdapter.Id, new ProtocolAdapterAssignedDeviceInfo(protocolAdapter.ClusterPaWeight)))
            {
                // The new adapter starts with zero devices, so it can never be among the donors
                // chosen in the threshold pass.
                await ReassignDevicesFromPasThatExceedThresholdToNewPaAsync(clusterInfo, protocolAdapter).ConfigureAwait(false);
            }
            else if (newState != ProtocolAdapterClusterState.Available && clusterInfo.AssignedDevicesByAvailablePhysicalProtocolAdapters.ContainsKey(protocolAdapter.Id))
            {
                // Only an adapter that is currently tracked is drained, so repeated non-available
                // updates do nothing after the first.
                await ReassignDevicesFromDroppedPaAsync(clusterInfo, protocolAdapter).ConfigureAwait(false);
            }
        }
        finally
        {
            clusterInfo.Semaphore.Release();
        }
    }
    
    public async Task OnProtocolAdapterClusterRoleChangeAsync(ProtocolAdapter protocolAdapter, ClusterPaRole newRole)
    {
    }
    
     /// <summary>
     /// Runs in two phases: first choose which devices move, then unassign them from their donors
     /// and add them to the new adapter. Enumerating a donor's DevicesAssigned while
     /// ExceptUnassignedDevices removes keys from the same dictionary would throw, which is why the
     /// phases are separate.
     /// </summary>
     private async Task ReassignDevicesFromPasThatExceedThresholdToNewPaAsync(ClusterAssignedDeviceInfoInternal clusterInfo, ProtocolAdapter newProtocolAdapter)
    {
        // Donors are adapters above their weighted threshold, most loaded per unit of weight
        // first, with lighter weights first on ties. The division is in double because PaWeight is
        // a double of at least 1.
        var protocolAdaptersExceedingThreshold = clusterInfo.AssignedDevicesByAvailablePhysicalProtocolAdapters
            .Where(kvp => kvp.Value.TotalNumDevicesAssignedToPa > GetDeviceThresholdForPa(kvp.Value.PaWeight))
            .OrderByDescending(kvp => kvp.Value.TotalNumDevicesAssignedToPa / kvp.Value.PaWeight)
            .ThenBy(kvp => kvp.Value.PaWeight)
            .ToList();

        if (protocolAdaptersExceedingThreshold.Count == 0)
        {
            return;
        }

        Log.Information("Reassigning devices from protocol adapters who exceed the internal threshold to protocol adapter {InternalId}", newProtocolAdapter.InternalId);
        // The new adapter's own threshold caps how many devices it receives in total from all
        // donors together.
        var newPaThreshold = GetDeviceThresholdForPa(newProtocolAdapter.ClusterPaWeight);
        var totalDevicesReassigned = 0;
        // Keyed by source and donor ID; the values are fresh copies so they remain valid after the
        // donor's live sets are reduced.
        var allDevicesBeingReassigned = new Dictionary<(string ApiId, string ApiInstanceAddress, int PaId), HashSet<string>>();
        
        foreach (var (paId, protocolAdapterAssignedDeviceInfo) in protocolAdaptersExceedingThreshold)
        {
            var numDeviceThresholdForPa = GetDeviceThresholdForPa(protocolAdapterAssignedDeviceInfo.PaWeight);
            // Example: with a base of 1000, a donor of weight 1 holding 1300 devices has an excess
            // of 300.
            var numDevicesExceededPaExceedsItsThresholdBy = protocolAdapterAssignedDeviceInfo.TotalNumDevicesAssignedToPa - numDeviceThresholdForPa;
            
            foreach (var kvp in protocolAdapterAssignedDeviceInfo.DevicesAssigned)
            {
                var (apiId, apiInstanceAddress) = kvp.Key;
                var assignedDeviceSet = kvp.Value;
                // A donor's devices for a source that the new member cannot reach are left out
                // of the move entirely.
                if (clusterInfo.ClusterSupportsApiInstanceConsensus &&
                    !await ProtocolAdapterApiInstanceStatusConsensusService.IsApiInstanceReachableByProtocolAdapterAsync(clusterInfo.ClusterProtocolAdapterId, newProtocolAdapter.Id, apiId, apiInstanceAddress).ConfigureAwait(false))
                {
                    // Skipping this source leaves those devices with the donor. The remaining
                    // sources of the same donor are still considered.
                    Log.Debug($"Physical protocol adapter with ID {newProtocolAdapter.Id} for cluster with ID {clusterInfo.ClusterProtocolAdapterId} cannot currently reach API instance {apiInstanceAddress} with API ID {apiId}, will not assign it any devices belonging to this API instance until it becomes reachable");
                    continue;
                }
                
                // Budget still open on the new adapter. For example, with a threshold of 1000 and
                // 700 devices already taken, at most 300 more can be taken.
                var remainingNumDevicesBeforeReachingThreshold = newPaThreshold - totalDevicesReassigned;
                
                // Determine how many devices to reassign from this PA
                var numDevicesToReassignFromPa = Math.Min(numDevicesExceededPaExceedsItsThresholdBy, remainingNumDevicesBeforeReachingThreshold);
                // HashSet order is unspecified, so which devices move is arbitrary. ToHashSet
                // makes a copy that is independent of the donor's set.
                var devicesToReassign = assignedDeviceSet.Take(numDevicesToReassignFromPa).ToHashSet();
                
                allDevicesBeingReassigned[(apiId, apiInstanceAddress, paId)] = devicesToReassign;
                totalDevicesReassigned += devicesToReassign.Count;
                
                // Once the new adapter's budget is used up, the inner loop stops and the check
                // below ends the donor loop too.
                if (totalDevicesReassigned >= newPaThreshold)
                {
                    break;
                }
            }
            
            if (totalDevicesReassigned >= newPaThreshold)
            {
                break;
            }
        }
        
        // Second phase: applies each chosen batch, telling the donor first and then moving the
        // batch in the local maps.
        foreach (var kvp in allDevicesBeingReassigned)
        {
            var (apiInstanceAddress, apiId, paId) = kvp.Key;
            var assignedDeviceSet = kvp.Value;
            
            // A donor no longer tracked is skipped entirely, and its batch is not given to the new
            // adapter either.
            if (clusterInfo.AssignedDevicesByAvailablePhysicalProtocolAdapters.TryGetValue(paId, out var existingPaInfo))
            {
                // The donor is told about the whole batch;
                // SendBatchedUnassignedDeviceMessagesToPaAsync logs its own failures instead of
                // throwing, so local bookkeeping goes ahead either way.
                await SendBatchedUnassignedDeviceMessagesToPaAsync(paId, assignedDeviceSet);
                
                // A zero return means the donor holds nothing more for this source, so it is
                // removed from the reverse index for that source.
                if (existingPaInfo.ExceptUnassignedDevices(apiInstanceAddress, apiId, assignedDeviceSet) == 0)
                {
                    clusterInfo.ApiIdAndApiInstanceAddressToPhysicalProtocolAdapters[(apiInstanceAddress, apiId)].Remove(paId);
                }
                
                // A donor left with no devices at all is dropped from the available adapters.
                if (existingPaInfo.TotalNumDevicesAssignedToPa == 0)
                {
                    clusterInfo.AssignedDevicesByAvailablePhysicalProtocolAdapters.Remove(paId);
                }
                
                // Assign devices to the new PA
                FinalizeAssigningDevicesToPa(clusterInfo,
                    new ResourceAllocationResultsKey(newProtocolAdapter.Id, newProtocolAdapter.ClusterPaWeight),
                    newProtocolAdapter.InternalId,
                    assignedDeviceSet,
                    apiInstanceAddress,
                    apiId);
            }
        }
        
        // The total counts the devices chosen in the first phase, including any whose donor was
        // skipped in the second.
        Log.Information("Finished reassigning {TotalDevicesReassigned} devices to protocol adapter {InternalId} after threshold check", totalDevicesReassigned, newProtocolAdapter.InternalId);
    }

    /// <summary>
    /// Reassigns devices away from the specified dropped protocol adapter, then removes its assigned device tracking.
    /// </summary>
    /// <param name="clusterInfo"></param>
    /// <param name="protocolAdapter">Dropped protocol adapter to reassign devices away from.</param>
    /// <returns></returns>
    private async Task ReassignDevicesFromDroppedPaAsync(ClusterAssignedDeviceInfoInternal clusterInfo, ProtocolAdapter protocolAdapter)
    {
        var protocolAdapterId = protocolAdapter.Id;
        Log.Information("Reassigning devices from dropped protocol adapter {ProtocolAdapterInternalId}, name {ProtocolAdapterName}", protocolAdapter.InternalId, protocolAdapter.Name);

        // Removing the adapter first keeps it out of the candidates that
        // GetNumberOfDevicesToAssignToEachPaAsync considers below.
        if (!clusterInfo.AssignedDevicesByAvailablePhysicalProtocolAdapters.Remove(protocolAdapterId, out var devicesToReassign))
        {
            Log.Warning("Dropped protocol adapter {ProtocolAdapterInternalId}, name {ProtocolAdapterName} is missing or already had its devices reassigned; skipping", protocolAdapter.InternalId, protocolAdapter.Name);
            return;
        }

        // The entry is removed even when it is empty, so the adapter is no longer treated as
        // available.
        if (devicesToReassign.TotalNumDevicesAssignedToPa == 0)
        {
            Log.Debug("No devices to reassign from dropped protocol adapter {ProtocolAdapterInternalId}, name {ProtocolAdapterName}", protocolAdapter.InternalId, protocolAdapter.Name);
            return;
        }
        
        // With no adapters left, the reverse index is emptied and the dropped adapter's devices
        // are not carried anywhere. Later assignment calls then see them as unassigned.
        if (clusterInfo.AssignedDevicesByAvailablePhysicalProtocolAdapters.Count == 0)
        {
            Log.Debug("Dropped protocol adapter {ProtocolAdapterInternalId} is the last protocol adapter in the cluster to go offline", protocolAdapter.InternalId);
            
            // The other components expect that this value is null when all PAs are gone
            clusterInfo.ApiIdAndApiInstanceAddressToPhysicalProtocolAdapters.Clear();
            return;
        }
        
        // Each source is redistributed separately because reachability can differ per API
        // instance. A source that no remaining adapter can reach is skipped, and its devices are
        // not tracked anywhere afterwards.
        foreach (var kvp in devicesToReassign.DevicesAssigned)
        {
            var apiId = kvp.Key.ApiId;
            var apiInstanceAddress = kvp.Key.ApiInstanceAddress;
            // The dropped adapter's ID stays in the reverse index for each source. Lookups ignore
            // it because it no longer has a tracking entry.
            var numDevicesToAssign = await GetNumberOfDevicesToAssignToEachPaAsync(clusterInfo, kvp.Value.Count, apiId, apiInstanceAddress).ConfigureAwait(false);
            if (numDevicesToAssign == null || numDevicesToAssign.Count == 0)
            {
                continue;
            }

            FinalizeAssigningDevicesToPas(clusterInfo, numDevicesToAssign, kvp.Value, apiId, apiInstanceAddress);
        }
        
        Log.Information("Finished reassigning {ValueTotalNumDevicesAssignedToPa} devices from dropped protocol adapter {ProtocolAdapterInternalId}, name {ProtocolAdapterName}", devicesToReassign.TotalNumDevicesAssignedToPa, protocolAdapter.InternalId, protocolAdapter.Name);
    }
    
    /// <summary>
    /// The consensus-support flag is fixed when the entry is first created, from the component type
    /// passed on that call; later calls with another type do not change it.
    /// </summary>
    private ClusterAssignedDeviceInfoInternal GetClusterAssignedDeviceInfo(int clusterProtocolAdapterId, ComponentType clusterPaComponentType)
    {
        return ClusterAssignedDeviceInfo.GetOrAdd(clusterProtocolAdapterId, _ => new ClusterAssignedDeviceInfoInternal(clusterProtocolAdapterId, ProtocolAdapters.ProtocolAdapterApiInstanceStatusConsensusService.ProtocolAdapterSupportsApiInstanceConsensus(clusterPaComponentType)));
    }
    
    /// <summary>
    /// Walks the allocation in dictionary order and gives each adapter the next slice of the device
    /// collection. Zero-count entries take no slice.
    /// </summary>
    private void FinalizeAssigningDevicesToPas(
        ClusterAssignedDeviceInfoInternal clusterInfo,
        Dictionary<ResourceAllocationResultsKey, int> numDevicesToAssignToEachPa, 
        ICollection<string> uniqueUnassignedDevices,
        string apiId,
        string apiInstanceAddress)
    {
        var startIndex = 0;
        foreach (var (resultsKey, numDevicesToAssign) in numDevicesToAssignToEachPa)
        {
            if (numDevicesToAssign == 0)
            {
                continue;
            }

            try
            {
                // An unknown adapter still receives its slice in the local maps. The "?" value is
                // used only in log messages.
                var paInternalId = ProtocolAdaptersService.GetProtocolAdapterById(resultsKey.ProtocolAdapterId)?.InternalId;
                if (paInternalId == null)
                {
                    Log.Warning("Attempted to assign {NumDevicesToAssign} devices to a nonexistent PA with ID {PaKeyProtocolAdapterId}; devices will be reassigned to an available PA in an upcoming pass", numDevicesToAssign, resultsKey.ProtocolAdapterId);
                    paInternalId = "?";
                }

                // Skip/Take relies on the collection enumerating in the same order each time.
                // Example: counts 8 and 4 over 12 devices give items 0–7 to the first adapter and
                // items 8–11 to the second.
                var unassignedDevices = uniqueUnassignedDevices.Skip(startIndex).Take(numDevicesToAssign).ToHashSet();
                FinalizeAssigningDevicesToPa(clusterInfo, resultsKey, paInternalId, unassignedDevices, apiId, apiInstanceAddress);
                // The offset advances only after a successful slice. If an exception is logged,
                // the next adapter starts at the same offset and receives devices meant for the
                // failed one.
                startIndex += numDevicesToAssign;
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception when finalizing device assignment to PAs");
            }
        }
    }

    /// <summary>
    /// The passed set may become the adapter's live set for this source, through the constructor or
    /// through UnionAssignedDevices when no set exists yet. Callers therefore pass freshly built
    /// sets they no longer use.
    /// </summary>
    private static void FinalizeAssigningDevicesToPa(
        ClusterAssignedDeviceInfoInternal clusterInfo,
        ResourceAllocationResultsKey resultsKey, 
        string paInternalId, 
        HashSet<string> devicesToAssign,
        string apiId,
        string apiInstanceAddress)
    {
        try
        {
            // Taken before the change so the threshold warning below fires only when this
            // assignment crosses the threshold, not on every later assignment.
            var currentPaNumDevicesBeforeAssignment = GetCurrentDeviceCountForPa(clusterInfo.AssignedDevicesByAvailablePhysicalProtocolAdapters, resultsKey.ProtocolAdapterId);
            ProtocolAdapterAssignedDeviceInfo newProtocolAdapterAssignedDeviceInfo;
                    
            if (clusterInfo.AssignedDevicesByAvailablePhysicalProtocolAdapters.TryGetValue(resultsKey.ProtocolAdapterId, out var outParam))
            {
                outParam.UnionAssignedDevices(apiId, apiInstanceAddress, devicesToAssign);
                newProtocolAdapterAssignedDeviceInfo = outParam;
            }
            else
            {
                // An adapter not yet tracked is created here with this first batch. This is how an
                // adapter becomes available again after being dropped.
                newProtocolAdapterAssignedDeviceInfo =
                    clusterInfo.AssignedDevicesByAvailablePhysicalProtocolAdapters[resultsKey.ProtocolAdapterId] = new ProtocolAdapterAssignedDeviceInfo(resultsKey.ProtocolAdapterWeight, devicesToAssign, apiId, apiInstanceAddress);
            }
                    
            // Records in the reverse index that this adapter now serves this source, creating the
            // ID set for the source if it is missing.
            clusterInfo.ApiIdAndApiInstanceAddressToPhysicalProtocolAdapters.GetOrAdd((apiId, apiInstanceAddress), new HashSet<int>()).Add(resultsKey.ProtocolAdapterId);
                    
            Log.Information("Finished assigning {Count} devices to protocol adapter {PaInternalId}", devicesToAssign.Count, paInternalId);

            // Check whether this protocol adapter has reached its threshold
            var deviceThresholdForPa = GetDeviceThresholdForPa(resultsKey.ProtocolAdapterWeight);

            // Example: threshold 1000, 990 before and 1005 after logs once; a later batch starting
            // at 1005 does not log again.
            if (currentPaNumDevicesBeforeAssignment < deviceThresholdForPa && newProtocolAdapterAssignedDeviceInfo.TotalNumDevicesAssignedToPa >= deviceThresholdForPa)
            {
                Log.Warning("Protocol adapter {PaInternalId} has reached the assigned device threshold of {DeviceThresholdForPa}", paInternalId, deviceThresholdForPa);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when finalizing device assignment to PA");
        }
    }
    
    /// <summary>
    ///     Determines how many devices to assign to each physical protocol adapter based on its weight and device count
    /// </summary>
    private async Task<Dictionary<ResourceAllocationResultsKey, int>> GetNumberOfDevicesToAssignToEachPaAsync(ClusterAssignedDeviceInfoInternal clusterInfo, int numNewDevicesToAssign, string apiId, string apiInstanceAddress)
    {
        // Returning null tells every caller to leave the devices unassigned; the same log message
        // is written whether there are no adapters or no devices.
        if (clusterInfo.AssignedDevicesByAvailablePhysicalProtocolAdapters.Count == 0 || numNewDevicesToAssign == 0)
        {
            Log.Information("No protocol adapters are currently available; new devices will not be assigned until a protocol adapter comes online");
            return null;
        }

        // Starts from every available adapter and, for clusters that support consensus, narrows
        // the set to those that can reach this API instance.
        IEnumerable<KeyValuePair<int, ProtocolAdapterAssignedDeviceInfo>> currentPaAssignedDeviceCountsRaw = clusterInfo.AssignedDevicesByAvailablePhysicalProtocolAdapters;

        if (clusterInfo.ClusterSupportsApiInstanceConsensus)
        {
            var physicalPaIdsToFilterOut = await ProtocolAdapterApiInstanceStatusConsensusService.GetProtocolAdapterIdsWhichCanNotReachApiInstanceAsync(
                clusterInfo.ClusterProtocolAdapterId,
                apiId,
                apiInstanceAddress).ConfigureAwait(false);
            
            // The null-conditional makes a null result count as "no adapters to exclude".
            if (physicalPaIdsToFilterOut?.Count > 0)
            {
                currentPaAssignedDeviceCountsRaw = currentPaAssignedDeviceCountsRaw
                    .Where(kvp => !physicalPaIdsToFilterOut.Contains(kvp.Key));
            }
        }

        // Least-loaded adapters come first by Score, with larger weight factors first on ties. The
        // levelling passes rely on this ascending order.
        var currentPaAssignedDeviceCountsSorted = currentPaAssignedDeviceCountsRaw.Select(kvp => new ClusterAssignedDeviceInfo(kvp.Key, kvp.Value.PaWeight, kvp.Value.TotalNumDevicesAssignedToPa))
            .OrderBy(c => c.Score)
            .ThenByDescending(c => c.WeightFactor)
            .ToList();

        // Filtering can leave no candidates even though adapters are available.
        if (currentPaAssignedDeviceCountsSorted.Count == 0)
        {
            Log.Information("No protocol adapters are currently connected to API instance {ApiInstanceAddress}, API ID {ApiId}; new devices will not be assigned", apiInstanceAddress, apiId);
            return null;
        }

        // Shortcut: a single device, or a single candidate, goes entirely to the first adapter in
        // sorted order.
        if (numNewDevicesToAssign == 1 || currentPaAssignedDeviceCountsSorted.Count == 1)
        {
            var firstPa = currentPaAssignedDeviceCountsSorted.First();
            return
                new Dictionary<ResourceAllocationResultsKey, int>
                {
                    {
                        new ResourceAllocationResultsKey(firstPa.ProtocolAdapterId, firstPa.PaWeight), numNewDevicesToAssign
                    }
                };
        }

        // The forward pass finds how many of the least-loaded adapters to fill and by how much
        // each score step rises.
        var forwardPassInfo = ComputeEvenDeviceAllocationForwardPass(currentPaAssignedDeviceCountsSorted, numNewDevicesToAssign);
        // Only the first MaxIndexReached + 1 adapters in sorted order get entries in the result.
        var maximumPaIndex = forwardPassInfo.MaxIndexReached + 1;
        // The reverse pass writes NumNewDevicesToAssign on those adapters in the sorted list,
        // which the dictionary below then reads.
        ComputeEvenDeviceAllocationReversePass(currentPaAssignedDeviceCountsSorted, forwardPassInfo, numNewDevicesToAssign);

        return
            currentPaAssignedDeviceCountsSorted.Take(maximumPaIndex)
                .ToDictionary(c => new ResourceAllocationResultsKey(c.ProtocolAdapterId, c.PaWeight),
                    c => c.NumNewDevicesToAssign);
    }
    
    /// <summary>
    /// Raises the lowest scores level by level. Example with weight factors of 1, scores 10, 14, 20
    /// and 12 devices: step one costs ceil(4×1)=4 devices, leaving 8; step two would cost
    /// ceil(6×2)=12 ≥ 8, so the final stage is 8/2=4. Stages are {0:4, 1:4} and MaxIndexReached is
    /// 1.
    /// </summary>
    private static ClusterEvenDeviceAllocationForwardPassInfo ComputeEvenDeviceAllocationForwardPass(IList<ClusterAssignedDeviceInfo> currentPaAssignedDeviceCountsSorted, int numNewDevicesToAssign)
    {
        var forwardPassInfo = new ClusterEvenDeviceAllocationForwardPassInfo();

        void SplitRemainingDevicesAcrossPas()
        {
            // Spreads what is left evenly per unit of weight over all adapters reached so far and
            // records it as the last stage.
            var finalStageScore = numNewDevicesToAssign / forwardPassInfo.CumulativeWeightFactor;
            forwardPassInfo.StagesForReversePass[forwardPassInfo.MaxIndexReached] = finalStageScore;
        }

        for (var i = 0; i < currentPaAssignedDeviceCountsSorted.Count; i++)
        {
            var current = currentPaAssignedDeviceCountsSorted[i];
            forwardPassInfo.CumulativeWeightFactor += current.WeightFactor;
            forwardPassInfo.MaxIndexReached = i;
                    
            // If no stages remain, we need to split evenly among them
            var next = i + 1;
            // Stops at the last adapter, or when the devices left are no more than the number of
            // adapters already included.
            if (next == currentPaAssignedDeviceCountsSorted.Count || numNewDevicesToAssign <= next)
            {
                SplitRemainingDevicesAcrossPas();
                break;
            }
                    
            // We still have a candidate PA to load to, so calculate the difference in number of devices
            var currentStageScore = currentPaAssignedDeviceCountsSorted[i + 1].Score - current.Score;
                    
            // This scenario means that there are multiple PAs with the same number of devices assigned, and we don't want to
            // compute a new stage score since there wasn't one
            if (currentStageScore <= 0)
            {
                continue;
            }
                    
            // We need to know how many devices need to be loaded into all Pas combined to reach that difference
            var numDevicesToReachPaWithNextSmallerNumDevices = (int) Math.Ceiling(currentStageScore * forwardPassInfo.CumulativeWeightFactor);
                    
            // If reaching the next adapter's level would use every remaining device, the rest is
            // split at this level instead.
            if (numDevicesToReachPaWithNextSmallerNumDevices >= numNewDevicesToAssign)
            {
                SplitRemainingDevicesAcrossPas();
                break;
            }

            // A stage is recorded only after its cost has been paid, so the stored stages sum to
            // the full score rise of the lowest adapter.
            forwardPassInfo.StagesForReversePass[i] = currentStageScore;
            numNewDevicesToAssign -= numDevicesToReachPaWithNextSmallerNumDevices;
        }

        return forwardPassInfo;
    }
    
    /// <summary>
    /// Each adapter's share is the sum of the stages from its own index up to MaxIndexReached,
    /// times its weight factor. Continuing the example: index 1 gets floor(4×1)=4, and index 0
    /// takes the remaining 8, so both end at score 18.
    /// </summary>
    private static void ComputeEvenDeviceAllocationReversePass(IList<ClusterAssignedDeviceInfo> currentPaAssignedDeviceCountsSorted, ClusterEvenDeviceAllocationForwardPassInfo forwardPassInfo, int numNewDevicesToAssign)
    {
        // Then multiply each increment by the sum of all weights of PAs in that iteration to calculate how many devices to assign
        var stageScoreSum = 0d;
        // Now go in reverse order to correctly weight previous iterations
        for (var i = forwardPassInfo.MaxIndexReached; i >= 0; i--)
        {
            // Stages missing because of tied scores add nothing, so tied adapters get the same
            // cumulative rise.
            if (forwardPassInfo.StagesForReversePass.TryGetValue(i, out var stageDeviation))
            {
                stageScoreSum += stageDeviation;
            }

            var currentPaAssignedDeviceInfo = currentPaAssignedDeviceCountsSorted[i];
            // Adapters other than the first are floored and capped by what is left. Index 0 takes
            // the whole remainder so the total always matches the request.
            var numToAssign = i == 0
                // This combats a rounding error where the last PA can get 2 or 3 less devices that it requires
                ? numNewDevicesToAssign
                : Math.Min((int) Math.Floor(stageScoreSum * currentPaAssignedDeviceInfo.WeightFactor), numNewDevicesToAssign);

            // This value goes into the objects in the shared sorted list, which is how the caller
            // sees the result.
            currentPaAssignedDeviceInfo.NumNewDevicesToAssign = numToAssign;
            numNewDevicesToAssign -= numToAssign;
                    
            // Once nothing is left, lower indices are not visited, so their NumNewDevicesToAssign
            // is never set in this pass.
            if (numNewDevicesToAssign == 0)
            {
                break;
            }
        }
    }

    /// <summary>
    /// All failures, including a missing adapter, are logged and not rethrown, so callers continue
    /// with their local updates.
    /// </summary>
    private async Task SendBatchedUnassignedDeviceMessagesToPaAsync(int protocolAdapterId, ICollection<string> allDeviceInternalIdsToRemove)
    {
        ProtocolAdapter protocolAdapter = null;

        try
        {
            protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterById(protocolAdapterId);

            if (protocolAdapter == null)
            {
                Log.Error("Failed to find protocol adapter with ID {ProtocolAdapterId}", protocolAdapterId);
                return;
            }

            // Number of full batches plus one for any remainder. For example, 450 devices give 2 +
            // 1 = 3 messages of 200, 200 and 50.
            var numMessagesToSend = allDeviceInternalIdsToRemove.Count / MaxNumDevicesToUnassignPerMessage;
            var numDeviceIdsSent = 0;

            if (allDeviceInternalIdsToRemove.Count % MaxNumDevicesToUnassignPerMessage != 0)
            {
                ++numMessagesToSend;
            }
            
            for (var i = 0; i < numMessagesToSend; ++i)
            {
                // Each batch is re-enumerated from the start with Skip, so the collection must
                // keep a stable order between iterations.
                var deviceInternalIdsToRemove = allDeviceInternalIdsToRemove.Skip(numDeviceIdsSent).Take(MaxNumDevicesToUnassignPerMessage).ToHashSet();
                await SendSingleUnassignedDeviceMessageToPaAsync(protocolAdapter, deviceInternalIdsToRemove);
                numDeviceIdsSent += deviceInternalIdsToRemove.Count;
            }
            
            Log.Debug("Finished sending all device unassignment messages to protocol adapter with ID {ProtocolAdapterId}", protocolAdapterId);
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when sending device unassignment information to protocol adapter {ProtocolAdapterInternalId}", protocolAdapter?.InternalId);
        }
    }

    private async Task SendSingleUnassignedDeviceMessageToPaAsync(ProtocolAdapter protocolAdapter, HashSet<string> deviceInternalIdsToRemove)
    {
        // Builds a medium-priority ChangeAssignedDevices action whose AssignedDevicesJson
        // parameter carries the serialized list of devices the adapter should release.
        var reassignDevicesMessageAction = ActionCreationService.CreateAction("ChangeAssignedDevices", "ChangeAssignedDevices",
            new Dictionary<string, string>()
            {
                { "AssignedDevicesJson", $"OBJECT:{new ClusterAssignedDeviceInfoMessage(deviceInternalIdsToRemove).Serialize()}" }
            },
            Priorities.Medium);

        // Every message gets its own request ID, even when several batches go to the same adapter.
        var requestId = RequestIdHelper.GetNextRequestId();
        
        var protocolAdapterActionInvocation = new ProtocolAdapterActionInvocation
        {
            Action = reassignDevicesMessageAction,
            RequestId = requestId,
            ProtocolAdapterId = protocolAdapter.InternalId,
            ActionTrackingInfo = new ActionTrackingInfo()
        };

        var actionMessage = new IncomingTransactionEngineMessage
        {
            ProtocolAdapterAction = protocolAdapterActionInvocation
        };

        // The action is routed through the transaction engine, addressed to the adapter by its
        // internal ID rather than its numeric ID.
        await CommunicationService.SendMsgToTransactionEngineAsync(actionMessage, null);

        Log.Debug("Finished sending device unassignment message with {Count} devices to protocol adapter {ProtocolAdapterInternalId}", deviceInternalIdsToRemove.Count, protocolAdapter.InternalId);
    }
    
    /// <summary>
    /// An adapter that is not tracked counts as holding zero devices.
    /// </summary>
    private static int GetCurrentDeviceCountForPa(IDictionary<int, ProtocolAdapterAssignedDeviceInfo> assignedDevicesByAvailablePhysicalProtocolAdapters, int protocolAdapterId)
    {
        if (!assignedDevicesByAvailablePhysicalProtocolAdapters.TryGetValue(protocolAdapterId, out var deviceInfo))
        {
            return 0;
        }
            
        return deviceInfo.TotalNumDevicesAssignedToPa;
    }

    /// <summary>
    /// Per-cluster state. Both dictionaries are plain, not concurrent, so they may be touched only
    /// while Semaphore is held.
    /// </summary>
    protected class ClusterAssignedDeviceInfoInternal
    {
        /// <summary>
        /// One permit, so it works as an async mutex for this cluster.
        /// </summary>
        public SemaphoreSlim Semaphore { get; } = new(1, 1);
        /// <summary>
        /// Keyed by physical adapter ID. Presence in this dictionary is what makes an adapter count
        /// as available.
        /// </summary>
        public Dictionary<int, ProtocolAdapterAssignedDeviceInfo> AssignedDevicesByAvailablePhysicalProtocolAdapters { get; } = new();
        /// <summary>
        /// Reverse index from source to the adapters that hold devices from it. It can keep IDs of
        /// adapters that are no longer available, so lookups must also check the dictionary above.
        /// </summary>
        public Dictionary<(string ApiId, string ApiInstanceAddress), HashSet<int>> ApiIdAndApiInstanceAddressToPhysicalProtocolAdapters { get; } = new();
        public ClusterAssignedDeviceInfoInternal(int clusterProtocolAdapterId, bool clusterSupportsApiInstanceConsensus)
        {
            ClusterProtocolAdapterId = clusterProtocolAdapterId;
            ClusterSupportsApiInstanceConsensus = clusterSupportsApiInstanceConsensus;
        }
        
        public int ClusterProtocolAdapterId { get; }
        
        public bool ClusterSupportsApiInstanceConsensus { get; }
        
        /// <summary>
        /// Returns the requested devices minus those already held by any available adapter for this
        /// exact source.
        /// </summary>
        public ICollection<string> GetUnassignedDevices(string apiId, string apiInstanceAddress, ICollection<string> devicesToBeAssigned)
        {
            // Copying into a new set removes duplicates and leaves the caller's collection
            // untouched.
            var unassignedDevices = new HashSet<string>(devicesToBeAssigned);

            // The list of physical protocol adapters is within the context of this cluster, therefore it doesn't make
            // sense to check through every single entry to see if it's already assigned; we need to know which API
            // instance owns each device ID and then check only that group of assigned devices for this PA cluster
            if (!ApiIdAndApiInstanceAddressToPhysicalProtocolAdapters.TryGetValue((apiId, apiInstanceAddress), out var physicalPaIds))
            {
                return unassignedDevices;
            }
            
            // Now that we know who owns these devices, check only that group, but we need to check all devices across
            // all PAs in the cluster
            foreach (var physicalPaId in physicalPaIds)
            {
                if (AssignedDevicesByAvailablePhysicalProtocolAdapters.TryGetValue(physicalPaId, out var protocolAdapterAssignedDeviceInfo))
                {
                    if (protocolAdapterAssignedDeviceInfo.TryGetDevicesAssignedToPaByApiIdAndApiInstanceAddress(apiId, apiInstanceAddress, out var assignedDeviceSet))
                    {
                        // Stops early once every requested device has been found.
                        unassignedDevices.ExceptWith(assignedDeviceSet);
                        
                        if (unassignedDevices.Count == 0)
                        {
                            break;
                        }
                    }
                }
            }

            return unassignedDevices;
        }
    }

    /// <summary>
    /// One adapter's holdings per source, with a running total that every mutator keeps equal to
    /// the sum of the set sizes.
    /// </summary>
    protected class ProtocolAdapterAssignedDeviceInfo
    {
        public ProtocolAdapterAssignedDeviceInfo(double paWeight, HashSet<string> devicesAssignedToPa = null, string apiId = null, string apiInstanceAddress = null)
        {
            // Weights below 1 are raised to 1, which keeps the per-weight division in the
            // threshold pass from dividing by zero or by a fraction.
            PaWeight = Math.Max(paWeight, 1);
            
            if (devicesAssignedToPa == null)
            {
                return;
            }
            
            DevicesAssignedInternal[(apiId, apiInstanceAddress)] = devicesAssignedToPa;
            TotalNumDevicesAssignedToPa = devicesAssignedToPa.Count;
        }

        public double PaWeight { get; }
        
        public int TotalNumDevicesAssignedToPa { get; private set; }

        /// <summary>
        /// The wrapper prevents adding or removing keys from outside, but the HashSets it exposes
        /// are still the live ones.
        /// </summary>
        public IReadOnlyDictionary<(string ApiId, string ApiInstanceAddress), HashSet<string>> DevicesAssigned => DevicesAssignedInternal.AsReadOnly();

        private Dictionary<(string ApiId, string ApiInstanceAddress), HashSet<string>> DevicesAssignedInternal { get; } = new();
        
        public bool TryGetDevicesAssignedToPaByApiIdAndApiInstanceAddress(string apiId, string apiInstanceAddress, out HashSet<string> assignedDevices)
        {
            return DevicesAssignedInternal.TryGetValue((apiId, apiInstanceAddress), out assignedDevices);
        }
        
        /// <summary>
        /// The total rises only by the devices that are actually new. For example, a set of 5
        /// united with 4 IDs of which 2 are already present grows to 7 and adds 2.
        /// </summary>
        public void UnionAssignedDevices(string apiId, string apiInstanceAddress, HashSet<string> deviceSet)
        {
            if (DevicesAssignedInternal.TryGetValue((apiId, apiInstanceAddress), out var currentList))
            {
                var numCurrent = currentList.Count;
                currentList.UnionWith(deviceSet);
                var numNew = currentList.Count;
                TotalNumDevicesAssignedToPa += numNew - numCurrent;
                return;
            }

            // The caller's set is stored directly rather than copied.
            DevicesAssignedInternal[(apiId, apiInstanceAddress)] = deviceSet;
            TotalNumDevicesAssignedToPa += deviceSet.Count;
        }

        /// <summary>
        /// Indexing throws if this adapter has no set for the source, so callers must only unassign
        /// sources the adapter holds.
        /// </summary>
        public int ExceptUnassignedDevices(string apiId, string apiInstanceAddress, HashSet<string> devicesToUnassign)
        {
            var currentList = DevicesAssignedInternal[(apiId, apiInstanceAddress)];
            var before = currentList.Count;
            currentList.ExceptWith(devicesToUnassign);
            var after = currentList.Count;
            // Adds a non-positive number, so the total drops by exactly the devices that were
            // removed.
            TotalNumDevicesAssignedToPa += after - before;

            if (after == 0)
            {
                // Empty source sets are removed so that DevicesAssigned lists only sources with
                // devices.
                DevicesAssignedInternal.Remove((apiId, apiInstanceAddress));
            }
            return after;
        }
    }

    /// <summary>
    /// Identifies an allocation target; the weight travels with the ID so a new tracking entry can
    /// be created with the right weight.
    /// </summary>
    private record struct ResourceAllocationResultsKey(int ProtocolAdapterId, double ProtocolAdapterWeight);

    /// <summary>
    /// The PA may report its threshold and we'd prefer to use that instead of the default value stored in the settings
    /// whenever the PA reports that it has reached its threshold, but they need to be able to fall back to default behaviour
    /// if no number is reported (for things like Samsung KME, whose threshold is just 'too many CPU messages spamming constantly')
    /// Therefore, we provided a base value 'DeviceCountReassignmentThresholdBase' based on the value in our configuration, which will be used if the protocol
    /// adapter doesn't accompany its threshold with a weight value, or if the threshold it reports is lower than the base value.
    /// </summary>
    /// <param name="paWeight"></param>
    /// <returns></returns>
    private static int GetDeviceThresholdForPa(double paWeight)
    {
        // Scales the base by weight and rounds up, but never returns less than the base. With a
        // base of 1000: weight 1.5 gives 1500, and weight 0.5 gives 500, raised to 1000.
        return (int)Math.Max(Math.Ceiling(DeviceCountReassignmentThresholdBase * paWeight), DeviceCountReassignmentThresholdBase);
    }
}
