/*
 * Tracks, for each cluster protocol adapter, which physical member adapters cannot reach which API
 * instances, and turns that into Available or OnHold cluster states for the members. Handlers for
 * device action responses, instance registration and unregistration, member initialization and
 * member disconnection update two maps under one per-cluster semaphore. The first maps an instance
 * key to the set of member ids that cannot reach it, and the second maps a member id to how many
 * instances it cannot reach. A member whose count equals the cluster's instance count is put on
 * hold, and one whose count drops below that is made available again, subject to an
 * initialize-status check for some adapter types. Query methods read the same maps to report
 * members that cannot reach an instance, or instances that no tracked member can reach.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.Reflection;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Concurrency;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.TransactionEngine.Communication;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;

/// <summary>
/// Uses a primary constructor. The adapters service supplies cluster membership, protocol instances
/// and adapter lookups, and the cluster status service receives the Available or OnHold decisions
/// made here. Consensus state exists only in memory, in ConsensusInfoByCluster.
/// </summary>
public class ProtocolAdapterApiInstanceStatusConsensusService(IProtocolAdaptersService protocolAdaptersService,
    IProtocolAdapterClusterStatusService protocolAdapterClusterStatusService) :
        IProtocolAdapterApiInstanceStatusConsensusService
{
    /// <summary>
    /// Static logger whose context is the declaring type, found through reflection.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Only adapter component types in this set take part in consensus. The device-response,
    /// registration and public unregistration handlers return without touching state for any other
    /// type.
    /// </summary>
    private static readonly HashSet<ComponentType> ProtocolAdaptersSupportingApiInstanceConsensus = [(ComponentType)5];

    /// <summary>
    /// For physical adapters of these types, a status change is withheld until the adapter reports
    /// that all its protocols are initialized.
    /// </summary>
    private static readonly HashSet<ComponentType> ProtocolAdaptersRequiringAllProtocolsToBeInitializedForFinalStatus =
        [(ComponentType)7, (ComponentType)12, (ComponentType)17, (ComponentType)18];

    /// <summary>
    /// Holds one consensus record per cluster adapter id. Each method creates the record with
    /// GetOrAdd on first use, so later code can assume it exists.
    /// </summary>
    private ConcurrentDictionary<int, ClusterConsensusInfo> ConsensusInfoByCluster { get; } = new();

    /// <summary>
    /// Shared pool for the temporary pair array built in OnPaInitializeSuccess. A rented array can
    /// be longer than requested, so only a segment of the requested length is used.
    /// </summary>
    private ArrayPool<ApiIdAndInstanceAddressPair> ApiIdAndInstanceAddressPairPool { get; } = ArrayPool<ApiIdAndInstanceAddressPair>.Shared;

    private IProtocolAdaptersService ProtocolAdaptersService { get; } = protocolAdaptersService;

    private IProtocolAdapterClusterStatusService ProtocolAdapterClusterStatusService { get; } = protocolAdapterClusterStatusService;

    public static bool ProtocolAdapterSupportsApiInstanceConsensus(ComponentType paType) =>
        ProtocolAdaptersSupportingApiInstanceConsensus.Contains(paType);

    /// <summary>
    /// Returns a map from API id to the instance addresses that every tracked member cannot reach.
    /// The map is empty when some counted member is not tracked, and the method returns null when
    /// the calculation throws.
    /// </summary>
    public async Task<IDictionary<string, HashSet<string>>?> GetUniversallyUnreachableApiInstancesForClusterAsync(int clusterProtocolAdapterId)
    {
        // Membership is counted from the adapters service before the semaphore is taken, not from
        // the consensus maps. Only Available and OnHold members are counted.
        int numAvailableAndOnHoldPasInCluster = ProtocolAdaptersService.GetClusterMembers(clusterProtocolAdapterId)
            .Count(pa => pa.ClusterState == ProtocolAdapterClusterState.Available || pa.ClusterState == ProtocolAdapterClusterState.OnHold);
        var consensusInfo = ConsensusInfoByCluster.GetOrAdd(clusterProtocolAdapterId, _ => new ClusterConsensusInfo());
        await consensusInfo.ClusterSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            return consensusInfo.CalculateUniversallyUnreachableApiInstances(numAvailableAndOnHoldPasInCluster);
        }
        catch (Exception e)
        {
            // A failure is logged and returned as null, which callers can tell apart from an empty
            // dictionary meaning that nothing is universally unreachable.
            Log.Error(e, "Exception when fetching universally unreachable API instances for cluster with ID {ClusterProtocolAdapterId}", clusterProtocolAdapterId);
            return null;
        }
        finally
        {
            // Released in finally, so an exception cannot leave the cluster locked for later
            // callers.
            consensusInfo.ClusterSemaphore.Release();
        }
    }

    /// <summary>
    /// Returns a copy of the member ids recorded as unable to reach the instance, or null when
    /// there is no record or the lookup throws. It reads the concurrent map without waiting on the
    /// cluster semaphore. Because the result is a copy, later changes to the set do not show
    /// through it.
    /// </summary>
    public async Task<HashSet<int>?> GetProtocolAdapterIdsWhichCanNotReachApiInstanceAsync(int clusterProtocolAdapterId, string apiId, string apiInstanceAddress)
    {
        var consensusInfo = ConsensusInfoByCluster.GetOrAdd(clusterProtocolAdapterId, _ => new ClusterConsensusInfo());
        try
        {
            var apiIdAndInstanceTuple = new ApiIdAndInstanceAddressPair(apiId, apiInstanceAddress);
            if (consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters.TryGetValue(apiIdAndInstanceTuple, out var physicalPaIds))
            {
                return physicalPaIds.ToHashSet();
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when fetching physical PAs which have unreachable API instances " +
                "for cluster with ID {ClusterProtocolAdapterId}, API ID {ApiId}, API instance {ApiInstanceAddress}",
                clusterProtocolAdapterId, apiId, apiInstanceAddress);
        }
        return null;
    }

    /// <summary>
    /// An instance with no record, a record that lacks this member, or a lookup that throws all
    /// count as reachable, ending in true.
    /// </summary>
    public async Task<bool> IsApiInstanceReachableByProtocolAdapterAsync(int clusterProtocolAdapterId, int physicalProtocolAdapterId, string apiId, string apiInstanceAddress)
    {
        var consensusInfo = ConsensusInfoByCluster.GetOrAdd(clusterProtocolAdapterId, _ => new ClusterConsensusInfo());
        try
        {
            var apiIdAndInstanceTuple = new ApiIdAndInstanceAddressPair(apiId, apiInstanceAddress);
            if (consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters.TryGetValue(apiIdAndInstanceTuple, out var physicalPaIds))
            {
                return !physicalPaIds.Contains(physicalProtocolAdapterId);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when determining if physical PA with ID {PhysicalProtocolAdapterId} for cluster with ID {ClusterProtocolAdapterId}, API ID {ApiId} can reach API instance {ApiInstanceAddress}",
                physicalProtocolAdapterId, clusterProtocolAdapterId, apiId, apiInstanceAddress);
        }
        return true;
    }

    /// <summary>
    /// Applies one member's action result to the reachability maps. A success can clear an
    /// unreachable mark, and a protocol processing error can add one.
    /// </summary>
    public async Task OnDeviceActionResponseAsync(ActionResponse response)
    {
        try
        {
            // Only successes, and failures where the adapter reports a protocol processing error
            // (its API instance not reachable), change reachability. Every other error code is ignored.
            if (!response.Success && response.ErrorCode != (uint)ErrorCodes.ProtocolProcessingError)
            {
                return;
            }
            // The response names the cluster adapter by internal id. Processing continues only for
            // cluster adapters of a consensus type.
            var pa = ProtocolAdaptersService.GetProtocolAdapterByInternalId(response.ProtocolAdapterInternalId);
            if (pa is null || !pa.IsCluster() || !ProtocolAdapterSupportsApiInstanceConsensus(pa.ComponentType))
            {
                return;
            }
            // The physical member is looked up separately. The numeric ids of the cluster and the
            // member, not the internal ids, are the keys used in the maps.
            var physicalPa = ProtocolAdaptersService.GetProtocolAdapterByInternalId(response.PhysicalProtocolAdapterInternalId);
            int clusterProtocolAdapterId = pa.Id;
            int physicalProtocolAdapterId = physicalPa.Id;
            var consensusInfo = ConsensusInfoByCluster.GetOrAdd(clusterProtocolAdapterId, _ => new ClusterConsensusInfo());
            await consensusInfo.ClusterSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The key pairs the protocol internal id with the instance address, the same key
                // shape used by registration and initialization.
                var apiIdAndInstanceTuple = new ApiIdAndInstanceAddressPair(response.ProtocolInternalId, response.ProtocolInstanceAddress);
                if (response.Success)
                {
                    // A success matters only if this member was recorded as unable to reach the
                    // instance; otherwise the maps already agree.
                    if (!consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters.TryGetValue(apiIdAndInstanceTuple, out var unreachableByPhysicalPaIds) ||
                        !unreachableByPhysicalPaIds.Contains(physicalProtocolAdapterId))
                    {
                        return;
                    }
                    // Keeps both maps in step. The member leaves the instance's set, the set is
                    // dropped when empty, and the member's counter falls by one and is removed at
                    // zero. Example: set {4} and counter 1 for member 4; a success removes both
                    // the key and the counter entry.
                    unreachableByPhysicalPaIds.Remove(physicalProtocolAdapterId);
                    if (unreachableByPhysicalPaIds.Count == 0)
                    {
                        consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters.TryRemove(apiIdAndInstanceTuple, out _);
                    }
                    // The indexer expects a counter entry to exist. Every path shown that adds a
                    // member to an instance set also creates or increments its counter.
                    consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances[physicalProtocolAdapterId]--;
                    if (consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances[physicalProtocolAdapterId] == 0)
                    {
                        consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances.Remove(physicalProtocolAdapterId);
                    }
                    // Requests Available after a success; the helper may still skip the update for
                    // types that need all protocols initialized.
                    await VerifyPhysicalPaProtocolInitializeStatusAndUpdateClusterStatusAsync(physicalProtocolAdapterId, 
                        ProtocolAdapterClusterState.Available).ConfigureAwait(false);
                    return;
                }
                else
                {
                    // The member joins the instance's set. If Add returns false, the failure was
                    // already counted, so a repeated error does not raise the counter twice.
                    var unreachableByPhysicalPaIds = consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters.GetOrAdd(apiIdAndInstanceTuple, _ => new());
                    if (!unreachableByPhysicalPaIds.Add(physicalProtocolAdapterId))
                    {
                        return;
                    }
                    // Creates the counter at zero when absent, so the increment below always finds
                    // an entry.
                    consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances.GetOrAdd(physicalProtocolAdapterId, 0);
                    int numUnreachableApiInstances = ++consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances[physicalProtocolAdapterId];
                    // OnHold is requested only when the member's count equals the cluster's
                    // instance count, meaning it reaches none of them. Example: with 3 instances
                    // and 2 failures already recorded, a third distinct failure gives 3 == 3.
                    if (GetNumberOfProtocolInstancesForPaCluster(clusterProtocolAdapterId) == numUnreachableApiInstances)
                    {
                        await VerifyPhysicalPaProtocolInitializeStatusAndUpdateClusterStatusAsync(physicalProtocolAdapterId, 
                            ProtocolAdapterClusterState.OnHold).ConfigureAwait(false);
                    }
                    return;
                }
            }
            finally
            {
                consensusInfo.ClusterSemaphore.Release();
            }
        }
        catch (Exception e)
        {
            // Null-conditional access keeps this log call from throwing when the response itself
            // is null.
            Log.Error(e, "Exception when processing device action response {ResponseActionId} for protocol adapter {ResponseProtocolAdapterInternalId}, device ID {ResponseDeviceInternalId}, API ID {ResponseProtocolInternalId}, API instance address {ResponseProtocolInstanceAddress}", response?.ActionId, response?.ProtocolAdapterInternalId, response?.DeviceInternalId, response?.ProtocolInternalId, response?.ProtocolInstanceAddress);
        }
    }

    /// <summary>
    /// Handles the result of registering one API instance across the cluster. It uses the
    /// per-member outcomes in clusterResponseMetadata to mark members as unreachable or reachable
    /// again.
    /// </summary>
    public async Task OnApiInstanceRegisterAction(int clusterProtocolAdapterId, bool isAtLeastOneSuccess, string apiId, string apiInstanceAddress,
        ActionResponseClusterMetadata clusterResponseMetadata, ComponentType paComponentType)
    {
        // When no member succeeded, nothing is recorded for the instance.
        if (!isAtLeastOneSuccess)
        {
            return;
        }
        if (!ProtocolAdapterSupportsApiInstanceConsensus(paComponentType))
        {
            // Unlike the device-response path, an unsupported type here is logged as an error
            // before returning.
            Log.Error("Protocol adapter type {PaComponentType} does not support API instance consensus", paComponentType);
            return;
        }
        var consensusInfo = ConsensusInfoByCluster.GetOrAdd(clusterProtocolAdapterId, _ => new ClusterConsensusInfo());
        await consensusInfo.ClusterSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            var apiInstanceKey = new ApiIdAndInstanceAddressPair(apiId, apiInstanceAddress);
            // Captures the members already recorded as unable to reach this key, so that success
            // and failure below only change members whose state actually flips.
            bool somePasUsedToBeUnableToReachTheNewApiInstance = consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters.TryGetValue(apiInstanceKey,
                out var pasWhichUsedToBeUnableToReachTheInstance) && pasWhichUsedToBeUnableToReachTheInstance.Count > 0;
            // Null metadata becomes an empty item list, so every member is treated as failed.
            // Results are keyed by member internal id, and a duplicate id makes ToDictionary throw
            // into the catch below.
            var clusterMemberResponses = (clusterResponseMetadata ?? new())
                .Items.ToDictionary(k => k.MemberPaInternalId, v => v);
            // Only Available or OnHold members are judged, so members in other states gain no
            // unreachable marks.
            var clusterMemberPas = ProtocolAdaptersService.GetClusterMembers(clusterProtocolAdapterId)
                .Where(pa => pa.ClusterState == ProtocolAdapterClusterState.Available ||
                    pa.ClusterState == ProtocolAdapterClusterState.OnHold).ToList();
            // Includes the new instance even if the adapter store does not list it yet, so the
            // OnHold threshold counts it.
            int totalNumApiInstancesForClusterAfterRegistration = GetNumberOfProtocolInstancesForPaCluster(
                clusterProtocolAdapterId, apiInstanceBeingRegistered: apiInstanceKey);
            List<int> paIdsToCleanup = [];
            foreach (var pa in clusterMemberPas)
            {
                // A member with a successful response that was marked unreachable for this key is
                // reverted: its counter drops, it leaves the set, and Available is requested. A
                // successful member with no mark needs nothing.
                if (clusterMemberResponses.TryGetValue(pa.InternalId, out var memberResponse) && memberResponse.Success)
                {
                    if (somePasUsedToBeUnableToReachTheNewApiInstance && pasWhichUsedToBeUnableToReachTheInstance.Contains(pa.Id))
                    {
                        int numUnreachableApiInstances = --consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances[pa.Id];
                        if (numUnreachableApiInstances == 0)
                        {
                            // Counters that reach zero are only collected here and removed after
                            // the loop.
                            paIdsToCleanup.Add(pa.Id);
                        }
                        pasWhichUsedToBeUnableToReachTheInstance.Remove(pa.Id);
                        await VerifyPhysicalPaProtocolInitializeStatusAndUpdateClusterStatusAsync(pa.Id,
                            ProtocolAdapterClusterState.Available).ConfigureAwait(false);
                    }
                }
                else if (!somePasUsedToBeUnableToReachTheNewApiInstance || !pasWhichUsedToBeUnableToReachTheInstance.Contains(pa.Id))
                {
                    consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters.GetOrAdd(apiInstanceKey, _ => []).Add(pa.Id);
                    consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances.GetOrAdd(pa.Id, 0);
                    int numUnreachableApiInstances = ++consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances[pa.Id];
                    // Example: 2 listed instances plus this one give 3. A member already failing 2
                    // that also failed this registration reaches 3 and is put on hold.
                    if (numUnreachableApiInstances == totalNumApiInstancesForClusterAfterRegistration)
                    {
                        await VerifyPhysicalPaProtocolInitializeStatusAndUpdateClusterStatusAsync(pa.Id,
                            ProtocolAdapterClusterState.OnHold).ConfigureAwait(false);
                    }
                }
            }
            // Zero counters are dropped so those members no longer count as tracked in
            // CalculateUniversallyUnreachableApiInstances.
            foreach (int paIdToCleanup in paIdsToCleanup)
            {
                consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances.Remove(paIdToCleanup);
            }
            return;
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when processing registration action");
        }
        finally
        {
            consensusInfo.ClusterSemaphore.Release();
        }
    }

    /// <summary>
    /// Ignores null arguments, non-cluster adapters and non-consensus types. Otherwise the cluster
    /// id, protocol internal id and instance address are passed on as the key.
    /// </summary>
    public async Task OnApiInstanceUnregisterAsync(ProtocolInstance protocolInstance, ProtocolAdapter protocolAdapter, ProtocolDefinition protocol)
    {
        if (protocolInstance is null || protocolAdapter is null || protocol is null 
            || !protocolAdapter.IsCluster() || !ProtocolAdapterSupportsApiInstanceConsensus(protocolAdapter.ComponentType))
        {
            return;
        }
        await OnApiInstanceUnregisterAsync(protocolAdapter.Id, protocol.InternalId, protocolInstance.Address).ConfigureAwait(false);
    }

    /// <summary>
    /// Removes the instance's record, then re-checks every tracked member against the smaller
    /// instance count.
    /// </summary>
    private async Task OnApiInstanceUnregisterAsync(int clusterProtocolAdapterId, string apiId, string apiInstanceAddress)
    {
        var consensusInfo = ConsensusInfoByCluster.GetOrAdd(clusterProtocolAdapterId, _ => new ClusterConsensusInfo());
        await consensusInfo.ClusterSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            var apiInstanceKey = new ApiIdAndInstanceAddressPair(apiId, apiInstanceAddress);
            // Removing the key yields the members that could not reach the instance. Without a
            // record, an empty set is used, so the loop below only checks OnHold thresholds.
            if (!consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters.Remove(apiInstanceKey, out var affectedPhysicalPaIds))
            {
                affectedPhysicalPaIds = new();
            }
            // Subtracts the instance only while the store still lists it, so the total is correct
            // whether the store changes before or after this call.
            int totalNumRemainingApiInstancesForCluster = GetNumberOfProtocolInstancesForPaCluster(clusterProtocolAdapterId,
                apiInstanceBeingUnregistered: new ApiIdAndInstanceAddressPair(apiId, apiInstanceAddress));
            List<int> paIdsToCleanup = [];
            // Example: 3 instances become 2. Member A could not reach the removed instance and one
            // other, so its count goes from 2 to 1, which is below 2, and A becomes Available.
            // Member B could not reach the two remaining instances, so its count stays 2, which
            // equals 2, and B goes OnHold.
            foreach (var (paId, numUnreachable) in consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances)
            {
                if (affectedPhysicalPaIds.Contains(paId))
                {
                    int newNumUnreachableApiInstances = --consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances[paId];
                    if (newNumUnreachableApiInstances == 0)
                    {
                        paIdsToCleanup.Add(paId);
                    }
                    // With no instances left, nothing can be unreachable, so every affected member
                    // is made available.
                    if (totalNumRemainingApiInstancesForCluster == 0 || 
                        newNumUnreachableApiInstances < totalNumRemainingApiInstancesForCluster)
                    {
                        await VerifyPhysicalPaProtocolInitializeStatusAndUpdateClusterStatusAsync(paId,
                            ProtocolAdapterClusterState.Available).ConfigureAwait(false);
                    }
                }
                else if (totalNumRemainingApiInstancesForCluster != 0 && numUnreachable == totalNumRemainingApiInstancesForCluster)
                {
                    await VerifyPhysicalPaProtocolInitializeStatusAndUpdateClusterStatusAsync(paId,
                        ProtocolAdapterClusterState.OnHold).ConfigureAwait(false);
                }
            }
            // Zero counters are removed only after the loop over the same dictionary has finished.
            foreach (int paIdToCleanup in paIdsToCleanup)
            {
                consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances.Remove(paIdToCleanup);
            }
            return;
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when handling unregistration of API instance {ApiInstanceAddress} for cluster with ID {ClusterProtocolAdapterId}, API ID {ApiId}", apiInstanceAddress, clusterProtocolAdapterId, apiId);
        }
        finally
        {
            consensusInfo.ClusterSemaphore.Release();
        }
    }

    /// <summary>
    /// Replaces a member's unreachable marks for one API with the addresses it reported on
    /// successful initialization, then sets Available or OnHold from the resulting count.
    /// </summary>
    public async Task OnPaInitializeSuccess(int clusterProtocolAdapterId, int physicalProtocolAdapterId, string apiId,
        IList<string> unreachableApiInstanceAddresses)
    {
        // A null list is treated as empty, meaning the member reports every instance of this API
        // as reachable.
        unreachableApiInstanceAddresses ??= new List<string>(0);
        // The array is rented before the semaphore is taken and returned in the finally block,
        // even when processing throws.
        var pooledIdPairs = ApiIdAndInstanceAddressPairPool.Rent(unreachableApiInstanceAddresses.Count);
        var consensusInfo = ConsensusInfoByCluster.GetOrAdd(clusterProtocolAdapterId, _ => new ClusterConsensusInfo());
        await consensusInfo.ClusterSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            var currentPairs = new ArraySegment<ApiIdAndInstanceAddressPair>(pooledIdPairs, 0, unreachableApiInstanceAddresses.Count);
            for (int i = 0; i < currentPairs.Count; ++i)
            {
                currentPairs[i] = new ApiIdAndInstanceAddressPair(apiId, unreachableApiInstanceAddresses[i]);
            }
            // Initialize the physical PA in case it wasn't initialized.
            var numUnreachableApiInstances = consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances.GetOrAdd(physicalProtocolAdapterId, 0);
            // First, mark the physical PA as no longer unreacable by the API instances not present
            // in the initialize response.
            List<ApiIdAndInstanceAddressPair> pasToCleanup = [];
            // This pass removes the member from every instance set of this API, including
            // addresses it reports again. The next pass re-adds those, so the final marks for this
            // API match the reported list and the counter stays consistent.
            foreach (var (key, value) in consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters
                .Where(kvp => kvp.Key.ApiId == apiId))
            {
                var apiIdAndInstanceTuple = key;
                var unreachableByPhysicalPaIds = value;
                if (unreachableByPhysicalPaIds.Remove(physicalProtocolAdapterId))
                {
                    if (unreachableByPhysicalPaIds.Count == 0)
                    {
                        pasToCleanup.Add(apiIdAndInstanceTuple);
                    }
                    consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances[physicalProtocolAdapterId] = --numUnreachableApiInstances;
                }
                // The counter covers all APIs. Zero means the member is in no remaining set, so
                // the scan can stop early.
                if (numUnreachableApiInstances == 0)
                {
                    break;
                }
            }
            // Empty sets are removed after the loop over the same map has finished.
            foreach (var pair in pasToCleanup)
            {
                consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters.TryRemove(pair, out _);
            }
            // Then, mark the physical PA as unreachable by the API instances present in the initialize response.
            foreach (var apiIdAndInstanceTuple in currentPairs)
            {
                var unreachableByPhysicalPaIds = consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters.GetOrAdd(apiIdAndInstanceTuple,
                    _ => []);
                // A duplicate address in the list makes Add return false and leaves the counter
                // unchanged.
                if (unreachableByPhysicalPaIds.Add(physicalProtocolAdapterId))
                {
                    consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances[physicalProtocolAdapterId]++;
                }
            }
            // Re-read from the dictionary, because the loop above updated the stored counter
            // rather than the local variable.
            numUnreachableApiInstances = consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances[physicalProtocolAdapterId];
            int totalNumApiInstancesForCluster = GetNumberOfProtocolInstancesForPaCluster(clusterProtocolAdapterId);
            // Example: 3 instances and 2 unreachable give 2 < 3, so the member is Available; 3
            // unreachable would put it OnHold.
            if (totalNumApiInstancesForCluster == 0 || numUnreachableApiInstances < totalNumApiInstancesForCluster)
            {
                // The PA is available if the cluster does not have any API instances
                // or the PA can reach at least one of them.
                await VerifyPhysicalPaProtocolInitializeStatusAndUpdateClusterStatusAsync(physicalProtocolAdapterId, 
                    ProtocolAdapterClusterState.Available).ConfigureAwait(false);
            }
            else
            {
                await VerifyPhysicalPaProtocolInitializeStatusAndUpdateClusterStatusAsync(physicalProtocolAdapterId, 
                    ProtocolAdapterClusterState.OnHold).ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when processing PA initialization success for physical PA with ID {PhysicalProtocolAdapterId} for cluster with ID {ClusterProtocolAdapterId}, API ID {ApiId}",
                physicalProtocolAdapterId, clusterProtocolAdapterId, apiId);
        }
        finally
        {
            consensusInfo.ClusterSemaphore.Release();
            ApiIdAndInstanceAddressPairPool.Return(pooledIdPairs);
        }
    }

    /// <summary>
    /// Single-member form of the collection overload below.
    /// </summary>
    public async Task OnPhysicalPaDisconnectedOrDeletedAsync(int clusterProtocolAdapterId, int physicalProtocolAdapterId)
    {
        await OnPhysicalPaDisconnectedOrDeletedAsync(clusterProtocolAdapterId, new[] { physicalProtocolAdapterId }).ConfigureAwait(false);
    }

    /// <summary>
    /// Forgets the given members' marks in the cluster, without making any status change.
    /// </summary>
    public async Task OnPhysicalPaDisconnectedOrDeletedAsync(int clusterProtocolAdapterId, IReadOnlyCollection<int> physicalProtocolAdapterIdsToUpdate)
    {
        var consensusInfo = ConsensusInfoByCluster.GetOrAdd(clusterProtocolAdapterId, _ => new ClusterConsensusInfo());
        await consensusInfo.ClusterSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            foreach (var physicalPaId in physicalProtocolAdapterIdsToUpdate)
            {
                // Only ids with a counter entry are processed. The removed count tells how many
                // sets hold the member, which bounds the scan below.
                if (consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances.Remove(physicalPaId, out int num))
                {
                    // If no other physical PA of the cluster is tracked any more, clean up all unreachable API instances
                    if (consensusInfo.PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances.Count == 0)
                    {
                        consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters.Clear();
                        // The clear has already removed this member from every set, so the
                        // per-instance scan is skipped.
                        continue;
                    }
                    List<ApiIdAndInstanceAddressPair> toCleanup = [];
                    int numUnreachableApiInstances = num;
                    foreach (var (apiIdAndInstanceTuple, unreachableByPhysicalPaIds) in consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters)
                    {
                        if (unreachableByPhysicalPaIds.Remove(physicalPaId))
                        {
                            if (unreachableByPhysicalPaIds.Count == 0)
                            {
                                toCleanup.Add(apiIdAndInstanceTuple);
                            }
                            --numUnreachableApiInstances;
                        }
                        // Example: num is 2; once the member has been removed from two sets, the
                        // rest of the map is not scanned.
                        if (numUnreachableApiInstances == 0)
                        {
                            break;
                        }
                    }
                    foreach (var apiIdAndInstance in toCleanup)
                    {
                        consensusInfo.UnreachableApiInstancesToPhysicalProtocolAdapters.TryRemove(apiIdAndInstance, out _);
                    }
                }
            }
            return;
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when handling PA disconnection for physical PAs with IDs {PaIdsToUpdate} for cluster with ID {ClusterProtocolAdapterId}",
                string.Join(", ",physicalProtocolAdapterIdsToUpdate), clusterProtocolAdapterId);
        }
        finally
        {
            consensusInfo.ClusterSemaphore.Release();
        }
    }

    /// <summary>
    /// Counts the cluster's protocol instances. It can add an instance being registered or remove
    /// one being unregistered, whether or not the store already reflects that change.
    /// </summary>
    private int GetNumberOfProtocolInstancesForPaCluster(int clusterPaId, ApiIdAndInstanceAddressPair? apiInstanceBeingRegistered = null,
        ApiIdAndInstanceAddressPair? apiInstanceBeingUnregistered = null)
    {
        var protocolInstances = ProtocolAdaptersService.GetProtocolInstancesByProtocolAdapterId(clusterPaId, true, true).ToList();
        if (apiInstanceBeingRegistered is not null)
        {
            // An instance matches when its address equals the key's address and its protocol,
            // looked up per instance, has the key's API id.
            if (!protocolInstances.Any(pi => pi.Address == apiInstanceBeingRegistered.Value.ApiInstanceAddress
                && ProtocolAdaptersService.GetProtocolByPaIdAndProtocolInstanceId(clusterPaId, pi.Id).InternalId == apiInstanceBeingRegistered.Value.ApiId))
            {
                // Example: 2 listed instances and a registration not yet listed give 3; if the
                // store already lists it, the result stays 2.
                return protocolInstances.Count + 1;
            }
        }
        else if (apiInstanceBeingUnregistered is not null
            && protocolInstances.Any(pi => pi.Address == apiInstanceBeingUnregistered.Value.ApiInstanceAddress
            && ProtocolAdaptersService.GetProtocolByPaIdAndProtocolInstanceId(clusterPaId, pi.Id).InternalId == apiInstanceBeingUnregistered.Value.ApiId))
        {
            return protocolInstances.Count - 1;
        }
        return protocolInstances.Count;
    }

    /// <summary>
    /// A missing initialize status counts as not initialized.
    /// </summary>
    private bool AllProtocolsAreInitializedForPhysicalPa(int physicalPaId) =>
        ProtocolAdaptersService.GetProtocolAdapterProtocolInitializeStatus(physicalPaId)?.AllProtocolsAreInitialized() ?? false;

    private async Task VerifyPhysicalPaProtocolInitializeStatusAndUpdateClusterStatusAsync(int physicalPaId, ProtocolAdapterClusterState clusterState)
    {
        // Looks up the member by numeric id. A missing adapter is logged and no status is sent.
        var physicalPaType = ProtocolAdaptersService.GetProtocolAdapterById(physicalPaId)?.ComponentType;
        if (physicalPaType is null)
        {
            Log.Error("Physical protocol adapter with ID {0} not found", physicalPaId);
            return;
        }
        // Only the types in ProtocolAdaptersRequiringAllProtocolsToBeInitializedForFinalStatus
        // wait for full protocol initialization; other types update at once.
        if (ProtocolAdaptersRequiringAllProtocolsToBeInitializedForFinalStatus.Contains(physicalPaType.Value) &&
            !AllProtocolsAreInitializedForPhysicalPa(physicalPaId))
        {
            Log.Debug("Not all protocol definitions have been initialized for physical protocol adapter with ID {0}, will not update cluster status",
                physicalPaId);
            return;
        }
        await ProtocolAdapterClusterStatusService.UpdateProtocolAdapterClusterStatusAsync(physicalPaId,
            clusterState).ConfigureAwait(false);
    }

    /// <summary>
    /// Record struct with value equality over both strings, so two pairs with the same API id and
    /// address find the same dictionary entry.
    /// </summary>
    public record struct ApiIdAndInstanceAddressPair(string ApiId, string ApiInstanceAddress);

    /// <summary>
    /// Per-cluster state. The outer class changes these maps only while holding ClusterSemaphore.
    /// </summary>
    private class ClusterConsensusInfo
    {
        /// <summary>
        /// Initial and maximum count of 1, so one caller at a time holds the cluster.
        /// </summary>
        public SemaphoreSlim ClusterSemaphore { get; } = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Maps an instance key to the member ids that cannot reach it. The handlers drop keys
        /// whose set becomes empty, except in registration.
        /// </summary>
        public ConcurrentDictionary<ApiIdAndInstanceAddressPair, ConcurrentHashSet<int>>
            UnreachableApiInstancesToPhysicalProtocolAdapters { get; } = [];
        /// <summary>
        /// Maps a member id to the number of instance sets that contain it. An entry also marks the
        /// member as tracked, even when its count is zero after initialization.
        /// </summary>
        public Dictionary<int, int> PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances { get; } = [];
        private ArrayPool<ApiIdAndInstanceAddressPair> ApiIdAndInstanceAddressPairPool { get; } = ArrayPool<ApiIdAndInstanceAddressPair>.Shared;

        public Dictionary<string, HashSet<string>> CalculateUniversallyUnreachableApiInstances(int numAvailableAndOnHoldPasInCluster)
        {
            // The number of tracked members is the threshold: an instance is universally
            // unreachable when its set size equals it.
            int numClusterMembersWithErrors = PhysicalProtocolAdaptersToNumberOfUnreachableApiInstances.Count;
            // If fewer members are tracked than there are Available or OnHold members, at least
            // one counted member has no marks, so no instance can be unreachable by everyone.
            if (numClusterMembersWithErrors < numAvailableAndOnHoldPasInCluster)
            {
                return new(0);
            }
            // The number of keys is an upper bound on the number of matches, so the rented array
            // never overflows.
            var unreachableApiInstancePool = ApiIdAndInstanceAddressPairPool.Rent(UnreachableApiInstancesToPhysicalProtocolAdapters.Count);
            try
            {
                int universallyUnreachableArraySegmentCount = 0;
                foreach (var (apiIdAndInstanceTuple, paIds) in UnreachableApiInstancesToPhysicalProtocolAdapters)
                {
                    // Example: 3 tracked members; a set {1,2,3} matches, while {1,2} does not.
                    if (paIds.Count == numClusterMembersWithErrors)
                    {
                        unreachableApiInstancePool[universallyUnreachableArraySegmentCount] = apiIdAndInstanceTuple;
                        universallyUnreachableArraySegmentCount++;
                    }
                }
                // ToDictionary materializes the grouping before the finally block returns the
                // array to the pool, so the result holds no reference to the pooled array.
                return new ArraySegment<ApiIdAndInstanceAddressPair>(unreachableApiInstancePool, 0, universallyUnreachableArraySegmentCount).
                    GroupBy(x => x.ApiId).
                    ToDictionary(x => x.Key,
                    x => x.Select(y => y.ApiInstanceAddress).ToHashSet());
            }
            finally
            {
                ApiIdAndInstanceAddressPairPool.Return(unreachableApiInstancePool);
            }
        }
    }
}
