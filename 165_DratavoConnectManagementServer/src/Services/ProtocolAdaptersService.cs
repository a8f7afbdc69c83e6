using Serilog;
namespace Dratavo.Connect.ManagementServer.Services;

using Microsoft.FeatureManagement;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus;
using Dratavo.Connect.ManagementServer.Services.DeviceViews.Builders;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;
using Dratavo.Connect.ManagementServer.Services.ProtocolInstances;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.Connect.ManagementServer.WebEntities.ProtocolEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Utilities.Extensions;

using System.Reflection;
using System.Text.Json;

using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;

/// <summary>
///     Implements service for configured protocol adapters.
/// </summary>
public class ProtocolAdaptersService : IProtocolAdaptersService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

    public ProtocolAdaptersService(IProtocolAdaptersDatabaseService protocolAdaptersDatabaseService,
        IProtocolInstancesDatabaseService protocolInstancesDatabaseService,
        IProtocolToProtocolAdapterDatabaseService protocolToProtocolAdapterDatabaseService,
        IProtocolAdapterInMemoryService protocolAdapterInMemoryService,
        IAuditLoggingService auditLoggingService,
        ICacheManagerDevice cacheManagerDevice,
        IFeatureManagerSnapshot featureManagerSnapshot)
    {
        ProtocolAdaptersDatabaseService = protocolAdaptersDatabaseService;
        ProtocolInstancesDatabaseService = protocolInstancesDatabaseService;
        ProtocolToProtocolAdapterDatabaseService = protocolToProtocolAdapterDatabaseService;
        ProtocolAdapterInMemoryService = protocolAdapterInMemoryService;
        AuditLoggingService = auditLoggingService;
        CacheManagerDevice = cacheManagerDevice;
        FeatureManagerSnapshot = featureManagerSnapshot;
    }

    public void Initialize(ICommunicationService communicationService,
        IActionCreationService actionCreationService,
        IProfileAndStateParserService profileAndStateParserService,
        IBrowserNotificationService browserNotificationService,
        IConsistencyManager consistencyManager,
        IProtocolAdapterStateProcessorService protocolAdapterStateProcessorService,
        IMessageParser messageParser,
        IProtocolAdapterRemoteUpdateService protocolAdapterRemoteUpdateService,
        IProtocolAdapterApiInstanceStatusConsensusService protocolAdapterApiInstanceStatusConsensusService,
        IProtocolAdapterClusterStatusService protocolAdapterClusterStatusService,
        IDeviceProtocolConnectionService deviceProtocolConnectionService)
    {
        CommunicationService = communicationService;
        ActionCreationService = actionCreationService;
        ProfileAndStateParserService = profileAndStateParserService;
        BrowserNotificationService = browserNotificationService;
        ConsistencyManager = consistencyManager;
        ProtocolAdapterStateProcessorService = protocolAdapterStateProcessorService;
        MessageParser = messageParser;
        ProtocolAdapterRemoteUpdateService = protocolAdapterRemoteUpdateService;
        ProtocolAdapterApiInstanceStatusConsensusService = protocolAdapterApiInstanceStatusConsensusService;
        ProtocolAdapterClusterStatusService = protocolAdapterClusterStatusService;
        DeviceProtocolConnectionService = deviceProtocolConnectionService;
    }

    private IProtocolAdapterStateProcessorService ProtocolAdapterStateProcessorService { get; set; }
    private IActionCreationService ActionCreationService { get; set; }
    private ICommunicationService CommunicationService { get; set; }
    private IMessageParser MessageParser { get; set; }
    private IProtocolAdaptersDatabaseService ProtocolAdaptersDatabaseService { get; }
    private IProfileAndStateParserService ProfileAndStateParserService { get; set; }
    private IProtocolInstancesDatabaseService ProtocolInstancesDatabaseService { get; }
    private IBrowserNotificationService BrowserNotificationService { get; set; }
    private IConsistencyManager ConsistencyManager { get; set; }
    private IProtocolAdapterClusterStatusService ProtocolAdapterClusterStatusService { get; set; }
    private IProtocolToProtocolAdapterDatabaseService ProtocolToProtocolAdapterDatabaseService { get; }
    private IProtocolAdapterInMemoryService ProtocolAdapterInMemoryService { get; }
    private IAuditLoggingService AuditLoggingService { get; }
    private ICacheManagerDevice CacheManagerDevice { get; }
    private IProtocolAdapterRemoteUpdateService ProtocolAdapterRemoteUpdateService { get; set; }
    private IProtocolAdapterApiInstanceStatusConsensusService ProtocolAdapterApiInstanceStatusConsensusService { get; set; }
    private IDeviceProtocolConnectionService DeviceProtocolConnectionService { get; set; }
    private IFeatureManagerSnapshot FeatureManagerSnapshot { get; set; }

    public ICachedCollection<ProtocolAdapter> GetProtocolAdapterCachedCollection(IEnumerable<int?> ids)
    {
        if (ids == null)
        {
            // A null id list gives an empty collection and never queries the cache. Null entries
            // and duplicates are removed before the lookup.
            return new CachedCollection<ProtocolAdapter>(null, x => x.Id);
        }

        return new CachedCollection<ProtocolAdapter>(ProtocolAdapterInMemoryService.GetProtocolAdaptersByIds(ids.Where(x => x.HasValue).Select(x => x.Value).Distinct()), x => x.Id);
    }

    public ICachedCollection<ProtocolInstance> GetProtocolInstanceCachedCollection(IEnumerable<int?> ids)
    {
        if (ids == null)
        {
            return new CachedCollection<ProtocolInstance>(null, x => x.Id);
        }

        return new CachedCollection<ProtocolInstance>(ProtocolAdapterInMemoryService.GetProtocolInstancesByIds(ids.Where(x => x.HasValue).Select(x => x.Value).Distinct()), x => x.Id);
    }

    public ICachedCollection<ProtocolDefinition> GetProtocolCachedCollection(IEnumerable<int> ids)
    {
        if (ids == null)
        {
            return new CachedCollection<ProtocolDefinition>(null, x => x.Id);
        }

        return new CachedCollection<ProtocolDefinition>(ProtocolAdapterInMemoryService.GetProtocolDefinitionsByIds(ids.Distinct()), x => x.Id);
    }

    /// <summary>
    ///     Validate the protocolAdapterId and get the protocol .
    ///     Builds an action with the action Id and inputs, sends it to the TE.
    /// </summary>
    /// <returns></returns>
    public async Task<Dictionary<string, string>> ExecuteProtocolActionForProtocolAdapterAsync(ApplicationDbContext context, int adapterId, ProtocolActionExecutionView protocolActionExecutionView, int? userId,
        int protocolId)
    {
        // Verify that the protocol adapter id is valid
        var protocolAdapter = ValidateAndGetProtocolAdapter(adapterId);

        // Verify the protocol Id is valid and referenced by the protocol adapter
        ValidateAndGetProtocol(protocolId, protocolAdapter);

        // A single instance address limits the action to that instance. Without one, the action is
        // broadcast to the whole adapter.
        List<string> protocolInstances = string.IsNullOrEmpty(protocolActionExecutionView?.ProtocolInstanceId)
            ? null
            : [protocolActionExecutionView.ProtocolInstanceId];

        // Send back the null for the transaction for now as the Message Parser doesn't return it
        await ExecuteProtocolAdapterActionInternalAsync(context, protocolAdapter, protocolActionExecutionView?.InputAction, protocolInstances, userId, protocolId);

        return null;
    }

    /// <param name="instanceAddresses">Protocol instance addresses. In a case of null, all instances will be selected</param>
    private async Task ExecuteProtocolAdapterActionInternalAsync(ApplicationDbContext context,
        ProtocolAdapter protocolAdapter,
        BrowserInputActionView inputAction,
        IList<string> instanceAddresses,
        int? userId,
        int protocolId)
    {
        var protocol = ValidateAndGetProtocol(protocolId, protocolAdapter);

        try
        {
            var action = await ValidateAndCreateActionAsync(context, inputAction, protocol, protocolAdapter);

            // A null address list means one broadcast message for the whole adapter. An empty list
            // sends nothing at all.
            if (instanceAddresses == null)
            {
                // broadcast (for a whole protocol adapter)
                var broadcastMsg = MessageParser.CreateManualProtocolActionMessage(action, protocolAdapter.InternalId, userId, protocol.InternalId, null);

                await CommunicationService.SendMsgToTransactionEngineAsync(broadcastMsg);

                AuditLoggingService.ProtocolActionTriggered(broadcastMsg.ProtocolAction, protocolAdapter, protocol.Name);

                return;
            }

            // multiple protocol instance addresses
            foreach (var address in instanceAddresses)
            {
                var outgoingMsg = MessageParser.CreateManualProtocolActionMessage(action, protocolAdapter.InternalId, userId, protocol.InternalId, address);

                await CommunicationService.SendMsgToTransactionEngineAsync(outgoingMsg);

                AuditLoggingService.ProtocolActionTriggered(outgoingMsg.ProtocolAction, protocolAdapter, protocol.Name);
            }
        }
        catch (FailedOperationException ex)
        {
            Log.Warning(ex, "Failed to execute protocol adapter action {ActionId}", inputAction?.Id);

            BrowserNotificationService.SendProtocolActionNotification(BrowserNotificationType.ProtocolAdapterActionFail, inputAction?.Id, protocolAdapter.Id,
                protocolAdapter.Name, userId, ex.Message);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to execute protocol adapter action {ActionId}", inputAction?.Id);

            BrowserNotificationService.SendProtocolActionNotification(BrowserNotificationType.ProtocolAdapterActionFail, inputAction?.Id, protocolAdapter.Id,
                protocolAdapter.Name, userId, "Unexpected error occurred while executing the action");
        }
    }

    public async Task ExecuteProtocolInstancesActionAsync(ApplicationDbContext context, ProtocolInstanceActionExecutionView executionView, int? userId, int protocolId)
    {
        var protocol = ValidateAndGetProtocol(protocolId);

        if (executionView?.InputAction == null)
        {
            throw new InvalidArgumentException(ErrorCode.ProtocolInvalidInputActionError, "InputAction");
        }

        var protocolInstancesWithSameProtocolId = ProtocolAdapterInMemoryService.GetProtocolInstancesByIds(executionView.ProtocolInstanceIds)
            .Where(x => x.ProtocolToProtocolAdapter != null && x.ProtocolToProtocolAdapter.ProtocolId == protocolId).ToList();

        // Unknown ids and instances bound to another protocol both shrink the list, so any
        // mismatch rejects the whole request. Duplicate ids in the request also trigger this
        // rejection.
        if (protocolInstancesWithSameProtocolId.Count != executionView.ProtocolInstanceIds.Count)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidProtocolInstance, "ProtocolInstanceIds", "Some protocol instances do not match the supplied protocol ID");
        }

        // Instances are grouped per adapter so each adapter gets one call with its own instance
        // addresses.
        var instanceIdsByPa = protocolInstancesWithSameProtocolId.GroupBy(x => x.ProtocolToProtocolAdapter?.ProtocolAdapter).ToDictionary(x => x.Key,
            x => x.Select(pi => pi.Address).ToList());


        foreach (var (pa, pis) in instanceIdsByPa)
        {
            try
            {
                Log.Information("Sending protocol action for {PisCount} protocol instances to PA {PaId} - {PaInternalId}", pis.Count, pa.Id, pa.InternalId);

                await ExecuteProtocolAdapterActionInternalAsync(context, pa, executionView.InputAction, pis, userId, protocolId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception for protocol adapter action {InputActionId} for {PisCount} protocol instances to PA {PaId} - {PaInternalId}",
                    executionView.InputAction.Id, pis.Count, pa.Id, pa.InternalId);

                BrowserNotificationService.SendProtocolActionNotification(BrowserNotificationType.ProtocolAdapterActionFail, executionView.InputAction.Id, pa.Id,
                    pa.Name, userId);
            }
        }
    }

    /// <summary>
    ///     This function is executed in MANUAL mode only!
    ///     Builds an action with the action Id and inputs and sends it to the TE.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="executionView">The execution view constructed out of the UI values.</param>
    /// <param name="userId">The id of the authenticated user can be OS or DRATAVO Connect user.</param>
    /// <param name="protocolId">Protocol ID.</param>
    /// <returns></returns>
    public async Task<Dictionary<string, string>> ExecuteProtocolActionAsync(ApplicationDbContext context, ProtocolAdapterActionExecutionView executionView, int? userId, int protocolId)
    {
        // Verify the protocol Id is valid
        ValidateAndGetProtocol(protocolId);

        if (executionView?.InputAction == null)
        {
            throw new InvalidArgumentException(ErrorCode.ProtocolInvalidInputActionError, "InputAction");
        }

        // Validate the protocol adapter ids and get them
        var protocolAdapters = executionView.ProtocolAdapterIds.Select(ValidateAndGetProtocolAdapter);

        foreach (var pa in protocolAdapters)
        {
            try
            {
                Log.Information("Sending protocol adapter action to PA {PaId} - {PaInternalId}", pa.Id, pa.InternalId);

                await ExecuteProtocolAdapterActionInternalAsync(context, pa, executionView.InputAction, null, userId, protocolId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception for protocol adapter action {InputActionId} to PA {PaId} - {PaInternalId}",
                    executionView.InputAction.Id, pa.Id, pa.InternalId);

                BrowserNotificationService.SendProtocolActionNotification(BrowserNotificationType.ProtocolAdapterActionFail, executionView.InputAction.Id, pa.Id, pa.Name,
                    userId, "Unexpected error occurred while executing the action");
            }
        }

        return null;
    }

    public IEnumerable<ProtocolAdapter> GetProtocolAdapters()
    {
        return ProtocolAdapterInMemoryService.GetAllProtocolAdapters();
    }

    public ProtocolAdapterUpdateStatus GetUpdateStatus(int protocolAdapterId, string version)
    {
        var updateStatus = ProtocolAdapterRemoteUpdateService.GetUpdateStatus(protocolAdapterId, version);

        // A Disconnected update status is shown as InProgress, since an adapter that drops out
        // during an update is treated as still updating.
        if (updateStatus == ProtocolAdapterUpdateStatus.Disconnected)
        {
            return ProtocolAdapterUpdateStatus.InProgress;
        }

        return updateStatus;
    }

    public IEnumerable<ProtocolAdapter> GetProtocolAdaptersIgnoreCache(ApplicationDbContext context)
    {
        // All the Protocol Adapters, no matter on what ME they are connected to!
        return ProtocolAdaptersDatabaseService.GetAllReadOnly(context);
    }

    public IEnumerable<ProtocolAdapter> GetProtocolAdaptersByProtocolId(int protocolId, bool? initialized, bool includeClusterMembers)
    {
        // All available PAs (cluster and standalone) for the specified protocol
        var protocolAdapters = ProtocolAdapterInMemoryService.GetProtocolAdaptersByProtocolId(protocolId, initialized);
        if (includeClusterMembers)
        {
            var resultPas = new List<ProtocolAdapter>();
            foreach (var masterPa in protocolAdapters.Where(x => x.ClusterRole == ProtocolAdapterClusterRole.Cluster))
            {
                var clusterMembers = GetClusterMembers(masterPa.Id);
                if (initialized.HasValue)
                {
                    if (initialized.Value)
                    {
                        resultPas.AddRange(clusterMembers.Where(x => x.ClusterState == ProtocolAdapterClusterState.Available));
                    }
                    else
                    {
                        // Here we consider cluster members that are not yet initialized to at least one protocol instance
                        resultPas.AddRange(clusterMembers.Where(x => x.ClusterState != ProtocolAdapterClusterState.Available));
                    }
                }
                else
                {
                    resultPas.AddRange(clusterMembers);
                }
            }

            resultPas.AddRange(protocolAdapters);
            protocolAdapters = resultPas;
        }

        return protocolAdapters;
    }

    public IEnumerable<ProtocolAdapter> GetClusterMembers(int clusterProtocolAdapterId)
    {
        return ProtocolAdapterInMemoryService.GetClusterMembers(clusterProtocolAdapterId);
    }

    /// <summary>
    ///     Connects the protocol adapter (or its cluster structure), then checks if the protocol adapter has a new version.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="internalId">A unique identifier of the protocol adapter.</param>
    /// <param name="address">The Protocol Adapter's message broker address</param>
    /// <param name="version">The Protocol Adapter's version</param>
    /// <param name="componentType">The Protocol Adapter's component type</param>
    /// <param name="runtimeIdentifier">The Protocol Adapter's runtime identifier</param>
    /// <param name="paPurposeStr">The Protocol Adapters purpose</param>
    public async Task<(ProtocolAdapter, bool)> TryConnectProtocolAdapterAsync(ApplicationDbContext context, string internalId, string address, string version, ComponentType componentType,
        string runtimeIdentifier, string paPurposeStr)
    {
        var existingPa = ProtocolAdapterInMemoryService.GetProtocolAdapterByInternalId(internalId);

        // WinX64 is the fallback when the adapter sends no runtime identifier. A value that is
        // sent goes through ParseSafely instead.
        var runtime = RuntimeIdentifier.WinX64;
        if (string.IsNullOrEmpty(runtimeIdentifier))
        {
            Log.Warning("Protocol Adapter #Id:{Id} does not send runtime identifier, defaulting to {Runtime}", internalId, runtime);
        }
        else
        {
            runtime = RuntimeIdentifier.ParseSafely(runtimeIdentifier);
        }

        var paPurpose = await GetProtocolAdapterPurposeAsync(paPurposeStr);

        var versionCheckPa = new ProtocolAdapter
        {
            Id = existingPa?.Id ?? 0,
            InternalId = internalId,
            Address = address,
            Version = version,
            ComponentType = componentType,
            RuntimeIdentifier = runtime,
            Purpose = paPurpose,
        };

        // The version check runs on a temporary copy built from handshake data, before anything is
        // persisted. Id 0 marks an adapter that is not in the cache yet.
        var updatePossible = (await ProtocolAdapterRemoteUpdateService.CheckVersionUpdateOptionsAsync(context, versionCheckPa)).updateReady;

        // Always called with the connected flag, even for an unknown internal id, so the database
        // layer decides whether a record is created or found.
        var updatedPa = await UpdatePaOnStateChangeAsync(context, existingPa, internalId, isConnected: true, address, version, componentType, runtime, paPurpose);

        // Members move to ReadyForProtocolInit on connect. If the persist step returned null, this
        // also returns null and is handled below.
        updatedPa = await ChangeProtocolAdapterConnectionStateAsync(context, updatedPa, ProtocolAdapterClusterState.NotInitialized);

        if (updatedPa == null)
        {
            Log.Error("Unable to update PA connection state for unknown protocol adapter with ID {InternalId}", internalId);
            return (null, false);
        }

        // The remote update starts only after the adapter is stored as connected, so the update
        // service sees its current id and state.
        if (updatePossible)
        {
            await ProtocolAdapterRemoteUpdateService.StartRemoteUpdateAsync(context, updatedPa);

            return (updatedPa, true);
        }

        return (updatedPa, false);
    }

    /// <summary>
    ///     Marks the protocol adapter (or its cluster structure) as disconnected.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="internalId">A unique identifier of the protocol adapter.</param>
    public async Task<ProtocolAdapter> DisconnectProtocolAdapterAsync(ApplicationDbContext context, string internalId)
    {
        var existingPa = ProtocolAdapterInMemoryService.GetProtocolAdapterByInternalId(internalId);
        if (existingPa == null)
        {
            return null;
        }

        var updatedPa = await UpdatePaOnStateChangeAsync(context, existingPa, internalId, isConnected: false);

        return await ChangeProtocolAdapterConnectionStateAsync(context, updatedPa, ProtocolAdapterClusterState.NotRunning);
    }

    /// <summary>
    ///     Sets the cluster protocol adapter status to ReadyForProtocolInit if it's ready
    ///     and sets the status to available if all pa's have finished protocol initialization
    /// </summary>
    /// <param name="context"></param>
    /// <param name="protocolAdapterId">Protocol Adapter id</param>
    /// <param name="protocolId">Protocol Id</param>
    /// <param name="isInitialized">Protocol Initialized State</param>
    /// <param name="initializeSuccessDetails">the protocol adapter reported success status details</param>
    public async Task UpdateProtocolInitializedStateOfProtocolAdapterAsync(ApplicationDbContext context, int protocolAdapterId, int protocolId, bool isInitialized, InitializeProtocolSuccessResponse initializeSuccessDetails = null)
    {
        Log.Debug("UpdateProtocolInitializedStateOfProtocolAdapterAsync, pa id = {ProtocolAdapterId}, protocolId = {ProtocolId}, isInitialized = {IsInitialized}", protocolAdapterId, protocolId, isInitialized);

        var protocolAdapter = ProtocolAdapterInMemoryService.GetProtocolAdapterById(protocolAdapterId);
        if (protocolAdapter == null)
        {
            Log.Error("UpdateProtocolInitializedStateOfProtocolAdapterAsync: unknown protocolAdapterId: {ProtocolAdapterId}", protocolAdapterId);
            return;
        }

        // Update the in memory storage
        var thisProtocolAdaptersNewInitStatus = GetProtocolAdapterProtocolInitializationStatus(initializeSuccessDetails, protocolAdapter.IsClusterMember());
        // The member's own status is recorded even for cluster records and unknown cluster links,
        // which return just below.
        var paInitInfo = ProtocolAdapterInMemoryService.UpdateProtocolAdapterProtocolInitializeStatus(protocolAdapterId, protocolId, thisProtocolAdaptersNewInitStatus);

        if (paInitInfo?.ProtocolsInitializedStatuses == null)
        {
            Log.Error("UpdateProtocolInitializedStateOfProtocolAdapterAsync: there is no proper 'ProtocolAdapterInitializationStatus' for this protocol adapter ({ProtocolAdapterId})",
                protocolAdapterId);
            return;
        }

        // Protocol initialization is reported by physical adapters only, so a cluster record here
        // ends processing without touching the database.
        if (protocolAdapter.ClusterRole == ProtocolAdapterClusterRole.Cluster)
        {
            Log.Error("UpdateProtocolInitializedStateOfProtocolAdapterAsync: impossible to update a protocol initialization state for a cluster's protocol");
            return;
        }

        BrowserNotificationType? notificationType = null;
        bool isInitializedForDb;
        int protocolAdapterIdForDb;

        if (protocolAdapter.ClusterRole == ProtocolAdapterClusterRole.ClusterMember)
        {
            // A member with no cluster link has its in-memory status updated above, but neither
            // the database nor the notifications change.
            if (protocolAdapter.ClusterProtocolAdapterId == null)
            {
                return;
            }

            var protocolsInitStates = paInitInfo.ProtocolsInitializedStatuses;

            // Here if all are in the READY state, we need to change the cluster's state to 'Available', to enable Transactions
            var allProtocolStatesAreReady = protocolsInitStates.Values.All(x => x != ProtocolAdapterProtocolInitializationStatus.NotInitialized);
            if (allProtocolStatesAreReady)
            {
                var allAreAvailable = protocolsInitStates.Values.All(x => x == ProtocolAdapterProtocolInitializationStatus.Success);
                if (allAreAvailable)
                {
                    await ProtocolAdapterClusterStatusService.UpdateProtocolAdapterClusterStatusAsync(protocolAdapter, ProtocolAdapterClusterState.Available).ConfigureAwait(false);
                    notificationType = BrowserNotificationType.ProtocolAdapterInitialized;
                }
                else
                {
                    // The name is misleading. This is true when no protocol failed outright, so
                    // the remaining non-Success statuses are all
                    // SuccessWithUnreachableApiInstances. A member with any Failure gets no state
                    // change and no notification.
                    var someUnreachableInstances = protocolsInitStates.Values.All(x => x != ProtocolAdapterProtocolInitializationStatus.Fail);
                    if (someUnreachableInstances)
                    {
                        await ProtocolAdapterClusterStatusService.UpdateProtocolAdapterClusterStatusAsync(protocolAdapter, ProtocolAdapterClusterState.AvailableWithFailedInstance).ConfigureAwait(false);
                        notificationType = BrowserNotificationType.ClusterProtocolAdapterInitializationSucceededWithFailedInstances;
                    }
                }
            }

            // UPDATE DB
            var clusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId.Value;

            // The cluster's persisted flag follows the whole cluster, not this member, so it stays
            // true while any member has the protocol initialized.
            isInitializedForDb = ClusterHasAtLeastOneProtocolAdapterWithProtocolInitialized(clusterProtocolAdapterId, protocolId);
            protocolAdapterIdForDb = clusterProtocolAdapterId;
        }
        else // StandalonePa
        {
            isInitializedForDb = isInitialized;
            protocolAdapterIdForDb = protocolAdapterId;

            if (isInitialized)
            {
                // A count of exactly 1 is read as "this call produced the first Success". Later
                // successes on other protocols of the same adapter send no notification.
                if (paInitInfo.ProtocolsInitializedStatuses.Values.Count(x => x == ProtocolAdapterProtocolInitializationStatus.Success) == 1) // a protocol just got initialized in this function call
                {
                    notificationType = BrowserNotificationType.ProtocolAdapterInitialized;
                }
            }
        }

        await UpdateProtocolToProtocolAdapterInitializedStateAsync(context, protocolAdapterIdForDb, protocolId, isInitializedForDb).ConfigureAwait(false);

        if (notificationType != null)
        {
            BrowserNotificationService.SendProtocolAdapterConnectionNotification(
                protocolAdapter,
                notificationType.Value);
        }
    }

    private static ProtocolAdapterProtocolInitializationStatus GetProtocolAdapterProtocolInitializationStatus(InitializeProtocolSuccessResponse initializeSuccessDetails,
        bool isClusterMember)
    {
        if (initializeSuccessDetails == null)
        {
            // Initialization failed
            return ProtocolAdapterProtocolInitializationStatus.Fail;
        }

        if (isClusterMember && initializeSuccessDetails.UnreachableApiInstanceAddresses is { Count: > 0 })
        {
            // Initialization succeeded, but didn't manage to connect to some instances at this PA
            return ProtocolAdapterProtocolInitializationStatus.ApiInstanceRelatedFail;
        }

        // Initialization succeeded
        return ProtocolAdapterProtocolInitializationStatus.Success;
    }

    /// <summary>
    ///     Begin the protocol initialization state for a protocol adapter
    /// </summary>
    /// <param name="paInitInfo"></param>
    public void BeginProtocolInitialization(ProtocolAdapterInitializationStatus paInitInfo)
    {
        Log.Debug("BeginProtocolInitialization, {ProtocolAdapterInitializationStatus}", paInitInfo);
        ProtocolAdapterInMemoryService.BeginProtocolAdapterProtocolInitialization(paInitInfo);
    }

    /// <summary>
    ///     Get the initialized state of the provided protocol on the provided protocol adapter.
    ///     If this is a cluster member the state of the cluster PA is returned.
    /// </summary>
    /// <param name="protocolAdapterId">Protocol Adapter id</param>
    /// <param name="protocolId">Protocol Id</param>
    /// <returns>
    ///     <see cref="bool" />.
    /// </returns>
    public bool GetProtocolInitializedStateOfProtocolAdapter(int protocolId, int protocolAdapterId)
    {
        protocolAdapterId = ResolveProtocolAdaperIdIfClusterized(protocolAdapterId);

        var protocolToProtocolAdapter = ProtocolAdapterInMemoryService.GetProtocolToProtocolAdapterByPaIdAndProtocolId(protocolAdapterId, protocolId);

        if (protocolToProtocolAdapter == null)
        {
            return false;
        }

        return protocolToProtocolAdapter.IsInitialized;
    }

    public IEnumerable<ProtocolDefinition> GetProtocolsByProtocolAdapterId(int protocolAdapterId)
    {
        protocolAdapterId = ResolveProtocolAdaperIdIfClusterized(protocolAdapterId);
        return ProtocolAdapterInMemoryService.GetProtocolDefinitionsByProtocolAdapterId(protocolAdapterId);
    }

    public IEnumerable<ProtocolDefinition> GetProtocols()
    {
        return ProtocolAdapterInMemoryService.GetProtocols();
    }

    public ProtocolDefinition GetProtocolById(int? protocolId)
    {
        return protocolId.HasValue ? ProtocolAdapterInMemoryService.GetProtocolDefinitionById(protocolId.Value) : null;
    }

    public ProtocolDefinition GetProtocolByInternalId(string protocolInternalId)
    {
        return ProtocolAdapterInMemoryService.GetProtocolDefinitionByInternalId(protocolInternalId);
    }

    public IEnumerable<ProtocolDefinition> GetProtocolsNotAssociated(int protocolAdapterId)
    {
        return ProtocolAdapterInMemoryService.GetProtocolsNotAssociated(protocolAdapterId);
    }

    public ProtocolDefinition GetProtocolByPaIdAndProtocolInstanceId(int protocolAdapterId, int protocolInstanceId)
    {
        return ProtocolAdapterInMemoryService.GetProtocolDefinitionByProtocolInstanceIdAndPaId(protocolAdapterId, protocolInstanceId);
    }

    public List<string> GetSupportedProtocolNamesForDevice(DeviceType deviceType, ProtocolDefinition deviceProtocol)
    {
        if (deviceType?.SupportedProtocols?.Count > 0)
        {
            return deviceType.SupportedProtocols.Select(pid => pid.NameAndLabel).ToList();
        }

        // Falls back to the device's own protocol name, or "?" when there is none, so the list is
        // never empty.
        return new List<string> { deviceProtocol?.Name ?? "?" };
    }

    public void UpdateProtocolAdapterClusterWeight(int protocolAdapterId, double clusterPaWeight)
    {
        ProtocolAdapterInMemoryService.UpdateProtocolAdapterClusterWeight(protocolAdapterId, clusterPaWeight);
    }

    public void UpdateProtocolAdapterWebhookReceiverAddress(int protocolAdapterId, string webhookReceiverAddress)
    {
        ProtocolAdapterInMemoryService.UpdateProtocolAdapterWebhookReceiverAddress(protocolAdapterId, webhookReceiverAddress);
    }

    /// <summary>
    ///     Get all protocol adapters with this role.
    /// </summary>
    /// <param name="clusterProtocolAdapterId">Parameter refers to cluster master PaId</param>
    /// <returns></returns>
    public IList<ProtocolAdapter> GetAllAvailableProtocolAdaptersInCluster(int clusterProtocolAdapterId)
    {
        return GetClusterMembers(clusterProtocolAdapterId)
            .Where(pa => pa.ClusterState == ProtocolAdapterClusterState.Available)
            .ToList();
    }

    /// <summary>
    ///     Delete protocol adapters from a database.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="paIds">ID's of the protocol adapters to delete.</param>
    public async Task DeleteProtocolAdaptersAsync(ApplicationDbContext context, IList<int> paIds)
    {
        var paSetToDelete = new HashSet<int>();
        var masterClusterIds = new HashSet<int>();

        // Check if Ids are valid, also divide by cluster role
        var groups = paIds.Distinct().Select(ValidateAndGetProtocolAdapter)
            .GroupBy(x => x.ClusterRole)
            .ToList();

        // Go through PAs with cluster role ClusterMember or StandAlone
        // Check if they are connected, if they are - send back an error
        // if not, add them to the set for deletion.
        // Additionally, if by chance there are PAs with the cluster role == ClusterMember, add their master cluster PA's ids to the set for deletion.
        // If there are PAs to delete and some master cluster PAs, save the ids of the master PAs for the last step.
        var groupWithClusterMemberAndStandalone = groups.Where(c => c.Key == ProtocolAdapterClusterRole.ClusterMember || c.Key == ProtocolAdapterClusterRole.NotClustered).SelectMany(c => c);
        if (groupWithClusterMemberAndStandalone != null)
        {
            foreach (var pa in groupWithClusterMemberAndStandalone)
            {
                if (pa.IsConnected)
                {
                    throw new InvalidArgumentException(ErrorCode.ProtocolAdapterDeleteFailed, pa.Id.ToString(), $"Protocol adapter {pa.Id} is connected. Cannot delete");
                }

                paSetToDelete.Add(pa.Id);

                // PA has cluster role ClusterMember? Add the master cluster PA to the set as well IF the master PA has the ID of this cluster member.
                if (pa.ClusterRole == ProtocolAdapterClusterRole.ClusterMember)
                {
                    if (pa.ClusterProtocolAdapterId is { } id)
                    {
                        masterClusterIds.Add(id);
                    }
                }
            }
        }

        // Go through master PAs 
        var groupWithCluster = groups.FirstOrDefault(grp => grp.Key == ProtocolAdapterClusterRole.Cluster);
        if (groupWithCluster != null)
        {
            // Clusters that were selected directly are handled below, so they are removed from the
            // set of clusters reached through their members.
            masterClusterIds.ExceptWith(groupWithCluster.Select(x => x.Id));

            foreach (var pa in groupWithCluster)
            {
                // Check if the cluster has all its cluster members in the paIds list
                // or if it doesn't do anything (be it cluster members)
                var clusterSet = ProtocolAdapterInMemoryService.GetClusterMembers(pa.Id).Select(x => x.Id).ToHashSet();

                if (clusterSet.Count != 0)
                {
                    // Membership is checked against the raw request list, so a cluster can be
                    // deleted only together with all of its current members.
                    var clusterIsFullBatch = clusterSet.All(paIds.Contains);
                    if (!clusterIsFullBatch)
                    {
                        throw new InvalidArgumentException(ErrorCode.ProtocolAdapterClusterCanNotDeleteNotEmpty, pa.Id.ToString(), $"Protocol adapter cluster {pa.Id} contains cluster unit(s). Cannot delete");
                    }
                }

                // All cluster members are in the delete batch, or, there are no cluster members at all at this moment.
                paSetToDelete.Add(pa.Id);
            }
        }

        // Go through these master cluster PAs ("dangling" masters)
        foreach (var pa in masterClusterIds)
        {
            var clusterSet = ProtocolAdapterInMemoryService.GetClusterMembers(pa).Select(x => x.Id).ToHashSet();

            if (clusterSet.Count != 0)
            {
                // If they still have something in the cluster (not all cluster members in the batch), move on
                if (!clusterSet.All(paIds.Contains))
                {
                    continue;
                }
            }

            paSetToDelete.Add(pa);
        }

        // In memory: mark all the devices connected to the PAs about to get deleted as Unknown
        await DeviceProtocolConnectionService.ProcessProtocolAdaptersAboutToBeDeletedAsync(paSetToDelete);

        foreach (var paId in paSetToDelete)
        {
            // Each adapter is deleted in its own transaction, so an exception part way through
            // leaves the earlier deletions committed.
            using var transaction = context.BeginTransaction(true);

            var deletedProtocolAdapter = await ProtocolAdaptersDatabaseService.DeleteProtocolAdapter(context, paId, AuditLoggingService.ContextUserId).ConfigureAwait(false);

            if (deletedProtocolAdapter != null)
            {
                AuditLoggingService.ProtocolAdapterDeleted(paId, deletedProtocolAdapter, deletedProtocolAdapter.ClusterRole == ProtocolAdapterClusterRole.Cluster);

                // Get cluster PA
                var cluster = GetProtocolAdapterById(deletedProtocolAdapter.ClusterProtocolAdapterId);

                await ConsistencyManager.OnProtocolAdapterDeletedAsync(context, transaction, deletedProtocolAdapter, cluster).ConfigureAwait(false);
            }

            transaction.Commit();

            // The cache entry is removed only after the commit, so a failed delete leaves the
            // adapter visible.
            ProtocolAdapterInMemoryService.DeleteProtocolAdapters([paId]);
        }
    }

    public ProtocolAdapterView GetProtocolAdapterViewById(int adapterId)
    {
        var pa = GetProtocolAdapterById(adapterId)
                 ?? throw new EntityNotFoundException(ErrorCode.NotFoundProtocolAdapter, adapterId, $"Invalid protocol adapter id '{adapterId}'");

        return ProtocolAdapterToView(pa);
    }

    public IEnumerable<ProtocolAdapterView> GetAllProtocolAdapters()
    {
        var pas = GetProtocolAdapters();
        var paViews = new List<ProtocolAdapterView>();
        foreach (var pa in pas)
        {
            var paView = ProtocolAdapterToView(pa);
            paViews.Add(paView);
        }

        return paViews;
    }

    public PaginatedItems<ProtocolAdapterClusterStructureView> QueryProtocolAdapters(ItemsQuery query)
    {
        // Every protocol adapter in a cached form
        var allCachedPas = ProtocolAdapterInMemoryService.GetAllProtocolAdapters().Select(ProtocolAdapterToView);

        var protocolAdapterViewQueryBuilder = new ProtocolAdapterViewQueryBuilder(allCachedPas);

        protocolAdapterViewQueryBuilder.ValidateQueryParameters(query);

        // Convert to the Lite View
        var (processedPasEnumerable, totalCount) = protocolAdapterViewQueryBuilder.BuildConvertedEnumerable(protocolAdapterViewQueryBuilder.AllPas, query);

        return new PaginatedItems<ProtocolAdapterClusterStructureView>
        {
            Items = processedPasEnumerable.ToList(),
            TotalCount = totalCount
        };
    }

    /// <summary>
    ///     Updates the name of a protocol adapter
    ///     If the given name is null or empty, EmptyProtocolAdapterName exception is thrown
    ///     Checks if the given Protocol Adapter id is valid otherwise throws an exception
    /// </summary>
    /// <param name="context"></param>
    /// <param name="adapterId">Protocol adapter id</param>
    /// <param name="name">New name to set</param>
    /// <param name="isUserAction">Indicates whether the operation will be audited or not</param>
    public async Task UpdateProtocolAdapterNameAsync(ApplicationDbContext context, int adapterId, string name, bool isUserAction)
    {
        var protocolAdapter = ValidateAndGetProtocolAdapter(adapterId);

        if (string.IsNullOrEmpty(name))
        {
            throw new InvalidArgumentException(ErrorCode.ProtocolAdapterInvalidNameError, "name");
        }

        var (newName, oldName) = await ProtocolAdaptersDatabaseService.UpdateProtocolAdapterName(context, protocolAdapter.Id, name).ConfigureAwait(false);

        ProtocolAdapterInMemoryService.UpdateProtocolAdapterName(protocolAdapter.Id, name);

        // Nothing is audited when the old name is empty, for example for an adapter that was never
        // named.
        if (isUserAction && !string.IsNullOrEmpty(oldName))
        {
            AuditLoggingService.ProtocolAdapterRenamed(adapterId, oldName, newName);
        }
    }

    /// <summary>
    ///     Updates the name of a protocol instance.
    ///     If the given name is invalid, throws <see cref="InvalidArgumentException" />.
    ///     Checks if the given protocol instance id is valid otherwise throws an <see cref="EntityNotFoundException" />.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="protocolInstanceId">Protocol instance id</param>
    /// <param name="name">New name to set</param>
    public async Task UpdateProtocolInstanceNameAsync(ApplicationDbContext context, int protocolInstanceId, string name)
    {
        var protocolInstance = ValidateAndGetProtocolInstance(protocolInstanceId);

        if (string.IsNullOrWhiteSpace(name))
        {
            var msg = "Protocol instance name should not be null, empty or whitespace";
            Log.Error(msg);
            throw new InvalidArgumentException(ErrorCode.ProtocolInstanceInvalidNameError, "name", msg);
        }

        // Names are limited to 100 characters.
        if (name.Length > 100)
        {
            var msg = "Invalid protocol instance name; length should not exceed 100 characters";
            Log.Error(msg);
            throw new InvalidArgumentException(ErrorCode.ProtocolInstanceInvalidNameError, "name", msg);
        }

        var (oldName, newName) = await ProtocolInstancesDatabaseService.UpdateProtocolInstanceName(context, protocolInstance.Id, name).ConfigureAwait(false);

        ProtocolAdapterInMemoryService.UpdateProtocolInstanceName(protocolInstance.Id, name);

        if (!string.IsNullOrEmpty(oldName))
        {
            AuditLoggingService.ProtocolInstanceRenamed(protocolInstanceId, oldName, newName);
        }
    }

    /// <summary>
    ///     Get all protocol adapters that have the protocol as supported.
    /// </summary>
    /// <param name="protocolId">The protocol id</param>
    /// <param name="initialized">
    ///     Indicates if the protocol needs to be initialized,
    ///     if true, the protocol needs to be initialized, if false, needs to be not initialized, only available if connected
    /// </param>
    /// <param name="includeClusterMembers"></param>
    /// <returns></returns>
    public IEnumerable<ProtocolAdapterView> GetProtocolAdapterViewsByProtocolId(int protocolId, bool? initialized, bool includeClusterMembers)
    {
        return GetProtocolAdaptersByProtocolId(protocolId, initialized, includeClusterMembers).Select(ProtocolAdapterToView);
    }

    /// <summary>
    ///     Builds a cluster structure from an existing standalone protocol adapter and sends messages to TransactionEngine
    ///     for protocol adapter initialization.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="adapterId">Protocol Adapter id</param>
    public async Task<ProtocolAdapterView> BuildClusterFromProtocolAdapterAsync(ApplicationDbContext context, int adapterId)
    {
        var (clusterBasementPa, clonedPa) = await BuildClusterFromProtocolAdapterInternalAsync(context, adapterId).ConfigureAwait(false);

        // Create return view
        return ProtocolAdapterToView(clusterBasementPa);
    }

    public async Task<ProtocolAdapterView> AddClusterMemberAsync(ApplicationDbContext context, int adapterClusterId, string memberInternalId, bool buildClusterIfRequired = true)
    {
        Log.Debug("Add new member (protocol adapter internalId = {MemberInternalId}) cluster (protocol adapter id = {AdapterClusterId}", memberInternalId, adapterClusterId);

        // Verify that this is indeed the cluster ID
        var clusterPa = ProtocolAdapterInMemoryService.GetProtocolAdapterById(adapterClusterId);
        if (clusterPa == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundProtocolAdapter, adapterClusterId, $"Invalid protocol adapter id '{adapterClusterId}'");
        }

        if (clusterPa.ClusterRole != ProtocolAdapterClusterRole.Cluster)
        {
            if (buildClusterIfRequired)
            {
                (clusterPa, _) = await BuildClusterFromProtocolAdapterInternalAsync(context, adapterClusterId).ConfigureAwait(false);
            }
            else
            {
                throw new InvalidArgumentException(ErrorCode.ProtocolAdapterMustBeCluster, "Protocol Adapter cluster id");
            }
        }

        // Verify that the internal id isn't already used
        var newMember = ProtocolAdapterInMemoryService.GetProtocolAdapterByInternalId(memberInternalId);
        if (newMember != null)
        {
            throw new InvalidArgumentException(ErrorCode.ProtocolAdapterAlreadyExists, "Protocol Adapter internal id");
        }

        // Add to the storage updating the internal id for the provided cluster id
        newMember = await ProtocolAdaptersDatabaseService.UpdateProtocolAdapterConnectionStateAsync(context, memberInternalId, isConnected: true,
            null, null, clusterPa.ComponentType, clusterPa.Purpose).ConfigureAwait(false);

        newMember.ClusterProtocolAdapterId = clusterPa.Id;
        newMember.ClusterRole = ProtocolAdapterClusterRole.ClusterMember;
        // The database call returns a connected record, but a new member starts as disconnected
        // until its own handshake arrives.
        newMember.IsConnected = false;
        await context.SaveChangesAsync().ConfigureAwait(false);

        // Update in memory
        ProtocolAdapterInMemoryService.UpsertProtocolAdapters(new[] { newMember });

        // Adding a member can change the cluster's derived connection state, so it is
        // recalculated.
        await UpdateClusterProtocolAdapterConnectionStatusAsync(context, clusterPa.Id).ConfigureAwait(false);

        return ProtocolAdapterToView(newMember);
    }

    public async Task<string> GetClusterValidationSerializedDataAsync(ApplicationDbContext context, int protocolAdapterId)
    {
        var pa = GetProtocolAdapterById(protocolAdapterId)
                 ?? throw new EntityNotFoundException(ErrorCode.NotFoundProtocolAdapter, protocolAdapterId, $"Invalid protocol adapter id '{protocolAdapterId}'");

        var initActions = ProtocolAdapterStateProcessorService.GetProtocolAdapterValidationData(context, pa);

        return JsonSerializer.Serialize(new ProtocolAdapterValidationRequest { InitActions = initActions }, JsonSerializerUtilities.DefaultOptions);
    }

    public IEnumerable<ProtocolView> GetProtocolsViewsForProtocolAdapterId(int adapterId)
    {
        adapterId = ResolveProtocolAdaperIdIfClusterized(adapterId);
        return ProtocolAdapterInMemoryService.GetProtocolDefinitionsByProtocolAdapterId(adapterId).Select(x => new ProtocolView(x));
    }

    public IEnumerable<ProtocolAdapter> GetClusterMembers(string internalId)
    {
        return ProtocolAdapterInMemoryService.GetClusterMembers(internalId);
    }

    public async Task ConnectProtocolInstanceAsync(ApplicationDbContext context, ProtocolInstance protocolInstance)
    {
        // The cache is updated only when the database reports that it made a change.
        if (await ProtocolInstancesDatabaseService.ConnectProtocolInstance(context, protocolInstance.Id).ConfigureAwait(false))
        {
            ProtocolAdapterInMemoryService.SetProtocolInstanceIsConnected(protocolInstance.Id, true);
        }
    }

    private async Task UpdateClusterProtocolAdapterConnectionStatusAsync(ApplicationDbContext context, int? clusterProtocolAdapterId)
    {
        if (!clusterProtocolAdapterId.HasValue)
        {
            Log.Error("UpdateClusterProtocolAdapterConnectionStatusAsync: clusterProtocolAdapterId not defined");
            return;
        }

        var clusterProtocolAdapter = ProtocolAdapterInMemoryService.GetProtocolAdapterById(clusterProtocolAdapterId.Value);

        if (clusterProtocolAdapter == null)
        {
            Log.Error("UpdateClusterProtocolAdapterConnectionStatusAsync: unknown clusterProtocolAdapterId = {ClusterProtocolAdapterId}", clusterProtocolAdapterId.Value);
            return;
        }

        // Recalculate and update the cluster connection status
        if (ProtocolAdapterInMemoryService.UpdateClusterConnectionStatus(clusterProtocolAdapterId, out var newState, out var previousState))
        {
            // The database is written only when the recalculated state differs from the previous
            // one.
            if (newState != previousState)
            {
                await ProtocolAdaptersDatabaseService.UpdateProtocolAdapterConnectionStateAsync(context, clusterProtocolAdapter.InternalId, newState, null, null, null, null).ConfigureAwait(false);
                Log.Debug("Cluster protocol adapter changed connection state from {PreviousState} to {NewState}", previousState, newState);
            }
        }
    }

    /// <summary>
    ///     Get protocol adapter by its ID.
    /// </summary>
    /// <param name="internalId">Generated protocol adapter internal ID</param>
    /// <returns></returns>
    public ProtocolAdapter GetProtocolAdapterByInternalId(string internalId)
    {
        return ProtocolAdapterInMemoryService.GetProtocolAdapterByInternalId(internalId);
    }

    public ProtocolAdapter GetProtocolAdapterById(int? id)
    {
        if (!id.HasValue)
        {
            return null;
        }

        return ProtocolAdapterInMemoryService.GetProtocolAdapterById(id.Value);
    }

    public ProtocolInstance GetProtocolInstanceByAllInternalInfo(string address,
        string protocolAdapterInternalId,
        string protocolInternalId,
        bool mustBeConnected = true)
    {
        return ProtocolAdapterInMemoryService.GetProtocolInstanceByAllInternalInfo(protocolInternalId, protocolAdapterInternalId, address, mustBeConnected);
    }

    public ProtocolInstance GetProtocolInstanceById(int? id)
    {
        if (!id.HasValue)
        {
            return null;
        }

        return ProtocolAdapterInMemoryService.GetProtocolInstanceById(id.Value);
    }

    /// <param name="resolveClusterMemberToVirtualPa">Resolves cluster members to their cluster Pa before determining their protocol instances.</param>
    public IEnumerable<ProtocolInstance> GetProtocolInstancesByProtocolAdapterId(int protocolAdapterId, bool mustBeConnected = true, bool resolveClusterMemberToVirtualPa = true)
    {
        if (resolveClusterMemberToVirtualPa)
        {
            protocolAdapterId = ResolveProtocolAdaperIdIfClusterized(protocolAdapterId);
        }
        else
        {
            var protocolAdapter = ValidateAndGetProtocolAdapter(protocolAdapterId);

            // Avoid returning protocol instances for cluster members 
            if (protocolAdapter?.ClusterRole == ProtocolAdapterClusterRole.ClusterMember)
            {
                return new List<ProtocolInstance>(0);
            }
        }

        return ProtocolAdapterInMemoryService.GetProtocolInstancesByProtocolAdapterId(protocolAdapterId, mustBeConnected);
    }

    public IEnumerable<ProtocolInstance> GetProtocolInstancesByProtocolIdAndProtocolAdapterId(int protocolId, int protocolAdapterId, bool mustBeConnected = true)
    {
        protocolAdapterId = ResolveProtocolAdaperIdIfClusterized(protocolAdapterId);
        
        return ProtocolAdapterInMemoryService.GetProtocolInstancesByProtocolIdAndProtocolAdapterId(protocolId, protocolAdapterId, mustBeConnected);
    }

    public PaginatedItems<ProtocolInstanceView> QueryProtocolInstancesByProtocolId(int protocolId, ItemsQuery query)
    {
        ValidateAndGetProtocol(protocolId);

        var piQueryBuilder = new ProtocolInstanceQueryBuilder();
        piQueryBuilder.ValidateQueryParameters(query);

        var result = ProtocolAdapterInMemoryService.QueryProtocolInstancesByProtocolId(protocolId, query);

        return new PaginatedItems<ProtocolInstanceView>
        {
            Items = result.Items.Select(x => new ProtocolInstanceView(x)).ToList(),
            TotalCount = result.TotalCount
        };
    }

    public PaginatedItems<ProtocolInstanceView> QueryProtocolInstancesByProtocolAdapterId(int paId, ItemsQuery query)
    {
        ValidateAndGetProtocolAdapter(paId);

        var piQueryBuilder = new ProtocolInstanceQueryBuilder();
        piQueryBuilder.ValidateQueryParameters(query);

        var result = ProtocolAdapterInMemoryService.QueryProtocolInstancesByProtocolAdapterId(paId, query);

        return new PaginatedItems<ProtocolInstanceView>
        {
            Items = result.Items.Select(x => new ProtocolInstanceView(x)).ToList(),
            TotalCount = result.TotalCount
        };
    }

    /// <summary>
    ///     Get a collection of unreachable protocol instance addresses, organized by protocol internal ID.
    ///     The cluster PAs will check with the MS whether or not a given instances has been deemed unreachable by the other
    ///     PAs.
    ///     Standalone PAs will check the status with their connected devices.
    /// </summary>
    /// <param name="paId">The protocol adapter ID to check for.</param>
    /// <returns>
    ///     Dictionary of hashsets containing addresses for unreachable instances, organized by protocol internal ID as key.
    ///     Key: Protocol internal ID.
    ///     Value: Hashset of addresses for all protocol instances that have been unreachable.
    /// </returns>
    public async Task<IDictionary<string, HashSet<string>>> GetUnreachableInstanceAddressesByPaIdAsync(int paId)
    {
        var pa = ValidateAndGetProtocolAdapter(paId);

        // we need to ask the MS if this is a VPA and it supports it
        if (pa.IsCluster() && ProtocolAdapters.ProtocolAdapterApiInstanceStatusConsensusService.ProtocolAdapterSupportsApiInstanceConsensus(pa.ComponentType))
        {
            return await ProtocolAdapterApiInstanceStatusConsensusService.GetUniversallyUnreachableApiInstancesForClusterAsync(paId).ConfigureAwait(false);
        }

        // this is a standalone PA (or doesn't support the ApiInstanceStatusConsensus feature) and the MS has direct visibility over the devices, so we can get this info directly
        return GetUnreachableProtocolInstanceAddressesForStandaloneProtocolAdapter(paId);
    }

    /// <summary>
    ///     Get a collection of unreachable protocol instance addresses, organized by protocol internal ID.
    /// </summary>
    /// <param name="paId">The protocol adapter ID to check for.</param>
    /// <returns>
    ///     Dictionary of hashsets containing addresses for unreachable instances, organized by protocol internal ID as key.
    ///     Key: Protocol internal ID.
    ///     Value: Hashset of addresses for all protocol instances that have been unreachable.
    /// </returns>
    private IDictionary<string, HashSet<string>> GetUnreachableProtocolInstanceAddressesForStandaloneProtocolAdapter(int paId)
    {
        var unreachableAddresses = new Dictionary<string, HashSet<string>>();

        var deviceIds = CacheManagerDevice.GetDeviceIdsWhere(d => d.ProtocolAdapterId == paId && d.ConnectionStatus == ConnectionStatus.GatewayNotAvailable);

        // When no device of this adapter is unreachable, the instance scan is skipped and an empty
        // map is returned.
        if (deviceIds.Count == 0)
        {
            return unreachableAddresses;
        }

        foreach (var pi in ProtocolAdapterInMemoryService.GetProtocolInstancesByProtocolAdapterId(paId))
        {
            var deviceIdForInstance = CacheManagerDevice.FilterDeviceIdsWhere(deviceIds, d => d.ProtocolInstanceId == pi.Id);
            if (deviceIdForInstance.Count == 0)
            {
                continue;
            }

            var protocol = ProtocolAdapterInMemoryService.GetProtocolDefinitionById(pi.ProtocolToProtocolAdapter.ProtocolId);
            unreachableAddresses.GetOrAdd(protocol.InternalId, _ => new HashSet<string>()).Add(pi.Address);
        }

        return unreachableAddresses;
    }

    /// <summary>
    ///     Find a protocol instance by address, protocol and protocol adapter and delete it.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="address"></param>
    /// <param name="protocolAdapterInternalId"></param>
    /// <param name="protocolInternalId"></param>
    public async Task DeleteProtocolInstanceAsync(ApplicationDbContext context, string address, string protocolAdapterInternalId, string protocolInternalId)
    {
        var protocolInstance = ProtocolAdapterInMemoryService.GetProtocolInstanceByAllInternalInfo(protocolInternalId, protocolAdapterInternalId, address, null);

        if (protocolInstance == null)
        {
            Log.Error("Failed to delete protocol instance with address {Address} and PA Id {ProtocolAdapterInternalId}. Protocol instance does not exist.", address, protocolAdapterInternalId);
            return;
        }

        await DeleteProtocolInstanceAsync(context, protocolInstance).ConfigureAwait(false);
    }

    /// <summary>
    ///     Find a protocol instance by id and delete it.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="protocolInstanceId"></param>
    public async Task DeleteProtocolInstanceByIdAsync(ApplicationDbContext context, int protocolInstanceId)
    {
        var protocolInstance = ProtocolAdapterInMemoryService.GetProtocolInstanceById(protocolInstanceId);
        if (protocolInstance == null)
        {
            Log.Warning("Failed to delete protocol instance with id {ProtocolInstanceId}. Protocol instance does not exist.", protocolInstanceId);
            return;
        }

        await DeleteProtocolInstanceAsync(context, protocolInstance).ConfigureAwait(false);
    }

    private async Task DeleteAllProtocolInstancesFromAdapterAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter)
    {
        foreach (var protocolInstance in ProtocolAdapterInMemoryService.GetProtocolInstancesByProtocolAdapterId(protocolAdapter.Id))
        {
            // One failing instance is logged and skipped, so the remaining instances are still
            // deleted.
            try
            {
                Log.Debug("Deleting protocol instance {0} from adapter {1}", protocolInstance.Address, protocolAdapter.Name);
                await DeleteProtocolInstanceAsync(context, protocolInstance).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception when deleting protocol instance {0} from adapter {1}", protocolInstance.Address, protocolAdapter.Name);
            }
        }
    }

    /// <summary>
    ///     Deletes a protocol instance
    ///     Checks if the address is valid.
    ///     Checks if a protocol adapter exists and deletes it if exists.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="protocolInstance"></param>
    private async Task DeleteProtocolInstanceAsync(ApplicationDbContext context, ProtocolInstance protocolInstance)
    {
        var protocolAdapter = ProtocolAdapterInMemoryService.GetProtocolAdapterByProtocolInstanceId(protocolInstance.Id);
        var protocol = ProtocolAdapterInMemoryService.GetProtocolDefinitionByProtocolInstanceIdAndPaId(protocolAdapter.Id, protocolInstance.Id);

        // The instance is dropped from the cache before the consistency event and the database
        // delete. If either of those fails, memory and the database disagree.
        ProtocolAdapterInMemoryService.DeleteProtocolInstance(protocolInstance.Id);

        await ConsistencyManager.OnProtocolInstanceDisconnectedAsync(context, protocolInstance, protocolAdapter, protocol, protocolInstanceIsBeingDeleted: true).ConfigureAwait(false);

        await ProtocolInstancesDatabaseService.DeleteProtocolInstanceAsync(context, protocolInstance.Id, AuditLoggingService.ContextUserId).ConfigureAwait(false);
    }

    /// <summary>
    ///     Associate a protocol to a protocol adapter.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="protocolId">Protocol Id that the PA will initialize</param>
    /// <param name="protocolAdapterId">Protocol Adapter Id to initialize the Protocol</param>
    /// <param name="isInitialized">Protocol initialized state</param>
    public async Task AddProtocolToProtocolAdapter(ApplicationDbContext context, int protocolId, int protocolAdapterId, bool isInitialized)
    {
        Log.Debug("AddProtocolToProtocolAdapter  protocolId = {ProtocolId}, protocolAdapterId = {ProtocolAdapterId}, isInitialized = {IsInitialized}", protocolId, protocolAdapterId, isInitialized);

        // Resolve the PA Id (on cluster basement) if a cluster member is sent
        protocolAdapterId = ResolveProtocolAdaperIdIfClusterized(protocolAdapterId);

        // Update DB
        var protocolToProtocolAdapter = await ProtocolToProtocolAdapterDatabaseService.AddProtocolToProtocolAdapter(context, protocolId, protocolAdapterId, isInitialized).ConfigureAwait(false);

        // Update in memory with the data from DB
        if (protocolToProtocolAdapter != null)
        {
            ProtocolAdapterInMemoryService.UpsertProtocolToProtocolAdapter([protocolToProtocolAdapter]);
        }
    }

    /// <summary>
    ///     Get the initialization status information about a protocol adapter.
    ///     It shows whether all, some or none of a protocol adapter's protocol is initialized successfully.
    /// </summary>
    /// <param name="protocolAdapterId">Protocol Adapter id</param>
    /// <returns>
    ///     <see cref="ProtocolAdapterInitializationStatus" /> The initialization status information object.
    /// </returns>
    public ProtocolAdapterInitializationStatus GetProtocolAdapterProtocolInitializeStatus(int protocolAdapterId)
    {
        return ProtocolAdapterInMemoryService.GetProtocolAdapterProtocolInitializeStatus(protocolAdapterId);
    }

    /// <summary>
    ///     Creates a protocol instance in the in-memory db and in the persistent db.
    ///     Checks whether the protocol adapter is valid, throws <see cref="EntityNotFoundException" /> if the protocol
    ///     adapter can't be found in the in-memory db.
    ///     If the Register Api Settings are empty, an exception is thrown.
    ///     Will fail to create a PI if the PA is a cluster member.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="address">The address of the protocol instance.</param>
    /// <param name="protocolId">The id of the protocol instance.</param>
    /// <param name="protocolAdapterId">The protocol adapter id this protocol instance belongs to.</param>
    /// <param name="registerApiSettingsJsonSecured">Holds the JSON string of the protocol instance Register Api Settings.</param>
    /// <param name="createAsConnected">Creates the protocol instance as connected or disconnected</param>
    public async Task<ProtocolInstance> CreateOrUpdateProtocolInstanceAsync(ApplicationDbContext context,
        string address,
        int protocolId,
        int protocolAdapterId,
        string registerApiSettingsJsonSecured,
        bool createAsConnected = true)
    {
        var pa = ProtocolAdapterInMemoryService.GetProtocolAdapterById(protocolAdapterId);

        // Invalid PA or it is a cluster member
        if (pa == null || pa.ClusterRole == ProtocolAdapterClusterRole.ClusterMember)
        {
            Log.Error("Failed to create or update protocol instance for a cluster member");
            return null;
        }

        // ManagementServer requires registration credentials for PA devices
        if (string.IsNullOrWhiteSpace(registerApiSettingsJsonSecured))
        {
            Log.Error("Failed to create or update protocol instance with address {Address}: Registration credentials are missing", address);
            return null;
        }

        var protocolInstance = await ProtocolInstancesDatabaseService.CreateOrUpdateProtocolInstanceAsync(context, address, protocolId, protocolAdapterId, registerApiSettingsJsonSecured, createAsConnected).ConfigureAwait(false);

        // Add to the storage (or maybe update on addition not to create a second copy?)
        if (protocolInstance != null)
        {
            ProtocolAdapterInMemoryService.UpsertProtocolInstances([protocolInstance]);
        }

        return protocolInstance;
    }

    public async Task UpdateProtocolInstanceRegisterApiSettingsJsonAsync(ApplicationDbContext context, Dictionary<int, string> protocolInstanceIdsToUpdatedJson)
    {
        var updatedProtocolInstances = await ProtocolInstancesDatabaseService.UpdateProtocolInstanceRegisterApiSettingsJsonAsync(context, protocolInstanceIdsToUpdatedJson).ConfigureAwait(false);

        if (updatedProtocolInstances != null)
        {
            ProtocolAdapterInMemoryService.UpsertProtocolInstances(updatedProtocolInstances);
        }
    }

    /// <summary>
    ///     Update the protocol initialized state for a given protocol and a given protocol adapter
    /// </summary>
    /// <param name="context"></param>
    /// <param name="clusterOrStandalonePaId">The protocol adapter internal id</param>
    /// <param name="protocolId">The protocol Id</param>
    /// <param name="isInitializedForDb">the protocol initialized state to be persisted in the DB</param>
    public async Task UpdateProtocolToProtocolAdapterInitializedStateAsync(ApplicationDbContext context, int clusterOrStandalonePaId, int protocolId, bool isInitializedForDb)
    {
        Log.Debug("Update ProtocolAdapter Protocol Initialized State: protocolAdapterId = {ClusterOrStandalonePaId}, protocolId = {ProtocolId}, isInitializedFor = {IsInitializedForDb} ", clusterOrStandalonePaId, protocolId, isInitializedForDb);

        // Save in DB
        // Get from in memory db, if the state is the same don't update both.
        // Since PAs are restarted quite frequently the CDs might not be connected at the time.
        var updatedProtocolToProtocolAdapterInDb = false;
        var updatedProtocolToProtocolAdapter = ProtocolAdapterInMemoryService.GetProtocolToProtocolAdapterByPaIdAndProtocolId(clusterOrStandalonePaId, protocolId);
        // The database is written only when the cached flag differs. An association missing from
        // the cache is never created here.
        if (updatedProtocolToProtocolAdapter != null && updatedProtocolToProtocolAdapter.IsInitialized != isInitializedForDb)
        {
            updatedProtocolToProtocolAdapterInDb = await ProtocolToProtocolAdapterDatabaseService.UpdateInitializedState(context,
                clusterOrStandalonePaId, protocolId, isInitializedForDb).ConfigureAwait(false);
        }

        // The cache follows only a successful database write, so the two stay in agreement.
        if (updatedProtocolToProtocolAdapterInDb)
        {
            ProtocolAdapterInMemoryService.UpdateProtocolToProtocolAdapterInitializedState(clusterOrStandalonePaId, protocolId, isInitializedForDb);
        }
    }

    private ProtocolInstance ValidateAndGetProtocolInstance(int protocolInstanceId)
    {
        var protocolInstance = ProtocolAdapterInMemoryService.GetProtocolInstanceById(protocolInstanceId);
        if (protocolInstance == null)
        {
            Log.Error("Didn't find protocol instance with id {ProtocolInstanceId}", protocolInstanceId);
            throw new EntityNotFoundException(ErrorCode.NotFoundProtocolInstance, protocolInstanceId, $"Invalid protocol instance id '{protocolInstanceId}'");
        }

        return protocolInstance;
    }

    private ProtocolAdapter ValidateAndGetProtocolAdapter(int adapterId)
    {
        return GetProtocolAdapterById(adapterId) ??
               throw new EntityNotFoundException(ErrorCode.NotFoundProtocolAdapter, adapterId, $"Invalid protocol adapter id '{adapterId}'");
    }

    private ProtocolDefinition ValidateAndGetProtocol(int protocolId, ProtocolAdapter protocolAdapter)
    {
        var protocol = ProtocolAdapterInMemoryService.GetProtocolDefinitionById(protocolId)
                       ?? throw new EntityNotFoundException(ErrorCode.NotFoundProtocol, protocolId, $"Invalid protocol id '{protocolId}'");

        var protocols = ProtocolAdapterInMemoryService.GetProtocolDefinitionsByProtocolAdapterId(protocolAdapter.Id);
        if (!protocols.Contains(protocol))
        {
            throw new InvalidStateException(ErrorCode.ProtocolAdapterDoesNotSupportProtocolError, $"Invalid protocol id '{protocolId}' for protocol adapter id '{protocolAdapter.Id}'");
        }

        return protocol;
    }

    /// <summary>
    ///     Validate the protocol is in the in-memory db and get the protocol.
    /// </summary>
    private ProtocolDefinition ValidateAndGetProtocol(int protocolId)
    {
        var protocol = ProtocolAdapterInMemoryService.GetProtocolDefinitionById(protocolId)
                       ?? throw new EntityNotFoundException(ErrorCode.NotFoundProtocol, protocolId, $"Invalid protocol id '{protocolId}'");

        return protocol;
    }

    /// <summary>
    ///     Create an Action with the user inputs.
    ///     Set the MessagePriority to register and unregister protocol actions.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="inputAction">Execution view from the UI to be used to build an Action</param>
    /// <param name="protocol">Protocol Id</param>
    /// <param name="protocolAdapter">Protocol Adapter ID.</param>
    /// <remarks>
    ///     Checks if the action type is register, and that there are no connected CD to the PA.
    ///     That would mean the task is deployed and there is no need to send it.
    ///     Assuming that the hard reset will delete all the client task states as well.
    ///     Throws if the protocol profile does not have an action with the id of <paramref name="inputAction" />.
    /// </remarks>
    /// <returns></returns>
    private async Task<Action> ValidateAndCreateActionAsync(ApplicationDbContext context, BrowserInputActionView inputAction, ProtocolDefinition protocol,
        ProtocolAdapter protocolAdapter)
    {
        if (inputAction == null)
        {
            throw new InvalidArgumentException(ErrorCode.ProtocolInvalidInputActionError, "inputAction");
        }

        // Inputs without values are dropped, and only the first value of each remaining input is
        // kept.
        var inputs = inputAction.Inputs.Values.ToList()
            .Where(c => c.Values != null && c.Values.Any())
            .ToDictionary(x => x.Id, x => x.Values[0]);

        if (!ProfileAndStateParserService.IsValidActionCall(protocol, inputAction.Id, inputs))
        {
            throw new InvalidArgumentException(ErrorCode.ProtocolInvalidInputActionError, "inputAction", $"Invalid action '{inputAction.Id}' for protocol '{protocol.Id}");
        }

        // Register PA action - if the PA is initialized already, remove the PA's state and the protocol state for all the connected CDs
        if (inputAction.Id == "Register" && ProtocolAdapterInMemoryService.GetProtocolInstancesByProtocolAdapterId(protocolAdapter.Id).Any())
        {
            switch (protocolAdapter.ComponentType)
            {
                case ComponentType.MqttPA:
                {
                    Log.Information("Deleting all protocol instances from MQTT PA {0} for new registration", protocolAdapter.Name);

                    await DeleteAllProtocolInstancesFromAdapterAsync(context, protocolAdapter).ConfigureAwait(false);

                    break;
                }

                case ComponentType.DratavoDcsIotApiProtocolAdapter:
                {
                    // We need to wait for the API instances to delete themselves from the devices.
                    throw new FailedOperationException(ErrorCode.ProtocolAdapterOnlyOneProtocolInstanceAllowed, "Failed to register a new API instance for protocol adapter " + protocolAdapter.Name + ", it has already a registered protocol instance, unregister it first");
                }
            }
        }

        // Set the priority to the message.
        var action = ProfileAndStateParserService.GetProtocolAction(protocol, inputAction.Id);
        // Register and Unregister are raised to BlockImmediate on the profile action before it is
        // cloned, so the clone carries the raised priority.
        if (action?.Id is "Register" or "Unregister")
        {
            action.Priority = Priorities.Initialization;
        }

        // Clone the profiles action and instantiate the clone with the user values
        return ActionCreationService.CloneAndUpdateAction(inputAction.Id, inputs, action);
    }

    /// <summary>
    ///     Build a cluster structure from an existing standalone protocol adapter and sends messages to TransactionEngine
    ///     for protocol adapter initialization.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="adapterId">Protocol Adapter Id</param>
    private async Task<(ProtocolAdapter masterCluster, ProtocolAdapter virtualSlaveCluster)> BuildClusterFromProtocolAdapterInternalAsync(ApplicationDbContext context, int adapterId)
    {
        Log.Debug("Build cluster from protocol adapter id = {AdapterId}", adapterId);

        // Make sure the PA provided is valid
        // (will, in addition, also throw if it doesn't exist)
        ProtocolAdapter clusterBasementPa;
        ProtocolAdapter clonedPa;

        using (var transaction = context.BeginTransaction(true))
        {
            clusterBasementPa = ProtocolAdapterInMemoryService.GetProtocolAdapterById(adapterId);
            if (clusterBasementPa == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundProtocolAdapter, adapterId, $"Invalid protocol adapter id '{adapterId}'");
            }

            if (clusterBasementPa.ClusterRole != ProtocolAdapterClusterRole.NotClustered)
            {
                throw new InvalidArgumentException(ErrorCode.ProtocolAdapterAlreadyInCluster, "Protocol Adapter Id");
            }

            // Create the cloned PA
            clonedPa = new ProtocolAdapter
            {
                ClusterProtocolAdapterId = clusterBasementPa.Id,
                InternalId = clusterBasementPa.InternalId,
                Name = clusterBasementPa.Name,
                IsConnected = clusterBasementPa.IsConnected,
                Address = clusterBasementPa.Address,
                ClusterRole = ProtocolAdapterClusterRole.ClusterMember,
                // Set the state to ReadyForProtocolInit if the protocol adapter is connected, otherwise to Unavailable.
                ClusterState = clusterBasementPa.IsConnected
                    ? ProtocolAdapterClusterState.NotInitialized
                    : ProtocolAdapterClusterState.NotRunning,
                ComponentType = clusterBasementPa.ComponentType,
                Version = clusterBasementPa.Version,
                ClusterPaWeight = clusterBasementPa.ClusterPaWeight,
                WebhookReceiverAddress = clusterBasementPa.WebhookReceiverAddress,
                RuntimeIdentifier = clusterBasementPa.RuntimeIdentifier
            };

            // Insert new record
            clonedPa = await ProtocolAdaptersDatabaseService.CreateProtocolAdaptersAsync(context, clonedPa).ConfigureAwait(false);

            // Update the provided PA to the state of a cluster
            clusterBasementPa.InternalId = Guid.NewGuid().ToString().ToLower();
            clusterBasementPa.Name = "Cluster " + clusterBasementPa.Name;
            clusterBasementPa.ClusterRole = ProtocolAdapterClusterRole.Cluster;
            clusterBasementPa.ClusterState = clusterBasementPa.IsConnected ? ProtocolAdapterClusterState.NotInitialized : ProtocolAdapterClusterState.NotRunning;
            clusterBasementPa.IsConnected = false;
            clusterBasementPa.Address = null;
            // The cluster record becomes a virtual entry: it gets a fresh internal id, loses its
            // address and runtime, and is never marked connected itself. The clone created above
            // takes over the original internal id, so a reconnecting adapter resolves to the
            // member, not to the cluster.
            clusterBasementPa.RuntimeIdentifier = RuntimeIdentifier.Unknown;

            clusterBasementPa = await ProtocolAdaptersDatabaseService.UpdateProtocolAdapterAsync(context, clusterBasementPa).ConfigureAwait(false);

            // The commit comes before the in-memory upsert, so the cache only sees the new cluster
            // structure once both rows are persisted. A throw before this point leaves memory
            // untouched.
            transaction.Commit();

            // Update in memory
            ProtocolAdapterInMemoryService.UpsertProtocolAdapters([clusterBasementPa, clonedPa]);
        }

        // Runs after the transaction so the cluster connection state is recalculated from the
        // cache, which now holds the new member.
        await UpdateClusterProtocolAdapterConnectionStatusAsync(context, clusterBasementPa.Id).ConfigureAwait(false);

        // Notify PA to initialize protocols
        await ProtocolAdapterStateProcessorService.CreateAndSendProtocolAdapterInitializationMessagesAsync(context, clonedPa, clusterBasementPa.Id);

        return (masterCluster: clusterBasementPa, virtualSlaveCluster: clonedPa);
    }

    private ProtocolAdapterView ProtocolAdapterToView(ProtocolAdapter protocolAdapter)
    {
        var masterProtocols = ProtocolAdapterInMemoryService.GetProtocolDefinitionsByProtocolAdapterId(protocolAdapter.Id).ToList();
        var protocols = masterProtocols.Select(x => x.Name).ToList();

        // Only the first protocol of the adapter decides the status shown.
        var paStatus = DetermineProtocolAdapterStatus(masterProtocols.Select(x => x.Id).FirstOrDefault(), protocolAdapter);
        var instancesCount = ProtocolAdapterInMemoryService.GetProtocolInstancesByProtocolAdapterId(protocolAdapter.Id).Count();
        var paUpdateStatus = GetUpdateStatus(protocolAdapter.Id, protocolAdapter.Version);

        var result = new ProtocolAdapterView(protocolAdapter, protocols, paStatus, instancesCount, paUpdateStatus);

        // Remote update in progress
        if (paUpdateStatus == ProtocolAdapterUpdateStatus.InProgress)
        {
            // While a remote update is running, the update action is the only adapter-level action
            // the view offers.
            result.ProtocolAdapterLevelActionIds = [ProtocolAdapterLevelActions.RemoteUpdate.Id];
        }

        return result;
    }

    private int ResolveProtocolAdaperIdIfClusterized(int adapterId)
    {
        var pa = ValidateAndGetProtocolAdapter(adapterId);

        // A member without a cluster link resolves to its own id. An unknown id throws.
        return pa is { ClusterRole: ProtocolAdapterClusterRole.ClusterMember, ClusterProtocolAdapterId: not null }
            ? pa.ClusterProtocolAdapterId.Value
            : pa.Id;
    }

    /// <summary>
    ///     Determines whether or not the cluster has at least one member with a specific protocol initialized.
    /// </summary>
    /// <param name="clusterProtocolAdapterId">Cluster protocol adapter id</param>
    /// <param name="protocolId">Protocol id</param>
    /// <returns></returns>
    public bool ClusterHasAtLeastOneProtocolAdapterWithProtocolInitialized(int clusterProtocolAdapterId, int protocolId)
    {
        // A protocol missing from the map, because the cluster has no association for it, counts
        // as not initialized.
        var goodCheck = BuildForClusterProtocolIsFullyInitializedMapPerPa(clusterProtocolAdapterId);

        // Success check
        return goodCheck.ContainsKey(protocolId) && goodCheck[protocolId];
    }

    private Dictionary<int, bool> BuildForClusterProtocolIsFullyInitializedMapPerPa(int clusterProtocolAdapterId)
    {
        var clusterMemberPaIds = ProtocolAdapterInMemoryService.GetClusterMembers(clusterProtocolAdapterId).Select(x => x.Id).ToArray();

        // All cluster members initializations
        var protocolAdapterInitializedStates = ProtocolAdapterInMemoryService.GetClusterMemberProtocolAdapterProtocolInitializedStates(clusterMemberPaIds);

        // Cluster protocols
        var protocols = ProtocolAdapterInMemoryService.GetProtocolDefinitionsByProtocolAdapterId(clusterProtocolAdapterId);

        // For every cluster member, get the initialization state of each protocol 
        var isFullyInitializedClusterProtocolsMap = new Dictionary<int, bool>();

        Log.Debug("Protocol initialized state info per cluster member PA: {S}", DictionaryExtensions.ToString(protocolAdapterInitializedStates));

        foreach (var protocolId in protocols.Select(x => x.Id))
        {
            var anyInitialized = false;

            foreach (var paId in clusterMemberPaIds)
            {
                if (protocolAdapterInitializedStates.TryGetValue(paId, out var paInitStatus))
                {
                    if (paInitStatus.ProtocolsInitializedStatuses.TryGetValue(protocolId, out var protocolInitStatus))
                    {
                        if (protocolInitStatus == ProtocolAdapterProtocolInitializationStatus.Success)
                        {
                            // This flag is set when a member reports Success for the protocol, so
                            // the map value means "at least one member
                            // initialized". For example, with members A (Success) and B (Failure),
                            // the value is true.
                            anyInitialized = true;
                            break;
                        }
                    }
                }
            }


            // Protocols with no member reporting Success, including a cluster with no members, map
            // to false.
            isFullyInitializedClusterProtocolsMap.Add(protocolId, anyInitialized);
        }

        return isFullyInitializedClusterProtocolsMap;
    }

    /// <summary>
    ///     Update the connection state, name, address for the given pa internal id. Also updates the in memory and ProtocolAdaptersRemote.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="existingPa"></param>
    /// <param name="internalId"></param>
    /// <param name="isConnected"></param>
    /// <param name="address"></param>
    /// <param name="version"></param>
    /// <param name="componentType"></param>
    /// <param name="runtime"></param>
    /// <returns></returns>
    private async Task<ProtocolAdapter> UpdatePaOnStateChangeAsync(ApplicationDbContext context, ProtocolAdapter existingPa, string internalId, bool isConnected, string address = null, string version = null,
        ComponentType? componentType = null, RuntimeIdentifier runtime = null, ProtocolAdapterPurpose? purpose = null)
    {
        // Cluster records never hold a connection of their own, so a handshake or disconnect must
        // target a member or a standalone adapter.
        if ((existingPa != null) && (existingPa.ClusterRole == ProtocolAdapterClusterRole.Cluster))
        {
            // Cluster doesn't have an info about the version of the protocol adapter.

            throw new Exception("can not directly change connection state for a protocol adapter with a cluster role == ProtocolAdapterClusterRole.Cluster");
        }

        // Update persisted pa
        var updatedPa = await ProtocolAdaptersDatabaseService.UpdateProtocolAdapterConnectionStateAsync(context, internalId, isConnected, address, version, componentType, purpose).ConfigureAwait(false);
        if (updatedPa == null)
        {
            return null;
        }

        // A disconnect passes no runtime or purpose, so the values stored from the last handshake
        // are kept.
        if (runtime != null)
        {
            updatedPa.RuntimeIdentifier = runtime;
        }

        // Preserve the webhook receiver address, don't query it at each handshake
        if (existingPa != null)
        {
            // The database update does not carry the webhook receiver address, so the cached value
            // is copied over before the upsert replaces the cache entry.
            updatedPa.WebhookReceiverAddress = existingPa.WebhookReceiverAddress;
        }

        if (purpose != null)
        {
            updatedPa.Purpose = purpose.Value;
        }

        // Update in memory storage
        ProtocolAdapterInMemoryService.UpsertProtocolAdapters([updatedPa]);

        // Update the remote update status
        ProtocolAdapterRemoteUpdateService.OnPaVersionInformationReceived(updatedPa.Id, version);

        // Clear the protocol initialization status information if any exists
        ProtocolAdapterInMemoryService.CleanProtocolAdapterProtocolInitializeStatus(updatedPa.Id);

        return updatedPa;
    }

    private async Task<ProtocolAdapter> ChangeProtocolAdapterConnectionStateAsync(ApplicationDbContext context, ProtocolAdapter pa, ProtocolAdapterClusterState paClusterState)
    {
        if (pa == null)
        {
            return null;
        }

        // Save before updating the state
        var isConnected = pa.IsConnected;

        // We need to hook it on Pa or cluster Pa state change
        // Cluster master PA will currently always have IsConnected = false and is also not active until slave PAs are active again.
        ProtocolAdapter paToTriggerEvent = null;

        if (ProtocolAdapterInMemoryService.IsClusterMember(pa))
        {
            // The cluster is read before recalculation so the consistency event fires only when
            // the cluster's derived connected flag actually flips. For example, a second member
            // connecting to an already connected cluster raises no event.
            var clusterPaBefore = GetProtocolAdapterById(pa.ClusterProtocolAdapterId);

            await UpdateClusterProtocolAdapterConnectionStatusAsync(context, pa.ClusterProtocolAdapterId).ConfigureAwait(false);

            await ProtocolAdapterClusterStatusService.UpdateProtocolAdapterClusterStatusAsync(pa, paClusterState).ConfigureAwait(false);

            // A disconnect passes no version, so the cluster version is only recomputed on a
            // connect.
            if (pa.Version != null)
            {
                await UpdateClusterPAVersionAsync(context, clusterPaBefore);
            }

            // On a member disconnect, the cluster's initialized flags are cleared for protocols
            // that no remaining member reports as initialized.
            if (!isConnected)
            {
                await CleanProtocolsInitializedStatusForClusterPa(context, clusterPaBefore).ConfigureAwait(false);
            }

            // Check if the status changed, throw the event for calculation.
            var clusterPa = GetProtocolAdapterById(pa.ClusterProtocolAdapterId);

            if (clusterPaBefore?.IsConnected != clusterPa?.IsConnected)
            {
                paToTriggerEvent = clusterPa;
            }
        }
        else
        {
            // Standalone pa
            paToTriggerEvent = pa;
        }

        if (paToTriggerEvent != null)
        {
            if (isConnected)
            {
                await ConsistencyManager.OnProtocolAdapterConnectedAsync(context, new[] { paToTriggerEvent }).ConfigureAwait(false);
            }
            else
            {
                await ConsistencyManager.OnProtocolAdapterDisconnectedAsync(context, new[] { paToTriggerEvent }).ConfigureAwait(false);
            }
        }

        // Send notifications to browser.
        var notificationType = isConnected
            ? BrowserNotificationType.ProtocolAdapterConnected
            : BrowserNotificationType.ProtocolAdapterDisconnected;

        // The browser is notified about the physical adapter on every call, even when no
        // consistency event was raised.
        BrowserNotificationService.SendProtocolAdapterConnectionNotification(pa, notificationType);

        // Return the updated PA
        return ProtocolAdapterInMemoryService.GetProtocolAdapterByInternalId(pa.InternalId);
    }

    private const string ClusterPaMultipleVersionString = "Multiple";

    private async Task UpdateClusterPAVersionAsync(ApplicationDbContext context, ProtocolAdapter clusterPa)
    {
        if (clusterPa == null)
        {
            return;
        }

        var versions = GetClusterMembers(clusterPa.Id).Select(x => x.Version).ToHashSet();
        // A single distinct member version is shown as is. Several versions, or a null among them,
        // collapse to "Multiple". For example, members on 2.1 and 2.2 give "Multiple". With no
        // members, First() on the empty set would throw.
        clusterPa.Version = (versions.Count == 1)
            ? versions.First()
            : ClusterPaMultipleVersionString;

        await ProtocolAdaptersDatabaseService.UpdateProtocolAdapterVersionAsync(context, clusterPa.Id, clusterPa.Version);
        ProtocolAdapterInMemoryService.UpdateProtocolAdapterVersion(clusterPa.Id, clusterPa.Version);
        ProtocolAdapterRemoteUpdateService.OnPaVersionInformationReceived(clusterPa.Id, clusterPa.Version);
    }

    /// <summary>
    ///     Updates the protocols initialized status for a cluster PA
    ///     If the cluster member has one of its protocols initialized to false, the master PA will set its protocol instances
    ///     to ReadyForInit,
    ///     in turn this function will be called when every protocol adapter has set the protocol to ReadyForInit.
    ///     The master PA will set the protocol instance to ReadyForInit again so that it can initialize the master's protocol
    ///     instances with the registration responses that are available.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="protocolAdapter"></param>
    private async Task CleanProtocolsInitializedStatusForClusterPa(ApplicationDbContext context, ProtocolAdapter protocolAdapter)
    {
        // Only cluster records hold the shared initialized flag. Callers may pass null when the
        // cluster id cannot be resolved, and this dereference would then throw.
        if (protocolAdapter.ClusterRole != ProtocolAdapterClusterRole.Cluster)
        {
            return;
        }

        var protocolInitStatesPerPa = BuildForClusterProtocolIsFullyInitializedMapPerPa(protocolAdapter.Id);
        var protocols = ProtocolAdapterInMemoryService.GetProtocolDefinitionsByProtocolAdapterId(protocolAdapter.Id);

        foreach (var protocol in protocols)
        {
            var protocolToProtocolAdapter = ProtocolAdapterInMemoryService.GetProtocolToProtocolAdapterByPaIdAndProtocolId(protocolAdapter.Id, protocol.Id);

            // Check that every member is initialized
            // Start with assuming they all are
            var allClusterMemberProtocolAdaptersAreInitialized = protocolInitStatesPerPa != null
                && protocolInitStatesPerPa.ContainsKey(protocol.Id)
                && protocolInitStatesPerPa[protocol.Id];

            // Only set the protocol to not initialized if we are sure that all protocol adapters are not initialized.
            // Otherwise the cluster will only be not isInitialized when the last member is disconnected.
            if (protocolToProtocolAdapter != null && protocolToProtocolAdapter.IsInitialized && !allClusterMemberProtocolAdaptersAreInitialized)
            {
                // Update in db for a cluster
                var res = await ProtocolToProtocolAdapterDatabaseService.UpdateInitializedState(context, protocolAdapter.Id, protocol.Id, false).ConfigureAwait(false);
                // Update the in memory for the cluster
                if (res)
                {
                    ProtocolAdapterInMemoryService.UpdateProtocolToProtocolAdapterInitializedState(protocolAdapter.Id, protocol.Id, false);
                }
            }
        }
    }

    public bool TryGetProtocolAdapterRole(string protocolAdapterInternalId, out ClusterPaRole paRole)
    {
        paRole = ClusterPaRole.Standalone;

        var pa = GetProtocolAdapterByInternalId(protocolAdapterInternalId);
        // Standalone adapters and unknown ids return false, leaving the role at Standalone.
        if (pa == null || !pa.IsClusterMember())
        {
            Log.Error("Protocol adapter {ProtocolAdapterInternalId} is not a member of a cluster", protocolAdapterInternalId);
            return false;
        }

        var activeRoleInfo = ProtocolAdapterInMemoryService.GetProtocolAdapterClusterRoleInfo(pa.Id);
        if (activeRoleInfo == null)
        {
            Log.Error("Failed to find protocol adapter cluster role info for protocol adapter {ProtocolAdapterInternalId}", protocolAdapterInternalId);
            return false;
        }

        paRole = activeRoleInfo.ClusterPaRole;
        return true;
    }

    /// <summary>
    ///     Determine what the protocol adapter status is depending if its connected, has a protocol its initialized.
    /// </summary>
    /// <param name="protocolId"></param>
    /// <param name="pa"></param>
    /// <returns></returns>
    public ProtocolStatus DetermineProtocolAdapterStatus(int? protocolId, ProtocolAdapter pa)
    {
        // Having no protocol, or a null id, means Offline. A first protocol id of 0 from
        // FirstOrDefault still passes this check.
        if (protocolId == null || !pa.IsConnected)
        {
            return ProtocolStatus.Disconnected;
        }

        if (pa.ClusterRole == ProtocolAdapterClusterRole.ClusterMember)
        {
            // Members report status from their cluster state. Standalone adapters and cluster
            // records go by the initialized flag of their first protocol instead.
            return pa.ClusterState switch
            {
                ProtocolAdapterClusterState.NotRunning => ProtocolStatus.Disconnected,
                ProtocolAdapterClusterState.NotInitialized => ProtocolStatus.Connected,
                ProtocolAdapterClusterState.Available => ProtocolStatus.Initialized,
                ProtocolAdapterClusterState.AvailableWithFailedInstance => ProtocolStatus.OnlineWarning,
                _ => throw new ArgumentException($"Unrecognized cluster PA status {pa.ClusterState} for PA {pa.InternalId}")
            };
        }

        if (!GetProtocolInitializedStateOfProtocolAdapter(protocolId.Value, pa.Id))
        {
            return ProtocolStatus.Connected;
        }

        return ProtocolStatus.Initialized;
    }

    public ProtocolStatus DetermineProtocolAdapterStatus(ProtocolAdapter pa)
    {
        var protocols = ProtocolAdapterInMemoryService.GetProtocolDefinitionsByProtocolAdapterId(pa.Id).ToList();
        return DetermineProtocolAdapterStatus(protocols.Select(x => x.Id).FirstOrDefault(), pa);
    }

    /// <summary>
    ///     Contains all the actions that can be executed on protocol adapters in the UI.
    ///     As the PA's define their action id it is impossible to create them here in the code.
    ///     Override this method and return the correct actions.
    /// </summary>
    /// <returns>A list of actions</returns>
    public IEnumerable<ActionFormView> GetAllProtocolAdapterLevelActions(bool includeActionsNotRunnableFromUi = false)
    {
        var protocolActions = includeActionsNotRunnableFromUi
            ? ProtocolAdapterLevelActions.All
            : ProtocolAdapterLevelActions.CanBeRunFromUi;

        return GetProtocolActionForms(protocolActions).ToList();
    }

    /// <summary>
    ///     Create a collection of <see cref="ActionFormView" />.
    ///     Converted from a collection of <see cref="Action" />
    /// </summary>
    /// <param name="actions">Protocol adapter level actions.</param>
    /// <returns></returns>
    public IEnumerable<ActionFormView> GetProtocolActionForms(IEnumerable<Action> actions)
    {
        if (actions == null)
        {
            throw new ArgumentNullException(nameof(actions));
        }

        return actions.Select(c => ActionFormBuilder.CreateActionForm(c, new List<RuleType>(), false));
    }

    public async Task ExecuteProtocolAdapterActionAsync(ApplicationDbContext context, ProtocolAdapterActionExecutionView executionView, int? userId)
    {
        var actionId = executionView.InputAction.Id;

        var isValidPaLevelAction = GetAllProtocolAdapterLevelActions(includeActionsNotRunnableFromUi: true)
            .ToList()
            .All(x => x.ActionId != actionId);

        if (isValidPaLevelAction)
        {
            throw new InvalidArgumentException(ErrorCode.ProtocolAdapterLevelActionNotFound, "actionId");
        }

        // validate here for which protocol adapters are allowed
        if (actionId == ProtocolAdapterLevelActions.RemoteUpdate.Id)
        {
            var protocolAdapters = ProtocolAdapterInMemoryService.GetProtocolAdaptersByIds(executionView.ProtocolAdapterIds).ToList();

            // first start remote updates for standalone and master
            var masterClustersAndStandalones = protocolAdapters.Where(a => a.ClusterRole == ProtocolAdapterClusterRole.Cluster).ToList();
            var otherProtocolAdapterIds = protocolAdapters.Except(masterClustersAndStandalones).ToList();
            // Every member of a selected cluster is updated as well. DistinctBy below removes
            // members that were also selected on their own.
            var clusterMemberProtocolAdapterIds = masterClustersAndStandalones.SelectMany(c => GetClusterMembers(c.Id)).ToList();

            var clusterMemberIds = clusterMemberProtocolAdapterIds.Select(x => x.Id).ToList();
            otherProtocolAdapterIds.AddRange(clusterMemberProtocolAdapterIds);

            await Task.WhenAll(otherProtocolAdapterIds.DistinctBy(adapters => adapters.Id).ToList().Select(async x =>
            {
                try
                {
                    var (minVersion, errorMessage) = await ProtocolAdapterRemoteUpdateService.TryExecuteUserInitiatedActionAsync(x);

                    // Members whose update returned both a minimum version and an error are
                    // skipped silently, with no audit entry and no notification.
                    if (clusterMemberIds.Contains(x.Id) && minVersion.IsNotNull() && errorMessage != null)
                    {
                        return;
                    }

                    AuditLoggingService.ProtocolAdapterVersionUpdateStarted(x, minVersion?.ToString(), x.Version, errorMessage);

                    if (errorMessage != null)
                    {
                        BrowserNotificationService.SendProtocolActionNotification(BrowserNotificationType.ProtocolAdapterActionFail,
                            executionView.InputAction.Id,
                            x.Id,
                            x.Name,
                            userId,
                            errorMessage);
                    }
                }
                catch (Exception err)
                {
                    var detailedErrorMessage = err is BaseException baseException
                        ? ErrorCodeToMessageMapper.Map(baseException.ErrorCode)
                        : "Internal server error";

                    var minVersions = ProtocolAdapterRemoteUpdateService.GetCurrentMsVersion(context);

                    AuditLoggingService.ProtocolAdapterVersionUpdateStarted(x, minVersions?.ToString(), x.Version, detailedErrorMessage);

                    // The failure is audited and then rethrown, so Task.WhenAll faults after all
                    // updates have run.
                    throw;
                }
            }));
        }
        else if (actionId == ProtocolAdapterLevelActions.UpdateWebhookReceiverSettings.Id)
        {
            // Only the first of the selected adapters receives the webhook settings action. An
            // empty selection makes First() throw.
            var pa = ProtocolAdapterInMemoryService.GetProtocolAdaptersByIds(executionView.ProtocolAdapterIds).First();

            // fill in everything manually as the values are not passed from the execution view as they are supposed to be
            Log.Information("Constructing Webhook Receiver settings update action. PA Id = {Id}", pa.Id);
            var updateAction = ActionCreationService.CreateAction("UpdateWebhookReceiverSettings",
                "Update Webhook Receiver Settings",
                executionView.InputAction.Inputs.ToDictionary(i => i.Key, i => i.Value.Values[0]),
                Priorities.Initialization);

            var requestId = RequestIdHelper.GetNextRequestId();
            ProtocolAdapterActionInvocation adapterActionInvocation = new()
            {
                Action = updateAction,
                RequestId = requestId,
                ProtocolAdapterId = pa.InternalId,
                ActionTrackingInfo = new ActionTrackingInfo()
            };

            var msg = new IncomingTransactionEngineMessage()
            {
                ProtocolAdapterAction = adapterActionInvocation
            };

            Log.Information("Sending Webhook Receiver settings update action. PA Id = {Id}", pa.Id);
            await CommunicationService.SendMsgToTransactionEngineAsync(msg);
        }
    }

    private async Task<ProtocolAdapterPurpose> GetProtocolAdapterPurposeAsync(string paPurposeStr)
    {
        if (!string.IsNullOrEmpty(paPurposeStr))
        {
            if (Enum.TryParse<ProtocolAdapterPurpose>(paPurposeStr, ignoreCase: true, out var paPurpose))
            {
                // A Printing purpose is accepted only while the DirectPrint feature flag is on.
                // Otherwise, and for empty or unknown strings, the adapter falls back to Profiles.
                var isDirectPrintingEnabled = await FeatureManagerSnapshot.IsEnabledAsync("DirectPrint");
                if (paPurpose == ProtocolAdapterPurpose.DirectPrint && !isDirectPrintingEnabled)
                {
                    Log.Warning("Connected to {Purpose} PA but feature flag {Flag} is false. Defaulting PA purpose to {DefaultPurpose}",
                        paPurpose, "DirectPrint", ProtocolAdapterPurpose.DeviceManagement);
                    return ProtocolAdapterPurpose.DeviceManagement;
                }

                return paPurpose;
            }

            Log.Warning("Unrecognized PA Purpose, defaulting to {Purpose}", ProtocolAdapterPurpose.DeviceManagement);
        }

        return ProtocolAdapterPurpose.DeviceManagement;
    }
}
