/*
 * Elects and keeps one boss protocol adapter per PA cluster. It sends role change actions to
 * adapters through the transaction engine, then settles the in-memory boss record when their
 * responses arrive. Status updates enter through CheckAndUpdateMqttClusterBossPaStatusesAsync,
 * which demotes or replaces a boss that is no longer Available, or picks a boss when none is set.
 * Responses enter through ProcessClusterRoleChangeResponseAsync, which confirms, rejects or
 * retries the change. Both entry points hold a per-cluster semaphore, so decisions for one cluster
 * run one at a time while different clusters proceed in parallel. Shared state lives in three
 * concurrent maps: the per-cluster lock, the one outstanding promotion or demotion per cluster,
 * and the latest request id and target role per physical adapter.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services;

/// <inheritdoc cref="IProtocolAdapterBossManagementService"/>
public class ProtocolAdapterBossManagementService(IConsistencyManager consistencyManager, IProtocolAdaptersService protocolAdaptersService, IProtocolAdapterInMemoryService protocolAdaptersInMemoryService, ICommunicationService communicationService, IActionCreationService actionCreationService) : IProtocolAdapterBossManagementService
{
    // ConcurrentDictionary<ClusterProtocolAdapterId, Semaphore>
    private ConcurrentDictionary<int, SemaphoreSlim> ClusterRoleUpdateSemaphores { get; } = new ConcurrentDictionary<int, SemaphoreSlim>();

    // ConcurrentDictionary<ClusterProtocolAdapterId, PhysicalProtocolAdapterId>
    private ConcurrentDictionary<int, int> ActiveClusterPromotionOrDemotionRequests { get; } = new ConcurrentDictionary<int, int>();

    // ConcurrentDictionary<PhysicalProtocolAdapterId, (RequestId, Requested new role)>
    private ConcurrentDictionary<int, (uint, ClusterPaRole)> LatestActiveRoleChangeRequests { get; } = new ConcurrentDictionary<int, (uint, ClusterPaRole)>();

    private IProtocolAdaptersService ProtocolAdaptersService { get; set; } = protocolAdaptersService;

    private IProtocolAdapterInMemoryService ProtocolAdaptersInMemoryService { get; set; } = protocolAdaptersInMemoryService;

    private ICommunicationService CommunicationService { get; set; } = communicationService;

    private IConsistencyManager ConsistencyManager { get; } = consistencyManager;

    private IActionCreationService ActionCreationService { get; } = actionCreationService;

    /// <summary>
    /// The logger is tagged with the declaring type, found by reflection when the static field is
    /// initialized.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <inheritdoc />
    public void RemoveProtocolAdapters(IEnumerable<int> protocolAdapterIdsToRemove)
    {
        // Each id is used as a key in all three maps, whatever that map's key stands for;
        // TryRemove leaves a map unchanged when the key is absent, so unknown or repeated ids have
        // no effect.
        foreach (var protocolAdapterId in protocolAdapterIdsToRemove)
        {
            ClusterRoleUpdateSemaphores.TryRemove(protocolAdapterId, out _);
            ActiveClusterPromotionOrDemotionRequests.TryRemove(protocolAdapterId, out _);
            LatestActiveRoleChangeRequests.TryRemove(protocolAdapterId, out _);
        }
    }

    /// <inheritdoc />
    public async Task ProcessClusterRoleChangeResponseAsync(ProtocolAdapter protocolAdapter, bool success, uint requestId)
    {
        // The cluster id is read with a null-forgiving operator below, so non-members must return
        // here first.
        if (!protocolAdapter.IsClusterMember())
        {
            Log.Error("Protocol adapter {ProtocolAdapterInternalId} is not part of a cluster, unable to process cluster role change response", protocolAdapter.InternalId);
            return;
        }

        var clusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId!.Value;

        // The SemaphoreSlim argument is built on every call, but GetOrAdd keeps only the first one
        // stored for the cluster, so every caller for that cluster waits on the same instance.
        // With a count of 1 it works as an async lock. The private helpers called while it is held
        // never wait on it again, which matters because SemaphoreSlim is not re-entrant.
        var clusterSemaphore = ClusterRoleUpdateSemaphores.GetOrAdd(clusterProtocolAdapterId, new SemaphoreSlim(1, 1));
        await clusterSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            // A response is accepted only if it carries the request id last recorded for this
            // adapter; a newer request overwrites that entry, so a reply to an older one is
            // dropped. The entry is removed on acceptance, so a duplicate reply with the same id
            // is dropped too. The early return still runs the finally block and releases the lock.
            if (!LatestActiveRoleChangeRequests.TryGetValue(protocolAdapter.Id, out var latestRequest) || latestRequest.Item1 != requestId || !LatestActiveRoleChangeRequests.TryRemove(protocolAdapter.Id, out _))
            {
                Log.Warning("Received an unknown or outdated cluster role change response from protocol adapter with ID {ProtocolAdapterInternalId}, ignoring", protocolAdapter.InternalId);
                return;
            }

            // These values are captured before any state changes below, so every later branch
            // decides on the situation as it was when the response arrived.
            var currentClusterRole = ProtocolAdaptersInMemoryService.GetProtocolAdapterClusterRoleInfo(protocolAdapter.Id).ClusterPaRole;
            var clusterCurrentlyHasBoss = ProtocolAdaptersInMemoryService.TryGetMqttClusterProtocolAdapterBoss(clusterProtocolAdapterId, out _);
            var pendingPromotionOrDemotion = ActiveClusterPromotionOrDemotionRequests.TryGetValue(clusterProtocolAdapterId, out var currentPromotingPaId) && currentPromotingPaId == protocolAdapter.Id;
            var paIsClusterBoss = IsCurrentBoss(clusterProtocolAdapterId, protocolAdapter.Id);
            // The cluster's pending marker is cleared only when it names this adapter; a response
            // from another adapter leaves that other operation pending.
            if (pendingPromotionOrDemotion)
            {
                Log.Debug("Processing role change operation for PA cluster with ID {ClusterProtocolAdapterId}", clusterProtocolAdapterId);
                ActiveClusterPromotionOrDemotionRequests.TryRemove(clusterProtocolAdapterId, out _);
            }

            if (success)
            {
                Log.Debug("Processing successful cluster role change for protocol adapter {ProtocolAdapterInternalId}", protocolAdapter.InternalId);

                // The current role is the in-memory role before this response, and the target is
                // the role stored with the request. Example: a Worker asked to become Boss gives
                // paShouldBePromoted true; a request that repeats the current role sets neither
                // flag and only refreshes the role below.
                var paShouldBePromoted = currentClusterRole == ClusterPaRole.Worker && latestRequest.Item2 == ClusterPaRole.Boss;
                var paShouldBeDemoted = currentClusterRole == ClusterPaRole.Boss && latestRequest.Item2 == ClusterPaRole.Worker;
                if (paShouldBePromoted)
                {
                    if (!clusterCurrentlyHasBoss)
                    {
                        // ClusterState may have changed while the request was outstanding. A
                        // promotion is finalized only for an adapter still Available; otherwise
                        // selection runs again and picks the candidate with the oldest promotion
                        // attempt.
                        if (protocolAdapter.ClusterState != ProtocolAdapterClusterState.Available)
                        {
                            Log.Warning("Status of protocol adapter {0} has changed since the role change request was sent (current status: {1}); will invalidate the current role change result and re-trigger the boss PA role selection", protocolAdapter.InternalId, protocolAdapter.ClusterState);
                            await ChooseNewBossAsync(clusterProtocolAdapterId);
                            return;
                        }

                        Log.Information("Finalizing promotion of protocol adapter {ProtocolAdapterInternalId} to the boss of PA cluster with ID {ClusterProtocolAdapterId}", protocolAdapter.InternalId, clusterProtocolAdapterId);
                        // Recording the boss here makes IsCurrentBoss return true for this adapter
                        // from now on.
                        ProtocolAdaptersInMemoryService.UpsertMqttClusterProtocolAdapterBoss(clusterProtocolAdapterId, protocolAdapter.Id);
                    }
                    else
                    {
                        // Two bosses must not coexist, so an adapter that accepted promotion after
                        // another became boss is disconnected and set back to Worker instead of
                        // taking the role.
                        Log.Warning("Failed to promote protocol adapter {ProtocolAdapterInternalId} since PA cluster with ID {ClusterProtocolAdapterId} already has a boss; will force disconnection", protocolAdapter.InternalId, clusterProtocolAdapterId);
                        await ForceDisconnectProtocolAdapterAndResetRoleAsync(protocolAdapter).ConfigureAwait(false);
                        return;
                    }
                }

                // Promotions, demotions and unchanged roles all reach this update, which stores
                // the role in memory and notifies the consistency manager.
                await UpdateMqttProtocolAdapterClusterRoleAsync(protocolAdapter, latestRequest.Item2).ConfigureAwait(false);
                Log.Information("Successfully updated cluster role for protocol adapter {ProtocolAdapterInternalId} in PA cluster with ID {ClusterProtocolAdapterId}", protocolAdapter.InternalId, clusterProtocolAdapterId);

                // paIsClusterBoss was captured before the update. A boss that accepted demotion is
                // therefore removed from the boss record, and a successor is requested within the
                // same locked section.
                if (paShouldBeDemoted && paIsClusterBoss)
                {
                    await ClearCurrentBossAndChooseNewBossAsync(clusterProtocolAdapterId);
                    return;
                }
            }
            else
            {
                // After a failed change the adapter's real role is unknown, so it is disconnected
                // and recorded as Worker.
                Log.Warning("Received error response for cluster role change request for protocol adapter {ProtocolAdapterInternalId}; will force disconnection", protocolAdapter.InternalId);
                await ForceDisconnectProtocolAdapterAndResetRoleAsync(protocolAdapter).ConfigureAwait(false);

                // If the failing adapter was the boss, its record is cleared before a successor is
                // chosen. Otherwise a new boss is sought only when the cluster has none, as after
                // a failed promotion.
                if (paIsClusterBoss)
                {
                    await ClearCurrentBossAndChooseNewBossAsync(clusterProtocolAdapterId);
                    return;
                }

                if (!clusterCurrentlyHasBoss)
                {
                    await ChooseNewBossAsync(clusterProtocolAdapterId);
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when checking cluster boss protocol adapter statuses for PA cluster with ID {ClusterProtocolAdapterId}", clusterProtocolAdapterId);
        }
        finally
        {
            clusterSemaphore.Release();
        }
    }

    /// <inheritdoc />
    public async Task CheckAndUpdateMqttClusterBossPaStatusesAsync(ProtocolAdapter protocolAdapterClusterMember, ProtocolAdapterClusterState clusterMemberState)
    {
        if (!protocolAdapterClusterMember.IsClusterMember())
        {
            Log.Error("Protocol adapter {InternalId} is not part of a cluster, unable to validate cluster role", protocolAdapterClusterMember.InternalId);
            return;
        }

        // Only MQTT PA and MQTT RPC PA components take part in boss selection; other cluster
        // members are skipped.
        if (protocolAdapterClusterMember.ComponentType is not ComponentType.MqttPA && protocolAdapterClusterMember.ComponentType is not ComponentType.MqttRpcPA)
        {
            Log.Debug("Protocol adapter {InternalId} is not an MQTT PA or MQTT RPC PA, will not validate cluster role", protocolAdapterClusterMember.InternalId);
            return;
        }

        var clusterProtocolAdapterId = protocolAdapterClusterMember.ClusterProtocolAdapterId!.Value;

        var clusterSemaphore = ClusterRoleUpdateSemaphores.GetOrAdd(clusterProtocolAdapterId, new SemaphoreSlim(1, 1));
        await clusterSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            Log.Debug("Verifying boss info for PA cluster with ID {0}, from status update for protocol adapter {1}, new status {2}", clusterProtocolAdapterId, protocolAdapterClusterMember.InternalId, clusterMemberState);

            // The list is fetched once under the lock, but only the no-boss branch below uses it;
            // the other paths fetch again inside the helpers.
            var availablePasInCluster = ProtocolAdaptersService.GetAllAvailableProtocolAdaptersInCluster(clusterProtocolAdapterId);

            var bossPaFound = ProtocolAdaptersInMemoryService.TryGetMqttClusterProtocolAdapterBoss(clusterProtocolAdapterId, out var bossPaId);
            var promotionOrDemotionInProgress = ActiveClusterPromotionOrDemotionRequests.ContainsKey(clusterProtocolAdapterId);

            if (bossPaFound)
            {
                var bossPa = ProtocolAdaptersService.GetProtocolAdapterById(bossPaId)!;
                var paIsClusterBoss = IsCurrentBoss(clusterProtocolAdapterId, protocolAdapterClusterMember.Id);

                Log.Debug("Current boss of PA cluster with ID {0} is protocol adapter {1}", clusterProtocolAdapterId, bossPa.InternalId);

                // When the reporting adapter is the boss, its new state comes from the parameter,
                // since the stored ClusterState may not hold it yet. For any other reporter, the
                // boss's stored state is used.
                var bossStatus = paIsClusterBoss ? clusterMemberState : bossPa.ClusterState;

                if (bossStatus != ProtocolAdapterClusterState.Available)
                {
                    Log.Debug("Boss of PA cluster with ID {0}, protocol adapter {1}, does not have a status of {2} and will be demoted", clusterProtocolAdapterId, bossPa.InternalId, ProtocolAdapterClusterState.Available);

                    // Only one promotion or demotion per cluster is in flight at a time. A later
                    // status update repeats this check once the response has cleared the marker.
                    if (promotionOrDemotionInProgress)
                    {
                        Log.Debug("A request to promote or demote a protocol adapter in the PA cluster with ID {ClusterProtocolAdapterId} is already in progress; will not send another request to demote the boss", clusterProtocolAdapterId);
                        return;
                    }

                    // An OnHold boss is asked to step down, and the swap completes when its
                    // response arrives. For any other non-Available state, the role is set to
                    // Worker locally and a successor is chosen at once, without a demotion
                    // request.
                    if (bossStatus == ProtocolAdapterClusterState.OnHold)
                    {
                        Log.Debug("Boss of PA cluster with ID {0}, protocol adapter {1}, has a status of {2} - will send a demotion request", clusterProtocolAdapterId, bossPa.InternalId, bossStatus);
                        await SendRoleChangeRequestAsync(clusterProtocolAdapterId, bossPa, ClusterPaRole.Worker);
                    }
                    else
                    {
                        Log.Debug("Boss of PA cluster with ID {0}, protocol adapter {1}, has a status of {2} - will clear the boss info and choose a new boss", clusterProtocolAdapterId, bossPa.InternalId, bossStatus);
                        await UpdateMqttProtocolAdapterClusterRoleAsync(bossPa, ClusterPaRole.Worker).ConfigureAwait(false);
                        await ClearCurrentBossAndChooseNewBossAsync(clusterProtocolAdapterId);
                    }
                }
            }
            else
            {
                // A pending promotion means a boss is already being assigned, so sending another
                // request could produce two promotions.
                if (promotionOrDemotionInProgress)
                {
                    Log.Debug("A request to assign a protocol adapter as the boss of PA cluster with ID {ClusterProtocolAdapterId} is already in progress", clusterProtocolAdapterId);
                    return;
                }

                Log.Debug("No boss protocol adapter has been assigned for PA cluster with ID {ClusterProtocolAdapterId}, choosing a new one", clusterProtocolAdapterId);
                await ChooseNewBossAsync(clusterProtocolAdapterId, availablePasInCluster);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when checking cluster boss protocol adapter statuses for PA cluster with ID {ClusterProtocolAdapterId}", clusterProtocolAdapterId);
        }
        finally
        {
            clusterSemaphore.Release();
        }
    }

    /// <inheritdoc />
    public void AddOrUpdateRoleChangeRequest(int physicalProtocolAdapterId, uint requestId, ClusterPaRole newRole)
    {
        // Both the add and the update path store the same pair, so only the newest request per
        // physical adapter is remembered and earlier ids become stale.
        LatestActiveRoleChangeRequests.AddOrUpdate(physicalProtocolAdapterId, (requestId, newRole), (oldRid, oldRole) =>
        {
            return (requestId, newRole);
        });
    }

    private bool IsCurrentBoss(int clusterProtocolAdapterId, int physicalProtocolAdapterId)
    {
        // Returns false when the cluster has no recorded boss.
        return ProtocolAdaptersInMemoryService.TryGetMqttClusterProtocolAdapterBoss(clusterProtocolAdapterId, out var paId)
               && paId == physicalProtocolAdapterId;
    }

    private async Task ClearCurrentBossAndChooseNewBossAsync(int clusterProtocolAdapterId)
    {
        var availablePasInCluster = ProtocolAdaptersService.GetAllAvailableProtocolAdaptersInCluster(clusterProtocolAdapterId);
        await ClearCurrentBossAndChooseNewBossAsync(clusterProtocolAdapterId, availablePasInCluster);
    }

    private async Task ClearCurrentBossAndChooseNewBossAsync(int clusterProtocolAdapterId, IList<ProtocolAdapter> availablePasInCluster)
    {
        // The record is removed before choosing, so the cluster counts as boss-less while the
        // successor's promotion is pending. The old boss's in-memory role is not changed here.
        ProtocolAdaptersInMemoryService.RemoveMqttClusterProtocolAdapterBoss(clusterProtocolAdapterId);

        await ChooseNewBossAsync(clusterProtocolAdapterId, availablePasInCluster);
    }

    private async Task ChooseNewBossAsync(int clusterProtocolAdapterId)
    {
        var availablePasInCluster = ProtocolAdaptersService.GetAllAvailableProtocolAdaptersInCluster(clusterProtocolAdapterId);
        await ChooseNewBossAsync(clusterProtocolAdapterId, availablePasInCluster);
    }

    private async Task ChooseNewBossAsync(int clusterProtocolAdapterId, IList<ProtocolAdapter> availablePasInCluster)
    {
        Log.Information("Choosing new boss for PA cluster with ID {ClusterProtocolAdapterId}", clusterProtocolAdapterId);

        try
        {
            // With no candidate, nothing is sent and no marker is set; a later status update calls
            // this again.
            if (availablePasInCluster.Count == 0)
            {
                Log.Debug("No protocol adapters are available in the PA cluster with ID {ClusterProtocolAdapterId}, will not choose a cluster boss at this time", clusterProtocolAdapterId);
                return;
            }

            // Picks the candidate whose last promotion attempt is earliest, then stamps it with
            // the current time, so repeated choices rotate. Example: A was tried 5 minutes ago and
            // B 10 minutes ago, so B is chosen; if B's promotion fails, A is now the older one and
            // is picked next.
            var paRoleInfo = ProtocolAdaptersInMemoryService.GetProtocolAdapterClusterRoleInfoForCluster(availablePasInCluster)
                                                            .MinBy(i => i.LastPromotionAttemptUtc);

            var newBossPa = ProtocolAdaptersService.GetProtocolAdapterById(paRoleInfo.PhysicalProtocolAdapterId)!;

            Log.Debug("Assigning {NewBossInternalId} as the new boss for PA cluster with ID {ClusterProtocolAdapterId}", newBossPa.InternalId, clusterProtocolAdapterId);

            ProtocolAdaptersInMemoryService.UpdateClusterProtocolAdapterLastPromotionAttempt(newBossPa.Id, DateTimeOffset.UtcNow);
            await SendRoleChangeRequestAsync(clusterProtocolAdapterId, newBossPa, ClusterPaRole.Boss);
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when choosing new boss protocol adapter for PA cluster with ID {ClusterProtocolAdapterId}", clusterProtocolAdapterId);
        }
    }

    private async Task SendRoleChangeRequestAsync(int clusterProtocolAdapterId, ProtocolAdapter pa, ClusterPaRole role)
    {
        // TryAdd keeps any marker already set for the cluster. The marker is cleared when the
        // response from the marked adapter is processed, or when sending fails.
        ActiveClusterPromotionOrDemotionRequests.TryAdd(clusterProtocolAdapterId, pa.Id);
        await SendUpdatedClusterRoleToPaAsync(pa, role);
    }

    private async Task SendUpdatedClusterRoleToPaAsync(ProtocolAdapter protocolAdapter, ClusterPaRole newRole)
    {
        try
        {
            Log.Debug("Sending updated cluster role of {ClusterPaRole} to protocol adapter {ProtocolAdapterInternalId}", newRole, protocolAdapter.InternalId);

            // The settings come from the cluster's own adapter record, found by the member's
            // ClusterProtocolAdapterId, combined with the target role.
            var clusterPa = ProtocolAdaptersService.GetProtocolAdapterById(protocolAdapter.ClusterProtocolAdapterId!.Value)!;
            var clusterInfo = ProtocolAdapterUtilities.GetClusterInfo(clusterPa, newRole);

            // The settings travel as one parameter whose value is the serialized JSON prefixed
            // with OBJECT:.
            var action = ActionCreationService.CreateAction(
                "ChangeClusterSettings",
                "ChangeClusterSettings",
                new Dictionary<string, string> { { "ClusterSettings", "OBJECT:" + JsonSerializer.Serialize(clusterInfo, JsonSerializerUtilities.DefaultOptions) } }, Priorities.Low);
            var requestId = RequestIdHelper.GetNextRequestId();
            var protocolAdapterActionInvocation = new ProtocolAdapterActionInvocation
            {
                Action = action,
                RequestId = requestId,
                ProtocolAdapterId = protocolAdapter.InternalId,
                ActionTrackingInfo = new ActionTrackingInfo()
            };
            var message = new IncomingTransactionEngineMessage
            {
                ProtocolAdapterAction = protocolAdapterActionInvocation
            };

            // The request is recorded before sending, so a response that arrives right after the
            // send finds its id.
            AddOrUpdateRoleChangeRequest(protocolAdapter.Id, requestId, newRole);
            await CommunicationService.SendMsgToTransactionEngineAsync(message, null);
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when sending cluster role information to protocol adapter {ProtocolAdapterInternalId}", protocolAdapter.InternalId);
            if (protocolAdapter.ClusterProtocolAdapterId is int clusterId)
            {
                // The KeyValuePair overload removes the marker only while it still maps this
                // cluster to this adapter, leaving a marker set for another adapter in place.
                ActiveClusterPromotionOrDemotionRequests.TryRemove(new KeyValuePair<int, int>(clusterId, protocolAdapter.Id));
            }
        }
    }

    private async Task ForceDisconnectProtocolAdapterAndResetRoleAsync(ProtocolAdapter protocolAdapter)
    {
        // The adapter is disconnected first, then recorded as Worker, and the change is reported
        // to the consistency manager.
        CommunicationService.DisconnectProtocolAdapter(protocolAdapter.InternalId);
        await UpdateMqttProtocolAdapterClusterRoleAsync(protocolAdapter, ClusterPaRole.Worker).ConfigureAwait(false);
    }

    private async Task UpdateMqttProtocolAdapterClusterRoleAsync(ProtocolAdapter protocolAdapter, ClusterPaRole newRole)
    {
        // The in-memory role is updated first, so the stored role already matches newRole when the
        // consistency manager is notified.
        ProtocolAdaptersInMemoryService.UpdateMqttProtocolAdapterClusterRole(protocolAdapter.Id, newRole);

        // Notify consistency manager of cluster role change event
        await ConsistencyManager.OnProtocolAdapterClusterRoleChangeAsync(protocolAdapter, newRole).ConfigureAwait(false);
    }

}
