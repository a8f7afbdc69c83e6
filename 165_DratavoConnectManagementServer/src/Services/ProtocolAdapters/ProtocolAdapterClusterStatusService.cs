/*
 * Keeps the cluster states of protocol adapters consistent between the database and the in-memory
 * store. The public methods react to API registration results, API instance reconnects and
 * disconnects, and loss of protocol instances, and move cluster members between Available and
 * OnHold. Each member change goes through the private internal helper. That helper writes the
 * database first and then memory, recomputes the parent cluster adapter's aggregate state, and
 * finally informs the consistency manager. All database writes are serialized by one single-permit
 * semaphore, and each locked section creates and disposes its own context. Browser notifications
 * follow member state changes.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;

public class ProtocolAdapterClusterStatusService : IProtocolAdapterClusterStatusService
{
    /// <summary>
    /// Logger context is the declaring type, resolved through reflection on the static
    /// initializer's method.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    public ProtocolAdapterClusterStatusService(IProtocolAdapterInMemoryService protocolAdapterInMemoryService, IProtocolAdaptersDatabaseService protocolAdaptersDatabaseService, IProtocolAdaptersService protocolAdaptersService, IMsDbContextFactory msDbContextFactory, IBrowserNotificationService browserNotificationService, IConsistencyManager consistencyManager)
    {
        ProtocolAdapterInMemoryService = protocolAdapterInMemoryService;
        ProtocolAdaptersDatabaseService = protocolAdaptersDatabaseService;
        ProtocolAdaptersService = protocolAdaptersService;
        MsDbContextFactory = msDbContextFactory;
        BrowserNotificationService = browserNotificationService;
        ConsistencyManager = consistencyManager;
    }

    private IProtocolAdapterInMemoryService ProtocolAdapterInMemoryService { get; }
    private IProtocolAdaptersDatabaseService ProtocolAdaptersDatabaseService { get; }
    private IProtocolAdaptersService ProtocolAdaptersService { get; }
    private IMsDbContextFactory MsDbContextFactory { get; }
    private IBrowserNotificationService BrowserNotificationService { get; }
    private IConsistencyManager ConsistencyManager { get; }
    /// <summary>
    /// One permit, so at most one database section runs at a time across all callers of this
    /// instance. SemaphoreSlim is not reentrant, so code already holding it must call the internal
    /// helper with its existing context, never the public member update that acquires it again.
    /// </summary>
    private SemaphoreSlim DatabaseContextSemaphore { get; } = new(1, 1);

    public async Task UpdateProtocolAdapterClusterStatusAsync(int protocolAdapterId, ProtocolAdapterClusterState clusterState)
    {
        // A missing adapter is logged and ignored rather than thrown, so callers get a completed
        // task either way.
        DataStructures.SystemComponentEntities.ProtocolAdapter? protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterById(protocolAdapterId);
        if(protocolAdapter == null)
        {
            Log.Error("Unable to find protocol adapter with ID {ProtocolAdapterId}", protocolAdapterId);
            return;
        }

        // Delegates to the overload that applies the member-only guard and takes the semaphore.
        await UpdateProtocolAdapterClusterStatusAsync(protocolAdapter, clusterState)
            .ConfigureAwait(false);
    }

    public async Task UpdateProtocolAdapterClusterStatusAsync(DataStructures.SystemComponentEntities.ProtocolAdapter protocolAdapter, ProtocolAdapterClusterState newClusterState)
    {
        // Only cluster members with a parent cluster id are updated, and an unchanged state is a
        // no-op, so no database write, recompute or consistency callback happens for it.
        if(!protocolAdapter.ClusterProtocolAdapterId.HasValue || protocolAdapter.ClusterRole != ProtocolAdapterClusterRole.ClusterMember ||
           protocolAdapter.ClusterState == newClusterState)
        {
            return;
        }

        Log.Debug("Update cluster member PA state: member pa id = {ProtocolAdapterId}, original state = {ProtocolAdapterClusterState}, new state = {NewClusterState}", protocolAdapter.Id, protocolAdapter.ClusterState, newClusterState);

        // Waits before the try so that the finally releases only a permit that was actually taken;
        // a failing database update still releases it.
        await DatabaseContextSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            // The context is disposed when the try block ends, which is before the permit is
            // released.
            await using ApplicationDbContext context = MsDbContextFactory.CreateNewApplicationDbContext();
            await UpdateProtocolAdapterClusterStatusInternalAsync(context, protocolAdapter, newClusterState)
                .ConfigureAwait(false);
        }
        finally
        {
            DatabaseContextSemaphore.Release();
        }
    }

    /// <summary>
    /// Applies API registration results to the members of one cluster, for protocol adapter types
    /// that do not use API instance consensus.
    /// </summary>
    public async Task UpdateClusterMemberStatusesAfterApiRegistrationAsync(int clusterProtocolAdapterId, bool isAtLeastOneSuccess, ActionResponseClusterMetadata? clusterResponseMetadata,
        ComponentType paComponentType)
    {
        Log.Debug("Update cluster members state: clusterProtocolAdapterId = {ClusterProtocolAdapterId}, isAtLeastOneSuccess = {IsAtLeastOneSuccess}, clusterResponseMetadata = {Null}", clusterProtocolAdapterId, isAtLeastOneSuccess, clusterResponseMetadata?.ToString() ?? "null");

        // False means every member failed, so nothing is changed. True with a consensus-capable
        // type is logged as misuse and also returns without changes.
        switch(isAtLeastOneSuccess)
        {
            //finish overall take-down if all cluster member PA's fail
            case false:
                return;
            //if dealing with an API instance-aware PA don't apply the old changes because we have the API instance consensus
            case true when ProtocolAdapterApiInstanceStatusConsensusService.ProtocolAdapterSupportsApiInstanceConsensus(paComponentType):
                Log.Error($"Protocol adapter type {paComponentType} supports API instance status consensus; {nameof(UpdateClusterMemberStatusesAfterApiRegistrationAsync)} should only be used for protocol adapters that do not support API instance consensus");
                return;
        }

        // Null metadata becomes an empty set of responses, which makes every member count as
        // unhealthy. A duplicate MemberPaInternalId would make ToDictionary throw.
        Dictionary<string, ActionResponseClusterMetadataItem> clusterMemberResponses = (clusterResponseMetadata ?? new ActionResponseClusterMetadata())
            .Items.ToDictionary(k => k.MemberPaInternalId, v => v);

        // Only Available and OnHold members are considered; members in any other state are left
        // alone.
        List<DataStructures.SystemComponentEntities.ProtocolAdapter> clusterMembers = ProtocolAdaptersService.GetClusterMembers(clusterProtocolAdapterId)
                                                                         .Where(pa => pa.ClusterState is ProtocolAdapterClusterState.Available or ProtocolAdapterClusterState.OnHold)
                                                                         .ToList();
        bool shouldUpdateClusterPaState = false;
        foreach(DataStructures.SystemComponentEntities.ProtocolAdapter? member in clusterMembers)
        {
            // A member is healthy only if a response exists for its InternalId and that response
            // reports Success. For example, with A Available and B OnHold and a single failed
            // response for A, A moves to OnHold and B stays OnHold because it has no response.
            bool isHealthy = clusterMemberResponses.TryGetValue(member.InternalId, out ActionResponseClusterMetadataItem? response) && response.Success;
            if(!isHealthy && member.ClusterState == ProtocolAdapterClusterState.Available)
            {
                shouldUpdateClusterPaState = true;
                // Runs outside the semaphore, because this overload takes the semaphore itself.
                await UpdateProtocolAdapterClusterStatusAsync(member, ProtocolAdapterClusterState.OnHold)
                    .ConfigureAwait(false);
                BrowserNotificationService.SendProtocolAdapterConnectionNotification(member, BrowserNotificationType.ItemOnHold);
            }
            else if(isHealthy && member.ClusterState == ProtocolAdapterClusterState.OnHold)
            {
                shouldUpdateClusterPaState = true;
                await UpdateProtocolAdapterClusterStatusAsync(member, ProtocolAdapterClusterState.Available)
                    .ConfigureAwait(false);
                BrowserNotificationService.SendProtocolAdapterConnectionNotification(member, BrowserNotificationType.ItemActive);
            }
        }

        // Recomputes the cluster adapter's aggregate state once more under the lock with a fresh
        // context after all member changes; when no member changed, nothing is written.
        if(shouldUpdateClusterPaState)
        {
            await DatabaseContextSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                await using ApplicationDbContext context = MsDbContextFactory.CreateNewApplicationDbContext();
                await UpdateClusterProtocolAdapterClusterStatusAsync(context, clusterProtocolAdapterId)
                    .ConfigureAwait(false);
            }
            finally
            {
                DatabaseContextSemaphore.Release();
            }
        }
    }

    /// <summary>
    /// Moves an OnHold cluster member back to Available after its API instance reconnects; members
    /// in other states are ignored.
    /// </summary>
    public async Task UpdateClusterMemberAfterApiInstanceReconnectionAsync(DataStructures.SystemComponentEntities.ProtocolAdapter clusterMember, int protocolId)
    {
        if(!clusterMember.IsClusterMember() || clusterMember.ClusterState != ProtocolAdapterClusterState.OnHold)
        {
            return;
        }

        Log.Debug("Updating cluster member protocol adapter {ClusterMemberInternalId} from {ProtocolAdapterClusterState} to {Available} after API instance reconnection", clusterMember.InternalId, ProtocolAdapterClusterState.OnHold, ProtocolAdapterClusterState.Available);
        // Marks the protocol as initialized in memory before the state change, so the
        // cluster-level check below sees this member as initialized.
        ProtocolAdapterInMemoryService.UpdateProtocolAdapterProtocolInitializeStatus(clusterMember.Id, protocolId, ProtocolAdapterProtocolInitializationStatus.Success);
        await UpdateProtocolAdapterClusterStatusAsync(clusterMember, ProtocolAdapterClusterState.Available)
            .ConfigureAwait(false);

        var clusterPaId = clusterMember.ClusterProtocolAdapterId!.Value;
        // If any member of the cluster now has this protocol initialized, the cluster adapter's
        // protocol mapping is marked initialized in the database.
        if(ProtocolAdaptersService.ClusterHasAtLeastOneProtocolAdapterWithProtocolInitialized(clusterPaId, protocolId))
        {
            await DatabaseContextSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                await using ApplicationDbContext context = MsDbContextFactory.CreateNewApplicationDbContext();
                await ProtocolAdaptersService.UpdateProtocolToProtocolAdapterInitializedStateAsync(context, clusterPaId, protocolId, true)
                    .ConfigureAwait(false);
            }
            finally
            {
                DatabaseContextSemaphore.Release();
            }
        }

        // The notification is sent only after the member state and the cluster-level flag have
        // been written.
        BrowserNotificationService.SendProtocolAdapterConnectionNotification(clusterMember, BrowserNotificationType.ItemActive);
    }

    /// <summary>
    /// Handles an API instance disconnecting from a cluster member: it clears the member's protocol
    /// status, puts an Available member on hold, and clears the cluster-level flag when no member
    /// still has the protocol.
    /// </summary>
    public async Task UpdateClusterMemberAfterApiInstanceDisconnectsAsync(DataStructures.SystemComponentEntities.ProtocolAdapter clusterMember, int protocolId)
    {
        if(!clusterMember.IsClusterMember())
        {
            return;
        }

        //the in-memory data can be polluted with stale data (e.g. rapid disconnect / reconnect) so we have to treat it as being untrusted
        var memberInitStatesDictionary = ProtocolAdapterInMemoryService.GetClusterMemberProtocolAdapterProtocolInitializedStates([clusterMember.Id]);
        // Available members always need handling. OnHold members need it only if memory still
        // records Success for this protocol.
        var memberAdapterIsActive = clusterMember.ClusterState == ProtocolAdapterClusterState.Available;

        var memberWasInitialized = clusterMember.ClusterState == ProtocolAdapterClusterState.OnHold &&
                        memberInitStatesDictionary.TryGetValue(clusterMember.Id, out var memberInitStatus) &&
                        memberInitStatus.ProtocolsInitializedStatuses.TryGetValue(protocolId, out var memberInitStatusForProtocol) &&
                        memberInitStatusForProtocol == ProtocolAdapterProtocolInitializationStatus.Success;

        // A member that is neither Available nor initialized for this protocol needs no change.
        if(!memberAdapterIsActive && !memberWasInitialized)
        {
            Log.Debug("Cluster member {ClusterMemberInternalId} is not available and its protocol with ID {ProtocolId} is not initialized, no need to update its status after API instance disconnected", clusterMember.InternalId, protocolId);
            return;
        }

        // Clearing this before the cluster-wide check below makes this member count as not
        // initialized there.
        ProtocolAdapterInMemoryService.UpdateProtocolAdapterProtocolInitializeStatus(clusterMember.Id, protocolId, ProtocolAdapterProtocolInitializationStatus.NotInitialized);

        // Available members go to OnHold. OnHold members keep their state, and only their protocol
        // status changed.
        if(memberAdapterIsActive)
        {
            Log.Debug("Updating cluster member protocol adapter {ClusterMemberInternalId} from {ProtocolAdapterClusterState} to {Hold} after API instance disconnected", clusterMember.InternalId, ProtocolAdapterClusterState.Available, ProtocolAdapterClusterState.OnHold);
            await UpdateProtocolAdapterClusterStatusAsync(clusterMember, ProtocolAdapterClusterState.OnHold)
                .ConfigureAwait(false);
        }
        else
        {
            Log.Debug("Updated protocol initialization status for {ProtocolAdapterClusterState} cluster member protocol adapter {ClusterMemberInternalId} for protocol with ID {ProtocolId} after API instance disconnected", ProtocolAdapterClusterState.OnHold, clusterMember.InternalId, protocolId);
        }

        int clusterPaId = clusterMember.ClusterProtocolAdapterId!.Value;
        // Once no member has the protocol initialized, the cluster adapter's protocol mapping is
        // set to not initialized.
        if(!ProtocolAdaptersService.ClusterHasAtLeastOneProtocolAdapterWithProtocolInitialized(clusterPaId, protocolId))
        {
            await DatabaseContextSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                await using ApplicationDbContext context = MsDbContextFactory.CreateNewApplicationDbContext();
                await ProtocolAdaptersService.UpdateProtocolToProtocolAdapterInitializedStateAsync(context, clusterPaId, protocolId, false)
                    .ConfigureAwait(false);
            }
            finally
            {
                DatabaseContextSemaphore.Release();
            }
        }
    }

    /// <summary>
    /// Runs only for adapters in the Cluster role, after one of their protocol instances
    /// disconnects or is deleted.
    /// </summary>
    public async Task UpdateClusterStateOnProtocolInstanceDisconnectionOrDeletionAsync(DataStructures.SystemComponentEntities.ProtocolInstance protocolInstance, DataStructures.SystemComponentEntities.ProtocolAdapter? protocolAdapter)
    {
        if(protocolAdapter == null || protocolAdapter.ClusterRole != ProtocolAdapterClusterRole.Cluster)
        {
            return;
        }

        // The work below happens only when the cluster adapter has no protocol instances left.
        bool protocolAdapterHasNoInstances = !ProtocolAdapterInMemoryService.GetProtocolInstancesByProtocolAdapterId(protocolAdapter.Id, true).Any();
        if(protocolAdapterHasNoInstances)
        {
            var onHoldMembers = ProtocolAdapterInMemoryService.GetClusterMembers(protocolAdapter.Id)
                                                              .Where(x => x.ClusterState == ProtocolAdapterClusterState.OnHold)
                                                              .ToList();
            // Initialization states of the on-hold members are read before the lock is taken and
            // are not reread inside the loop.
            var onHoldMemberInitStates = ProtocolAdapterInMemoryService.GetClusterMemberProtocolAdapterProtocolInitializedStates(onHoldMembers.Select(pa => pa.Id));
            // One context and one lock cover the whole loop, so member updates inside it use the
            // internal helper with that context.
            await DatabaseContextSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                await using ApplicationDbContext context = MsDbContextFactory.CreateNewApplicationDbContext();
                foreach(DataStructures.SystemComponentEntities.ProtocolAdapter onHoldMember in onHoldMembers)
                {
                    // Requires the instance to have a ProtocolToProtocolAdapterId; the protocol id
                    // is taken from that mapping.
                    int protocolId = ProtocolAdapterInMemoryService.GetProtocolToProtocolAdapterById(protocolInstance.ProtocolToProtocolAdapterId!.Value)
                                                                   .ProtocolId;
                    // Only members with a recorded status for this protocol that is not
                    // NotInitialized are considered.
                    if(onHoldMemberInitStates.TryGetValue(onHoldMember.Id, out var memberInitStatuses) &&
                       memberInitStatuses.ProtocolsInitializedStatuses.TryGetValue(protocolId, out var memberInitStatusForProtocol) &&
                       memberInitStatusForProtocol != ProtocolAdapterProtocolInitializationStatus.NotInitialized)
                    {
                        if(memberInitStatusForProtocol == ProtocolAdapterProtocolInitializationStatus.NotInitialized)
                        {
                            memberInitStatuses = ProtocolAdapterInMemoryService.UpdateProtocolAdapterProtocolInitializeStatus(onHoldMember.Id, protocolId, ProtocolAdapterProtocolInitializationStatus.Success);
                            await ProtocolAdaptersService.UpdateProtocolToProtocolAdapterInitializedStateAsync(context, protocolAdapter.Id, protocolId, true)
                                .ConfigureAwait(false);
                        }

                        // A member becomes Available only when every protocol in its status set is
                        // initialized.
                        if(memberInitStatuses.AllProtocolsAreInitialized())
                        {
                            // Uses the internal helper because the semaphore is already held here.
                            await UpdateProtocolAdapterClusterStatusInternalAsync(context, onHoldMember, ProtocolAdapterClusterState.Available)
                                .ConfigureAwait(false);
                        }
                    }
                }
            }
            finally
            {
                DatabaseContextSemaphore.Release();
            }
        }
    }

    //private helper method because the update isn't valid outside of the cluster consistency/struct, so we don't wish to give this much scope
    private async Task UpdateProtocolAdapterClusterStatusInternalAsync(ApplicationDbContext context, DataStructures.SystemComponentEntities.ProtocolAdapter protocolAdapter, ProtocolAdapterClusterState newClusterState)
    {
        //update the database first in case of failure so we don't have to roll back the in-memory
        await ProtocolAdaptersDatabaseService.UpdateProtocolAdapterClusterState(context, protocolAdapter.Id, newClusterState)
            .ConfigureAwait(false);
        // Memory is updated after the database write, so a failed write leaves memory unchanged.
        ProtocolAdapterInMemoryService.UpdateProtocolAdapterClusterState(protocolAdapter.Id, newClusterState);

        // Requires a parent cluster id; the parent's aggregate state is recomputed from all of its
        // members after this change.
        await UpdateClusterProtocolAdapterClusterStatusAsync(context, protocolAdapter.ClusterProtocolAdapterId!.Value)
            .ConfigureAwait(false);

        // The consistency manager is told last, after both stores and the parent state are
        // updated.
        await ConsistencyManager.OnProtocolAdapterClusterMemberStatusUpdateAsync(protocolAdapter, newClusterState).ConfigureAwait(false);
    }

    /// <summary>
    /// Recomputes one cluster adapter's state from its members' states and writes it only when it
    /// differs.
    /// </summary>
    private async Task UpdateClusterProtocolAdapterClusterStatusAsync(ApplicationDbContext context, int clusterProtocolAdapterId)
    {

        DataStructures.SystemComponentEntities.ProtocolAdapter? clusterPa = ProtocolAdaptersService.GetProtocolAdapterById(clusterProtocolAdapterId);
        if(clusterPa == null)
        {
            // A missing cluster adapter leaves everything unchanged without logging.
            return;
        }

        // The fold gives Available if any member is Available, gives NotClustered only if every
        // member is NotClustered, and otherwise gives Unhealthy. For example, OnHold, Available,
        // OnHold gives Available; NotClustered, OnHold gives Unhealthy; a single OnHold member
        // yields OnHold because Aggregate returns a lone element unchanged. An empty member list
        // makes Aggregate throw.
        IEnumerable<DataStructures.SystemComponentEntities.ProtocolAdapter> clusterMembers = ProtocolAdaptersService.GetClusterMembers(clusterProtocolAdapterId);
        //see the definition of the cluster status enum for more information over why we have this function
        ProtocolAdapterClusterState newClusterPaState = clusterMembers.Select(pa => pa.ClusterState)
                                                                      .Aggregate((overall, next) => overall != ProtocolAdapterClusterState.Available && next != ProtocolAdapterClusterState.Available
                                                                                                        ? overall == ProtocolAdapterClusterState.NotClustered && next == ProtocolAdapterClusterState.NotClustered
                                                                                                              ? ProtocolAdapterClusterState.NotClustered
                                                                                                              : ProtocolAdapterClusterState.Unhealthy
                                                                                                        : ProtocolAdapterClusterState.Available);
        // Writes the database first and then memory, and only on a real change, so repeated
        // recomputes with the same result cause no writes.
        if(clusterPa.ClusterState != newClusterPaState)
        {
            Log.Debug("Update cluster PA State: for cluster protocolAdapterId = {ClusterPaId}, clusterState = {ProtocolAdapterClusterState}", clusterPa.Id, newClusterPaState);
            await ProtocolAdaptersDatabaseService.UpdateProtocolAdapterClusterState(context, clusterPa.Id, newClusterPaState)
                .ConfigureAwait(false);
            ProtocolAdapterInMemoryService.UpdateProtocolAdapterClusterState(clusterPa.Id, newClusterPaState);
        }
    }
}
