/*
 * Coordinates one management-server instance's role in a cluster by keeping four periodic logic
 * objects (boss fight, boss, standby, standalone) and letting at most one of them be current at a
 * time. Run reads this instance's stored record, merges it into myInfo and picks a starting logic.
 * A mode change, whether requested by Run or by an event from a logic, is only queued; the
 * ticker's tick handler drains that queue, deactivating the old logic and activating the new one,
 * then ticks whichever logic is current. Component lists reported by the logics are cached under
 * dataLocker and passed to registered handlers. Cluster-wide operations such as maintenance,
 * removal, health checks and SQL connection updates reach other instances only while the boss
 * logic is current.
 */
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Cluster;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

/// <summary>
/// The boss and standby logics receive this instance as a constructor argument, alongside the
/// shared myInfo object and storage.
/// </summary>
public class ClusterOrchestrationService : IClusterOrchestrationService, IMessageHandler
{
    /// <summary>
    /// Goes through CurrentLogicId, so it takes logicLocker and compares against the logic that is
    /// current at that moment, not one that is still queued.
    /// </summary>
    public bool IsStandbyMode => CurrentLogicId == standbyPeriodicLogic.LogicId;

    public string CurrentLogicId
    {
        get
        {
            // logicLocker is taken because currentLogic is swapped under the same lock in the tick
            // handler and in Dispose. The result is null before the first queued switch has been
            // processed and after Dispose.
            using var _ = logicLocker.Lock();
            return currentLogic?.LogicId;
        }
    }

    /// <summary>
    /// Run overwrites Host from the database record, so before Run finishes this is the host that
    /// was passed to the constructor.
    /// </summary>
    public string InstanceHostName => myInfo.Host;

    private readonly BossPeriodicLogic bossPeriodicLogic;
    private readonly BossFightPeriodicLogic bossFightPeriodicLogic;
    private readonly StandbyPeriodicLogic standbyPeriodicLogic;
    private readonly StandalonePeriodicLogic standalonePeriodicLogic;
    /// <summary>
    /// Written only by the tick handler and by Dispose, both under logicLocker. Several public
    /// methods read it without the lock and type-test it, so each of them acts on whichever logic
    /// was current at the moment it was read.
    /// </summary>
    private ComponentPeriodicLogicBase currentLogic;
    /// <summary>
    /// Guards knownComponents and activeComponents. SemaphoreSlim(1,1) is not reentrant, so a
    /// holder must release it before calling anything that takes it again, such as
    /// ProcessComponentListUpdatedAsync.
    /// </summary>
    private readonly SemaphoreSlim dataLocker = new(1, 1);
    /// <summary>
    /// Guards currentLogic and switchToLogicChain. It is never held while a logic is activated,
    /// deactivated or ticked.
    /// </summary>
    private readonly SemaphoreSlim logicLocker = new(1, 1);
    /// <summary>
    /// Pending logic switches in FIFO order. ChangeCurrentLogicTo enqueues them and the tick
    /// handler dequeues them, so a switch takes effect only on a tick.
    /// </summary>
    private readonly Queue<ComponentPeriodicLogicBase> switchToLogicChain = new();
    private readonly IDateTimeProvider dateTimeProvider;
    /// <summary>
    /// Every component from the last storage update. Both lists are replaced as a whole and never
    /// changed in place, so the getters can hand out copies that are taken under the lock.
    /// </summary>
    private List<ClusterComponentInfo> knownComponents = [];
    /// <summary>
    /// The subset of knownComponents whose last activity falls within
    /// config.InstanceInactivityIntervalSec of the time of the last update.
    /// </summary>
    private List<ClusterComponentInfo> activeComponents = [];
    private event Action HealthCheckStartRequested;
    private event Func<HealthStatusInternalView> HealthCheckStatusRequested;
    private event Func<List<ClusterComponentInfo>, Task> OnComponentListUpdatedAsync;
    private event Action OnLogoffUsers;
    private readonly ILogicTicker logicTicker;
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);
    private readonly ClusterComponentInfo myInfo;
    private readonly IClusterOrchestrationStorage storage;
    private readonly IClusterComponentRunner componentRunner;
    private readonly ClusterOrchestrationConfiguration config;

    public ClusterOrchestrationService(
        ClusterComponentInfo info, 
        IClusterOrchestrationStorage storage, 
        ClusterOrchestrationConfiguration config,
        IClusterComponentRunner componentRunner,
        IClusterTcpCommunicationFabric communicationFabric, 
        ILogicTicker logicTicker,
        IDateTimeProvider dateTimeProvider = null)
    {
        this.config = config;
        this.storage = storage;
        myInfo = info;
        this.componentRunner = componentRunner;
        this.dateTimeProvider = dateTimeProvider ?? new DateTimeProvider();
            
        // All four logics are wired to the same handlers, so any of them can request a switch to
        // any mode, whichever logic raised the event.
        bossFightPeriodicLogic = new BossFightPeriodicLogic(myInfo, this.storage, this.config, this.dateTimeProvider);
        SubscribeLogic(bossFightPeriodicLogic);

        bossPeriodicLogic = new BossPeriodicLogic(myInfo, this.storage, this.config, this.componentRunner, communicationFabric, this.dateTimeProvider, this);
        SubscribeLogic(bossPeriodicLogic);

        standbyPeriodicLogic = new StandbyPeriodicLogic(myInfo, this.storage, this.config, communicationFabric, this.componentRunner, this.dateTimeProvider, this);
        SubscribeLogic(standbyPeriodicLogic);

        standalonePeriodicLogic = new StandalonePeriodicLogic(myInfo, this.storage, this.componentRunner, this.dateTimeProvider);
        SubscribeLogic(standalonePeriodicLogic);

        this.logicTicker = logicTicker;
        // Each tick runs ProcessLogicTickerTickAsync, which is the only place where queued
        // switches are applied and where the current logic is ticked.
        this.logicTicker.SetDefaultTickPeriod(config.DefaultLogicTickPeriodMSec);
        this.logicTicker.OnTick += ProcessLogicTickerTickAsync;        
    }

    public async Task Run()
    {
        Log.Debug("ClusterOrchestrationService is starting...");

        // Clears this instance's stored protocol adapter connection states before any logic runs.
        await storage.CleanProtocolAdapterConnectionStatesAsync(myInfo.ComponentId).ConfigureAwait(false);

        // Returns the management servers known to storage. This instance's own entry must be among
        // them and valid, or startup fails.
        var knownMss = await storage.SyncManagementServersInfoAsync(myInfo.ComponentId).ConfigureAwait(false);
        var myDbInfo = knownMss.FirstOrDefault(x => x.ComponentId == myInfo.ComponentId);
        if (myDbInfo is null || myDbInfo.IsValid == false)
        {
            Log.Fatal("Database is corrupted or not accessible. Loaded instance information is: {Absent}", myDbInfo?.ToString() ?? "absent");
            // The exception leaves Run, so no logic is queued and the ticker never gets a logic to
            // run.
            throw new Exception("Database is corrupted or not accessible");
        }

        Log.Debug("My info from db: {ClusterComponentInfo}", myDbInfo);

        // myInfo is the same object that was handed to all four logics in the constructor, so
        // these database values are what the logics will see.
        myInfo.Weight = myDbInfo.Weight;
        myInfo.ComponentMode = myDbInfo.ComponentMode;
        myInfo.ClustersDisabledReasons = myDbInfo.ClustersDisabledReasons;
        myInfo.Host = myDbInfo.Host;
        myInfo.Port = myDbInfo.Port;
        myInfo.Disabled = myDbInfo.Disabled;
        myInfo.Version = myDbInfo.Version;

        Log.Debug("My merged: {ClusterComponentInfo}", myInfo);

        // The start mode is decided in order: a lone known instance that gets the lock becomes
        // standalone; an earlier boss that gets the lock becomes boss; an earlier standby becomes
        // standby; anything else goes to boss fight. For example, with two known instances, a
        // stored mode of Boss and a failed lock, neither Boss nor Standby matches and the instance
        // enters boss fight.
        if (knownMss.Count == 1)
        {
            // If this lock attempt fails, control falls through to the Boss check, which tries to
            // take the lock again when the stored mode is Boss.
            var lock1 = await storage.TrySetLockAsync(myInfo).ConfigureAwait(false);
            if (lock1.Locked)
            {
                Log.Debug("I am a single instance, and i have a db lock => goto 'standalone' mode");
                // This only queues the switch and asks for an immediate tick, so Run returns
                // before the standalone logic has been activated.
                ProcessChangeLogicToStandaloneMode(lock1);
                return;
            }
        }

        if (myDbInfo.ComponentMode == ComponentClusterMode.Boss)
        {
            var lock2 = await storage.TrySetLockAsync(myInfo).ConfigureAwait(false);
            if (lock2.Locked)
            {
                Log.Debug("I was a boss, and i have a db lock => goto 'boss' mode");
                ProcessChangeLogicToBossMode(lock2);
                return;
            }
        }

        if (myDbInfo.ComponentMode == ComponentClusterMode.Standby)
        {
            Log.Debug("I was in 'standby' mode => goto 'standby' mode");
            ProcessChangeLogicToStandbyMode();
            return;
        }


        Log.Debug("Can not detect preferred scenario => goto 'boss fight' mode");
        ProcessChangeLogicToBossFight();
    }

    public async Task Dispose()
    {
        Log.Debug("ClusterOrchestrationService is disposed");

        // Handlers are cleared first so that no health-check or component-list callbacks run
        // during teardown. OnLogoffUsers is left as it is.
        HealthCheckStartRequested = null;
        HealthCheckStatusRequested = null;
        OnComponentListUpdatedAsync = null;

        ComponentPeriodicLogicBase currentLogicCopy;
        // Stopping the ticker, detaching the tick handler, unsubscribing the logics and clearing
        // currentLogic all happen under the same lock, so a later tick cannot switch or tick a
        // logic.
        using (await logicLocker.LockAsync().ConfigureAwait(false))
        {
            logicTicker.Stop();
            logicTicker.OnTick -= ProcessLogicTickerTickAsync;
            UnsubscribeLogic(bossFightPeriodicLogic);
            UnsubscribeLogic(bossPeriodicLogic);
            UnsubscribeLogic(standbyPeriodicLogic);
            UnsubscribeLogic(standalonePeriodicLogic);
            currentLogicCopy = currentLogic;
            currentLogic = null;
        }

        // Deactivation runs after the lock is released, as in the tick handler, so logicLocker is
        // not held across the logic's own awaits.
        if (currentLogicCopy != null)
        {
            await currentLogicCopy.DeactivateAsync().ConfigureAwait(false);
        }
        Log.Debug("Trigger BossModeDeactivatedAsync");
        // Runs on every dispose, whichever logic was current, including when none was.
        await componentRunner.BossModeDeactivatedAsync();
    }

    public List<ClusterComponentInfo> Components
    {
        // Returns a shallow copy; the list is new, but its elements are the same cached objects.
        get { using var _ = dataLocker.Lock(); return activeComponents.ToList(); }
    }

    public List<ClusterComponentInfo> AllComponents
    {
        get { using var _ = dataLocker.Lock(); return knownComponents.ToList(); }
    }

    /// <summary>
    /// Handlers are invoked only by RebootUnderlyingComponentAsync, and only when it is asked to
    /// log users off.
    /// </summary>
    public void RegisterLogoffUsersHandler(Action logoffUsersHandler)
    {
        OnLogoffUsers += logoffUsersHandler;
    }

    public void UnRegisterLogoffUsersHandler(Action logoffUsersHandler)
    {
        OnLogoffUsers -= logoffUsersHandler;
    }

    public void RegisterComponentListUpdatedHandler(Func<List<ClusterComponentInfo>, Task> componentListUpdatedHandlerAsync)
    {
        OnComponentListUpdatedAsync += componentListUpdatedHandlerAsync;
    }

    public void UnRegisterComponentListUpdatedHandler(Func<List<ClusterComponentInfo>, Task> componentListUpdatedHandlerAsync)
    {
        OnComponentListUpdatedAsync -= componentListUpdatedHandlerAsync;
    }

    public void RegisterHealthCheckHandlers(Action healthCheckStartRequested, Func<HealthStatusInternalView> healthCheckStatusRequested)
    {
        HealthCheckStartRequested += healthCheckStartRequested;
        HealthCheckStatusRequested += healthCheckStatusRequested;
    }

    public void UnRegisterHealthCheckHandlers(Action healthCheckStartRequested, Func<HealthStatusInternalView> healthCheckStatusRequested)
    {
        HealthCheckStartRequested -= healthCheckStartRequested;
        HealthCheckStatusRequested -= healthCheckStatusRequested;
    }

    /// <summary>
    /// Acts only while the boss logic is current. In any other mode, and on any exception (which is
    /// logged), it returns null.
    /// </summary>
    public async Task<BroadcastResult> NotifyMaintenanceModeEnabledAsync(int periodSec)
    {
        Log.Debug("{NotifyMaintenanceModeEnabledName}, periodSec = {PeriodSec}", nameof(NotifyMaintenanceModeEnabledAsync), periodSec);
        try
        {
            if (currentLogic is BossPeriodicLogic bossLogic)
            {
                // The finish time is stored on myInfo and in storage before peers are notified.
                // For example, periodSec = 300 gives the current UTC time plus five minutes; the
                // time comes from DateTime.UtcNow rather than dateTimeProvider.
                myInfo.MaintenanceFinishTime = DateTime.UtcNow.AddSeconds(periodSec);
                await storage.SyncManagementServersInfoAsync(myInfo.ComponentId, null, null, null, null, myInfo.MaintenanceFinishTime).ConfigureAwait(false);
                return await bossLogic.NotifyMaintenanceModeEnabledAsync(periodSec).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error notifying about maintenance mode enabled");
        }

        return null;
    }

    /// <summary>
    /// Only the boss can remove a component; in other modes the method returns false. Failures
    /// return false unless shouldThrow is set, in which case they are rethrown.
    /// </summary>
    public async Task<bool> RemoveNotActiveComponentAsync(string componentId, bool shouldThrow = false)
    {
        Log.Debug("{RemoveNotActiveComponentName}: componentId = {ComponentId}", nameof(RemoveNotActiveComponentAsync), componentId);
        try
        {
            if (currentLogic is BossPeriodicLogic bossLogic)
            {
                bool isConnected;
                ClusterComponentInfo componentToRemove;
                List<ClusterComponentInfo> updatedComponents;
                using (await dataLocker.LockAsync().ConfigureAwait(false))
                {
                    // The lookup uses the cached knownComponents, not storage, so a component that
                    // storage knows about but the cache does not yet hold is reported as not
                    // found.
                    componentToRemove = knownComponents.FirstOrDefault(x => x.ComponentId == componentId);
                    if (componentToRemove == null)
                    {
                        throw new EntityNotFoundException(ErrorCode.NotFoundManagementServerInstance, $"Component {componentId} is not found");
                    }

                    isConnected = bossLogic.IsConnected(componentId);
                    // Removal is refused only when the component is both connected and valid. A
                    // connected but invalid component is removed and then disconnected.
                    if (isConnected && componentToRemove.IsValid)
                    {
                        Log.Error("{RemoveNotActiveComponentName}: can no delete a valid connected component, componentId = {ComponentId}", nameof(RemoveNotActiveComponentAsync), componentId);
                        throw new InvalidStateException(ErrorCode.MsClusterCannotRemoveConnectedInstance, "Can not delete a valid connected component");
                    }

                    // The storage removal happens inside the lock, so the cached list cannot
                    // change between the check above and the removal. The updated list it returns
                    // feeds the cache refresh.
                    updatedComponents = await storage.RemoveNotActiveManagementServerAsync(componentId).ConfigureAwait(false);
                }

                // Called after the lock has been released, because it takes dataLocker itself.
                await ProcessComponentListUpdatedAsync(updatedComponents);

                // The connection is closed only after storage and the cache no longer contain the
                // component.
                if (isConnected)
                {
                    bossLogic.DisconnectComponent(componentToRemove.ComponentId);
                }

                return true;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to removing inactive cluster component");
            if (shouldThrow)
            {
                throw;
            }
        }
        return false;
    }

    /// <summary>
    /// Exceptions are logged and rethrown, so the method returns true or throws and never returns
    /// false.
    /// </summary>
    public async Task<bool> RegisterNewComponentAsync(ClusterComponentInfo info)
    {
        Log.Debug("{RegisterNewComponentName}: {ClusterComponentInfo}", nameof(RegisterNewComponentAsync), info);
        try
        {
            // A standalone instance that is registering a peer is no longer alone, so it moves to
            // boss mode before the new component is stored.
            if (currentLogic is StandalonePeriodicLogic standaloneLogic)
            {
                Log.Debug("RegisterNewComponentAsync: now i am NOT a single instance => goto 'boss' mode");
                await standaloneLogic.SwitchToBossModeAsync().ConfigureAwait(false);
            }

            var updatedComponents = await storage.RegisterNewComponentAsync(info).ConfigureAwait(false);
            await ProcessComponentListUpdatedAsync(updatedComponents);
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to register new cluster component");
            throw;
        }
    }

    /// <summary>
    /// The remaining storage pass-throughs are keyed on this instance's ComponentId, except this
    /// one, which takes the given id.
    /// </summary>
    public async Task DefinePreferredInstanceAsync(string componentId)
    {
        await storage.DefinePreferredInstanceAsync(componentId).ConfigureAwait(false);
    }

    public async Task SaveHealthStateAsync(HealthStatusInternalView healthStatus)
    {
        await storage.SaveHealthStateAsync(myInfo.ComponentId, healthStatus).ConfigureAwait(false);
    }

    public async Task RegisterProtocolAdapterConnectionStateChanged(string componentId, ComponentType type, bool isConnected)
    {
        await storage.RegisterProtocolAdapterConnectionStateChangedAsync(myInfo.ComponentId, componentId, type, isConnected).ConfigureAwait(false);
    }

    public async Task<List<ClusterManagementServerConnectedPa>> ConnectedProtocolAdaptersAsync()
    {
        return await storage.ConnectedProtocolAdaptersAsync(myInfo.ComponentId).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the reply to send and a response action. The reply is null for result messages, for
    /// unknown types and when a Hello reply cannot be built. The action stays None except after a
    /// sync request has been applied.
    /// </summary>
    public async Task<(OrchestrationMessage, OrchestrationResponseAction)> ProcessOrchestrationMessageAsync(OrchestrationMessage message)
    {
        var responseAction = OrchestrationResponseAction.None;
        OrchestrationMessage response;
        switch (message.TypeId)
        {
            case OrchestrationMessageTypeId.Hello:
                try
                {
                    // A Hello is answered with this instance's file-based app settings, so the
                    // sender can sync them. If reading them fails, nothing is sent back.
                    var masMessage = componentRunner.GetAppSettingsFromFileToSyncWithCluster();
                    response = new OrchestrationMessage
                    {
                        TypeId = OrchestrationMessageTypeId.SyncAppSettings,
                        AppSettingOverrides = masMessage
                    };
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Synchronization message is not sent to {MessageSenderId}. Invalid configs in AppSettings", message.SenderId);
                    response = null;
                }

                break;
            case OrchestrationMessageTypeId.Ping:
                response = new OrchestrationMessage
                {
                    TypeId = OrchestrationMessageTypeId.Pong
                };
                break;
            // The Ok reply is built before the storage write. This case has no try block, so a
            // storage exception propagates out of the method.
            case OrchestrationMessageTypeId.DbConnectionLost:
                response = new OrchestrationMessage
                {
                    TypeId = OrchestrationMessageTypeId.Ok
                };
                await storage.SetDisabledReasonFlagsAsync(message.SenderId, ComponentClustersDisabledReason.DatabaseNotAccessible).ConfigureAwait(false);
                break;
            case OrchestrationMessageTypeId.DbConnectionRecovered:
                response = new OrchestrationMessage
                {
                    TypeId = OrchestrationMessageTypeId.Ok
                };
                await storage.ClearDisabledReasonFlagsAsync(message.SenderId, ComponentClustersDisabledReason.DatabaseNotAccessible).ConfigureAwait(false);
                break;
            case OrchestrationMessageTypeId.SyncAppSettings:
            case OrchestrationMessageTypeId.ValidateAppSettings:
            {
                var isValidateRequest = message.TypeId == OrchestrationMessageTypeId.ValidateAppSettings;
                response = new OrchestrationMessage
                {
                    TypeId = isValidateRequest
                        ? OrchestrationMessageTypeId.ValidateAppSettingsResult
                        : OrchestrationMessageTypeId.SyncAppSettingsResult,
                    AppSettingOverridesResult = new AppSettingOverridesValidationResult()
                };

                // An empty override set is reported as a successful no-op that needs neither an
                // update nor a reboot, and the component runner is not called.
                if (message.AppSettingOverrides.Count == 0)
                {
                    Log.Debug("Received empty app settings sync message, do nothing");
                    response.AppSettingOverridesResult.Success = true;
                    response.AppSettingOverridesResult.UpdateNotRequired = true;
                    response.AppSettingOverridesResult.RebootNotRequired = true;
                }
                else
                {
                    Log.Debug("Received {Count} config(s) as an app settings operation ({OrchestrationMessageTypeId})", message.AppSettingOverrides.Count, message.TypeId);
                    // The second argument selects validation only; ignoring errors defaults to
                    // false when the sender left AppSettingIgnoreErrors unset.
                    var syncResult = componentRunner.ValidateAndApplyAppConfigs(
                        message.AppSettingOverrides,
                        isValidateRequest, 
                        message.AppSettingIgnoreErrors ?? false);

                    // Only an applied sync that actually changed settings rewrites this instance's
                    // version and mode in storage. Validations and no-op syncs leave storage
                    // untouched.
                    if (isValidateRequest == false && syncResult is { Success: true, UpdateNotRequired: false })
                    {
                        await storage.SyncManagementServersInfoAsync(myInfo.ComponentId, myInfo.Version, componentMode: myInfo.ComponentMode).ConfigureAwait(false);
                    }

                    response.AppSettingOverridesResult.Success = syncResult.Success;
                    // RebootNotRequired is the inverse of the helper's verdict on the runner's
                    // action.
                    response.AppSettingOverridesResult.RebootNotRequired = !OrchestrationResponseActionHelper.IsRebootRequired(syncResult.ResponseAction);
                    response.AppSettingOverridesResult.UpdateNotRequired = syncResult.UpdateNotRequired;

                    // Only sync requests pass the action up to the caller. Validation requests
                    // always return None, even if the runner reported that a reload would be
                    // needed.
                    if (message.TypeId == OrchestrationMessageTypeId.SyncAppSettings)
                    {
                        responseAction = syncResult.ResponseAction;
                    }
                }

                break;
            }
            case OrchestrationMessageTypeId.SyncAppSettingsResult:
            case OrchestrationMessageTypeId.ValidateAppSettingsResult:
                // Results sent back by peers are only logged, and no reply is produced.
                if (message.AppSettingOverridesResult != null)
                {
                    Log.Warning("MS Instance {MessageSenderId} app settings operation ({OrchestrationMessageTypeId}) result: {AppSettingOverridesValidationResult}", 
                        message.SenderId,
                        message.TypeId,
                        message.AppSettingOverridesResult);
                }
                
                response = null;
                break;
            case OrchestrationMessageTypeId.HealthCheckStartRequested:
                response = new OrchestrationMessage
                {
                    TypeId = OrchestrationMessageTypeId.Ok
                };
                // The reply is Ok whether or not a handler is registered. The handler runs before
                // the reply is returned.
                HealthCheckStartRequested?.Invoke();
                break;
            case OrchestrationMessageTypeId.HealthCheckStatusRequested:
                response = new OrchestrationMessage
                {
                    TypeId = OrchestrationMessageTypeId.Ok
                };
                // Without a registered handler the Ok reply carries no HealthStatus.
                if (HealthCheckStatusRequested != null)
                {
                    response.HealthStatus = HealthCheckStatusRequested.Invoke();
                }
                break;
            default:
                response = null;
                break;
        }

        return new ValueTuple<OrchestrationMessage,OrchestrationResponseAction>(response, responseAction);
    }

    /// <summary>
    /// The boss broadcast is started before the local check is raised and awaited afterwards, so
    /// local and remote checks run at the same time. Outside boss mode only the local check runs.
    /// </summary>
    public async Task RunHealthCheckAsync()
    {
        try
        {
            var myTask = currentLogic is BossPeriodicLogic bossLogic
                ? bossLogic.NotifyHealthCheckStartRequestedAsync()
                : Task.CompletedTask;

            HealthCheckStartRequested?.Invoke();
            await myTask.ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "RunHealthCheckAsync failed:");
            throw;
        }
    }

    public async Task<IEnumerable<HealthStatusInternalView>> GetHealthStatusAsync()
    {
        try
        {
            // Works on a snapshot of the active components. An empty snapshot returns an empty
            // result without contacting peers or storage.
            var mssInfo = Components;
            if (!mssInfo.Any())
            {
                Log.Error("GetHealthStatusAsync is called but there is no components");
                return [];
            }

            // Outside boss mode a result with null Responses stands in, so every peer falls
            // through to its stored status.
            var remoteStatusesTask = currentLogic is BossPeriodicLogic bossLogic
                ? bossLogic.NotifyHealthCheckStatusRequestedAsync()
                : Task.FromResult(new BroadcastResult(false, null, null));

            // The remote broadcast and the storage read are both in flight while the local status
            // is taken synchronously; both are then awaited together.
            var allRecords = storage.GetHealthInfoForMSsAsync();
            var localStatus = HealthCheckStatusRequested != null ? HealthCheckStatusRequested.Invoke() : new HealthStatusInternalView();

            await Task.WhenAll(remoteStatusesTask, allRecords).ConfigureAwait(false);

            var results = new List<HealthStatusInternalView>();

            // The maximum is taken over all active components, this instance included. It must be
            // computed before the loop because it decides each peer's failover type.
            var maxWeight = mssInfo.Max(x => x.Weight);

            foreach (var c in mssInfo)
            {
                // This instance is always reported as Active and Running, whatever its weight.
                if (localStatus.ComponentId == c.ComponentId)
                {
                    localStatus.ClusterMsHealthFailoverType = ClusterMsHealthFailoverType.Active;
                    localStatus.ClusterMsHealthStatus = ClusterMsHealthStatus.Running;
                    results.Add(localStatus);
                    continue;
                }

                // When storage has no record for a component, an empty status is built from the
                // cached component info so that the peer still gets an entry.
                if (!allRecords.Result.TryGetValue(c.ComponentId, out var storageInfo))
                {
                    storageInfo = new ClusterMsHealthInfo(c, new HealthStatusInternalView(), []);
                }

                HealthStatusInternalView healthStatus;
                // A peer that answered the broadcast contributes its live status. InProgress maps
                // to CheckingInProgress; otherwise a peer flagged Disabled in storage is
                // RunningNotReadyForFailover, and any other peer is Running.
                if (remoteStatusesTask.Result.Responses != null && remoteStatusesTask.Result.Responses.TryGetValue(c.ComponentId, out var remoteStatus))
                {
                    healthStatus = remoteStatus.HealthStatus;
                    healthStatus.ClusterMsHealthStatus = healthStatus.RunningStatus == HealthCheckRunStatus.InProgress
                        ? ClusterMsHealthStatus.CheckingInProgress
                        : storageInfo.Info.Disabled
                            ? ClusterMsHealthStatus.RunningNotReadyForFailover
                            : ClusterMsHealthStatus.Running;
                    
                    healthStatus.NotReadyForFailoverReasonsCodes = ComponentClustersDisabledReasonHelper.DisabledReasonsCodes(storageInfo.Info.ClustersDisabledReasons);
                }
                else
                {
                    // A peer that did not answer is shown as NotRunning. The stored status is
                    // kept, but its run state, timestamps, reason codes and sub-component states
                    // are reset.
                    healthStatus = storageInfo.HealthStatus ?? new HealthStatusInternalView();
                    healthStatus.ComponentType = ComponentType.ManagementServer;
                    healthStatus.ComponentId = storageInfo.Info.ComponentId;
                    healthStatus.Address = storageInfo.Info.Host;
                    healthStatus.RunningStatus = HealthCheckRunStatus.NotStarted;
                    healthStatus.LastCompletionTime = null;
                    healthStatus.LastStartTime = null;
                    healthStatus.ClusterMsHealthStatus = ClusterMsHealthStatus.NotRunning;
                    healthStatus.NotReadyForFailoverReasonsCodes = null;
                    healthStatus.SubComponentHealthStates = null;
                }
                
                // For example, with weights local 7, A 10 and B 3, the maximum is 10, so A is
                // FirstBackup and B is AdditionalBackup. If local had 10 instead, A and B would
                // both be AdditionalBackup.
                healthStatus.ClusterMsHealthFailoverType = c.Weight == maxWeight ? ClusterMsHealthFailoverType.FirstBackup : ClusterMsHealthFailoverType.AdditionalBackup;
                results.Add(healthStatus);
            }

            // Sorted by the numeric order of the ClusterMsHealthFailoverType values. OrderBy is
            // stable, so entries that tie keep the order of the component list.
            return results.OrderBy(x => x.ClusterMsHealthFailoverType).ToList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "GetHealthStatusAsync failed:");
            throw;
        }
    }

    /// <summary>
    /// Returns up to three entries (root, server, client), each only when it is configured. Only
    /// the server entry carries a port, which is this instance's port; the others use -1. Expiry
    /// times are converted to UTC.
    /// </summary>
    public List<CertificateData> GetCertificateList()
    {
        var certificateDataList = new List<CertificateData>();
        var rootCert = config.RootCertificate;
        if (rootCert != null)
        {
            certificateDataList.Add(new CertificateData(
                rootCert.Thumbprint, 
                ComponentType.ManagementServer, 
                rootCert.NotAfter.ToUniversalTime(), 
                CertificateType.root,
                Protocol.MsCluster,
                ComponentType.ManagementServer, 
                -1,
                false,
                false
                ));
        }

        var serverCert = config.ServerCertificate;
        if (serverCert != null)
        {
            certificateDataList.Add(new CertificateData(
                serverCert.Thumbprint, 
                ComponentType.ManagementServer, 
                serverCert.NotAfter.ToUniversalTime(), 
                CertificateType.server,
                Protocol.MsCluster,
                ComponentType.ManagementServer,
                myInfo.Port,
                false,
                false
                ));
        }

        var clientCert = config.ClientCertificate;
        if (clientCert != null)
        {
            certificateDataList.Add(new CertificateData(
                clientCert.Thumbprint, 
                ComponentType.ManagementServer, 
                clientCert.NotAfter.ToUniversalTime(), 
                CertificateType.client,
                Protocol.MsCluster,
                ComponentType.ManagementServer,
                -1,
                false,
                false
            ));
        }

        return certificateDataList;
    }

    /// <summary>
    /// Works in two passes, validating and then applying. A pass covers this instance only when
    /// ApplyToLocalInstance is set, and covers remote instances only when ApplyToRemoteInstances is
    /// set and the boss logic is current.
    /// </summary>
    public async Task<SqlServerConnectionUpdateResult> UpdateSqlServerConnectionInfoAsync(SqlServerConnectionUpdateInfo newConnectionInfo)
    {
        Log.Debug("Update SQL server info (ValidateOnly = {ValidateOnly}, AcceptWithoutValidation = {AcceptWithoutValidation}, ApplyToLocalInstance = {ApplyToLocalInstance}, ApplyToRemoteInstances = {ApplyToRemoteInstances}, )",
            newConnectionInfo.ValidateOnly,
            newConnectionInfo.AcceptWithoutValidation,
            newConnectionInfo.ApplyToLocalInstance,
            newConnectionInfo.ApplyToRemoteInstances);
        
        try
        {
            // These four keys are the settings passed to the runner and broadcast to peers in both
            // passes.
            var configs = new Dictionary<string, string>
            {
                ["useWindowsIntegratedSecurity"] = newConnectionInfo.UseIntegratedSecurity.ToString(),
                ["dbServerName"] = newConnectionInfo.ServerName,
                ["dbUserId"] = newConnectionInfo.UserName,
                ["dbPassword"] = newConnectionInfo.UserPassword
            };

            var dictionaryDetailedResult = new Dictionary<string, SqlServerConnectionUpdateIndividualResult>();
            ComponentAppSettingUpdateResult appliedLocalToMaintenanceResult = null;
            
            // The validation pass only fills in per-instance results. Unless ValidateOnly is set or
            // a validation failed, those results are thrown away below and the apply pass fills them in again.
            if (newConnectionInfo.AcceptWithoutValidation == false)
            {
                if (newConnectionInfo.ApplyToLocalInstance)
                {
                    // The second argument true asks only for validation, so nothing is written
                    // here.
                    appliedLocalToMaintenanceResult = componentRunner.ValidateAndApplyAppConfigs(configs, true, false);
                    Log.Debug("Update SQL server info. Local validation result: Success = {LocalResultSuccess}, UpdateNotRequired = {LocalResultUpdateNotRequired}, ResponseAction = {LocalResultResponseAction}", 
                        appliedLocalToMaintenanceResult.Success,
                        appliedLocalToMaintenanceResult.UpdateNotRequired,
                        appliedLocalToMaintenanceResult.ResponseAction);
                    
                    dictionaryDetailedResult[myInfo.ComponentId] = new SqlServerConnectionUpdateIndividualResult
                    {
                        ActiveMs = true,
                        ServerAvailable = appliedLocalToMaintenanceResult.Success,
                        UpdateNotRequired = appliedLocalToMaintenanceResult.UpdateNotRequired,
                        RebootNotRequired = !OrchestrationResponseActionHelper.IsRebootRequired(appliedLocalToMaintenanceResult.ResponseAction),
                        InstanceName = myInfo.Host
                    };
                }

                if (newConnectionInfo.ApplyToRemoteInstances)
                {
                    // Outside boss mode the remote validation is skipped without any entry, so
                    // only the local result can block the apply pass.
                    if (currentLogic is BossPeriodicLogic bossLogic)
                    {
                        var remoteResults = await bossLogic.BroadcastAppSettingConfigsAsync(configs, true, false).ConfigureAwait(false);
                        ProcessUpdateSqlServerConnectionInfoResult(remoteResults, dictionaryDetailedResult);
                    }
                }
            }

            // With AcceptWithoutValidation the dictionary is still empty here, so All returns true
            // and the apply pass runs unless ValidateOnly is set. A single failed validation skips
            // the apply pass, and the validation results are returned.
            if (newConnectionInfo.ValidateOnly == false && dictionaryDetailedResult.Values.All(x => x.ServerAvailable == true))
            {
                dictionaryDetailedResult.Clear();

                // The remote apply is nested inside this branch, so a request with only
                // ApplyToRemoteInstances can validate peers but applies nothing.
                if (newConnectionInfo.ApplyToLocalInstance)
                {
                    // The maintenance period is given in minutes and defaults to 10. For example,
                    // null gives 600 seconds and 3 gives 180.
                    var seconds = 60 * (newConnectionInfo.MaintenancePeriodMin ?? 10);
                    var maintenanceFinishTime = DateTime.UtcNow.AddSeconds(seconds);

                    // A connection string for the new server and the management database. Only its
                    // first tuple element is used below.
                    var mainConnStr = SQLHelper.BuildSQLConnectionString(
                        newConnectionInfo.UseIntegratedSecurity,
                        newConnectionInfo.ServerName,
                        MSParameterInfo.SqlDbMsName,
                        newConnectionInfo.UserName,
                        newConnectionInfo.UserPassword);

                    Log.Debug("Update SQL server info. Set maintenance mode in local db");
                    // Local maintenance is recorded before the remote database is touched, so this
                    // instance is already marked as in maintenance if the remote step fails.
                    myInfo.MaintenanceFinishTime = maintenanceFinishTime;
                    await storage.SyncManagementServersInfoAsync(myInfo.ComponentId, null, null, null, null, maintenanceFinishTime).ConfigureAwait(false);
                    
                    try
                    {
                        Log.Debug("Update SQL server info. Update and set maintenance mode in remote db");
                        // This call can break the whole flow without updating local settings
                        await storage.UpsertManagementServerInfoToRemoteDbAsync(myInfo, mainConnStr.Item1).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Can not set maintenance mode inside remote db. This error will be ignored: {AcceptWithoutValidation}", newConnectionInfo.AcceptWithoutValidation);
                        // With AcceptWithoutValidation the remote-database failure is logged and
                        // the local apply goes ahead; otherwise the exception ends the whole
                        // update.
                        if (newConnectionInfo.AcceptWithoutValidation == false)
                        {
                            throw;
                        }
                    }

                    // The apply pass ignores errors exactly when the caller accepted the settings
                    // without validation.
                    appliedLocalToMaintenanceResult = componentRunner.ValidateAndApplyAppConfigs(configs, false, newConnectionInfo.AcceptWithoutValidation);

                    dictionaryDetailedResult[myInfo.ComponentId] = new SqlServerConnectionUpdateIndividualResult
                    {
                        ActiveMs = true,
                        ServerAvailable = appliedLocalToMaintenanceResult.Success,
                        InstanceName = myInfo.Host,
                        UpdateNotRequired = appliedLocalToMaintenanceResult.UpdateNotRequired,
                        RebootNotRequired = !OrchestrationResponseActionHelper.IsRebootRequired(appliedLocalToMaintenanceResult.ResponseAction)
                    };

                    // Peers receive the new settings only after the local apply has succeeded, and
                    // the boss then re-syncs component information.
                    if (appliedLocalToMaintenanceResult.Success && newConnectionInfo.ApplyToRemoteInstances)
                    {
                        if (currentLogic is BossPeriodicLogic bossLogic)
                        {
                            Log.Debug("Update SQL server info. Send an update message to remote Failover instances");
                            var remoteResults = await bossLogic.BroadcastAppSettingConfigsAsync(configs, false, newConnectionInfo.AcceptWithoutValidation).ConfigureAwait(false);
                            ProcessUpdateSqlServerConnectionInfoResult(remoteResults, dictionaryDetailedResult);
                            await bossLogic.ReSyncComponentsInfosAsync().ConfigureAwait(false);
                        }
                    }
                }
            }

            List<string> instanceNames;
            using (await dataLocker.LockAsync().ConfigureAwait(false))
            {
                // Host names of all currently active components, whether or not each of them
                // produced a per-instance result.
                instanceNames = activeComponents.Select(x => x.Host).ToList();
            }

            return new SqlServerConnectionUpdateResult
            {
                PerInstanceResults = dictionaryDetailedResult.Values.ToList(),
                InstanceNames = instanceNames,
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to update SQL server connection in cluster");
            throw;
        }
    }

    /// <summary>
    /// Log-off handlers run first and synchronously, before any delay starts.
    /// </summary>
    public async Task RebootUnderlyingComponentAsync(int? delayBeforeRebootSec, bool logoffUsers)
    {
        var responseActionsForReboot = OrchestrationResponseAction.ReloadComponent;

        if(logoffUsers)
        {
            OnLogoffUsers?.Invoke();
        }

        if (delayBeforeRebootSec != null)
        {
            // With a delay the reload runs in the background and the method returns at once.
            // Failures there are only logged. For example, 30 seconds waits 30000 ms.
            _ = Task.Run(async () => 
            {
                try
                {
                    Log.Information("Wait {DelayBeforeRebootSec} seconds before API reboot", delayBeforeRebootSec.Value);
                    await Task.Delay(delayBeforeRebootSec.Value * 1000).ConfigureAwait(false);

                    Log.Information("Rebooting API...");
                    await componentRunner.ReloadAsync(responseActionsForReboot).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error during delayed reboot");
                }
            });
            return;
        }
        
        // Without a delay the reload is awaited, and its exceptions reach the caller.
        await componentRunner.ReloadAsync(responseActionsForReboot).ConfigureAwait(false);

        return;
    }
    
    public async Task TriggerClusterCertificateChangeAsync()
    {
        Log.Information("TriggerClusterCertificateChangeAsync called");

        try
        {
            // Only the boss starts a certificate change; other modes return without doing
            // anything. Errors are logged and not rethrown.
            if (currentLogic is BossPeriodicLogic bossLogic)
            {
                var maintenanceMode = config.CertificateChangeMaintenanceSec;
                Log.Debug("{TriggerClusterCertificateChangeName}: Entering maintenance for {MaintenanceMode}sec", nameof(TriggerClusterCertificateChangeAsync), maintenanceMode);
                await bossLogic.NotifyMaintenanceModeEnabledAsync(maintenanceMode).ConfigureAwait(false);
                // The restart uses the same number of seconds as the maintenance window announced
                // just before it.
                await bossLogic.RestartClusterOrchestrationServerAsync(maintenanceMode).ConfigureAwait(false);
                Log.Debug("TriggerClusterCertificateChangeAsync: Restarted orchestration server");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "TriggerClusterCertificateChangeAsync: Fail to apply new certificate to cluster");
        }
    }

    private async Task<int?> ProcessLogicTickerTickAsync()
    {
        bool repeatSwitch;
        // Each iteration applies one queued switch. The dequeue happens under the lock, while
        // deactivation and activation happen outside it, so that a logic that requests another
        // switch (through ChangeCurrentLogicTo, which takes logicLocker) does not deadlock. For
        // example, with Standby current and [BossFight, Boss] queued, Standby is deactivated and
        // BossFight activated, then BossFight is deactivated and Boss activated, and finally Boss
        // is ticked.
        do
        {
            ComponentPeriodicLogicBase logicToDeactivate;
            ComponentPeriodicLogicBase logicToActivate;
            using (await logicLocker.LockAsync().ConfigureAwait(false))
            {
                if (switchToLogicChain.Count > 0)
                {
                    logicToActivate = switchToLogicChain.Dequeue();
                    logicToDeactivate = currentLogic;
                    // currentLogic points to the new logic before its activation has finished, so
                    // unlocked readers may already see it while it is still activating.
                    currentLogic = logicToActivate;
                }
                else
                {
                    break; //End of loop
                }

                // Switches queued after this check, during activation, are left for the next tick,
                // which ChangeCurrentLogicTo has already asked to run as soon as possible.
                repeatSwitch = switchToLogicChain.Count > 0;
            }

            if (logicToDeactivate != null)
            {
                try
                {
                    Log.Debug("Deactivate logic: {LogicId}", logicToDeactivate.LogicId);
                    await logicToDeactivate.DeactivateAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Can not deactivate {LogicId}", logicToDeactivate.LogicId);
                    // A failure leaves the tick with currentLogic already set to the dequeued
                    // logic, which is not activated, and with any remaining queued switches left
                    // for a later tick.
                    throw;
                }
            }

            if (logicToActivate != null)
            {
                try
                {
                    Log.Debug("Activate logic: {LogicId}", logicToActivate.LogicId);
                    await logicToActivate.ActivateAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Can not activate {LogicId}", logicToActivate.LogicId);
                    throw;
                }
            }
        } while (repeatSwitch);

        // After all switches, whichever logic is current is ticked outside the lock. Its result
        // becomes the handler's return value for the ticker; the value is null when no logic is
        // current.
        ComponentPeriodicLogicBase logicToTriggerTick = null;
        using (await logicLocker.LockAsync().ConfigureAwait(false))
        {
            if (currentLogic != null)
            {
                logicToTriggerTick = currentLogic;
            }
        }

        if (logicToTriggerTick != null)
        {
            return await logicToTriggerTick.ProcessLogicTickAsync().ConfigureAwait(false);
        }

        return null;
    }

    private void ProcessChangeLogicToBossFight()
    {
        ChangeCurrentLogicTo(bossFightPeriodicLogic);
    }

    private void ProcessChangeLogicToBossMode(IBossDbLock dbLock)
    {
        // The lock from Run is handed to the boss logic before the switch is queued, so the logic
        // already holds it when it is activated.
        bossPeriodicLogic.UpdateDbLock(dbLock);
        ChangeCurrentLogicTo(bossPeriodicLogic);
    }

    private void ProcessChangeLogicToStandbyMode()
    {
        ChangeCurrentLogicTo(standbyPeriodicLogic);
    }

    private void ProcessChangeLogicToStandaloneMode(IBossDbLock dbLock)
    {
        // As with boss mode, the lock is handed over before the switch is queued.
        standalonePeriodicLogic.UpdateDbLock(dbLock);
        ChangeCurrentLogicTo(standalonePeriodicLogic);
    }

    private async Task ProcessComponentListUpdatedAsync(List<ClusterComponentInfo> components)
    {
        Log.Debug("Component list is updated: {Join}", string.Join(" ", components));
        var needNotify = false;
        using (dataLocker.Lock())
        {
            var knownMssCopy = components.ToList();

            // For example, with an interval of 30 s and a last activity at 12:00:00, the component
            // is alive at 12:00:25 and dropped at 12:00:31. The clock comes from dateTimeProvider.
            var refreshedAlive = components.Where(c => c.LastActivityTime.AddSeconds(config.InstanceInactivityIntervalSec) > dateTimeProvider.UtcNow).ToList();
            // Handlers are notified when the count changes, or when a previously active host:port
            // pair is gone. With an equal count and one component swapped for another, the loop
            // catches the change.
            needNotify = refreshedAlive.Count != activeComponents.Count;
            foreach (var info in activeComponents)
            {
                if (!refreshedAlive.Any(x => x.Host == info.Host && x.Port == info.Port))
                {
                    needNotify = true;
                    break;
                }
            }

            activeComponents = refreshedAlive;
            knownComponents = knownMssCopy;
        }

        if (needNotify && OnComponentListUpdatedAsync != null)
        {
            // The list passed on is the new activeComponents object, which is never changed in
            // place. Invoking a multicast Func<Task> awaits only the task returned by the last
            // handler.
            await OnComponentListUpdatedAsync.Invoke(activeComponents);
        }
    }

    private void ChangeCurrentLogicTo(ComponentPeriodicLogicBase logic)
    {
        Log.Debug("A changing logic to {LogicLogicId} is requested", logic.LogicId);
        using (logicLocker.Lock())
        {
            // The check compares against the current logic only, not the queue. With Boss current
            // and Standby queued, a request for Boss adds nothing and Standby still becomes
            // current. Every request still asks for an immediate tick.
            if (!ReferenceEquals(currentLogic, logic))
            {
                switchToLogicChain.Enqueue(logic);
            }

            logicTicker.ScheduleNextTickAsap();
        }
    }

    /// <summary>
    /// Must detach exactly the handlers that SubscribeLogic attaches, or a disposed service would
    /// keep receiving events from its logics.
    /// </summary>
    private void UnsubscribeLogic(ComponentPeriodicLogicBase logic)
    {
        logic.OnChangeLogicToBossFight -= ProcessChangeLogicToBossFight;
        logic.OnChangeLogicToBossMode -= ProcessChangeLogicToBossMode;
        logic.OnChangeLogicToStandbyMode -= ProcessChangeLogicToStandbyMode;
        logic.OnChangeLogicToStandaloneMode -= ProcessChangeLogicToStandaloneMode;
        logic.OnComponentListUpdatedAsync -= ProcessComponentListUpdatedAsync;
        logic.OnExitMaintenanceMode -= ProcessExitMaintenanceMode;
    }

    private void SubscribeLogic(ComponentPeriodicLogicBase logic)
    {
        logic.OnChangeLogicToBossFight += ProcessChangeLogicToBossFight;
        logic.OnChangeLogicToBossMode += ProcessChangeLogicToBossMode;
        logic.OnChangeLogicToStandbyMode += ProcessChangeLogicToStandbyMode;
        logic.OnChangeLogicToStandaloneMode += ProcessChangeLogicToStandaloneMode;
        logic.OnComponentListUpdatedAsync += ProcessComponentListUpdatedAsync;
        logic.OnExitMaintenanceMode += ProcessExitMaintenanceMode;
    }

    /// <summary>
    /// Remote results are keyed by host name, while the local result is keyed by ComponentId.
    /// Recipients that are not in knownComponents are logged and skipped, and recipients without a
    /// response or result get no entry.
    /// </summary>
    private void ProcessUpdateSqlServerConnectionInfoResult(BroadcastResult remoteResults, Dictionary<string, SqlServerConnectionUpdateIndividualResult> results)
    {
        if (remoteResults == null || remoteResults.Recipients == null || remoteResults.Responses == null)
        {
            return;
        }

        Dictionary<string, string> idByHostname;
        using (dataLocker.Lock())
        {
            // ToDictionary throws if two known components share a ComponentId.
            idByHostname = knownComponents.ToDictionary(k => k.ComponentId, v => v.Host);
        }

        foreach (var r in remoteResults.Recipients)
        {
            if (!idByHostname.TryGetValue(r, out var hostname))
            {
                Log.Error("{ProcessUpdateSqlServerConnectionInfoResultName}: unknown recipient component id: {RecipientId}", nameof(ProcessUpdateSqlServerConnectionInfoResult), r);
                continue;
            }

            if (remoteResults.Responses.TryGetValue(r, out var remoteResponse) && remoteResponse.AppSettingOverridesResult != null)
            {
                results[hostname] = new SqlServerConnectionUpdateIndividualResult
                {
                    ServerAvailable = remoteResponse.AppSettingOverridesResult.Success,
                    InstanceName = hostname,
                    RebootNotRequired = remoteResponse.AppSettingOverridesResult.RebootNotRequired,
                    UpdateNotRequired = remoteResponse.AppSettingOverridesResult.UpdateNotRequired
                };
                Log.Debug("Update SQL server info. Remote (hostName) validation result: {SqlServerConnectionUpdateIndividualResult}", results[hostname]);
            }
        }
    }

    private void ProcessExitMaintenanceMode()
    {
        Log.Warning("Exiting Cluster maintenance mode");
        // Only a standby that is not already reloading applies the certificates; in any other mode
        // exiting maintenance only logs.
        if (currentLogic is not StandbyPeriodicLogic standbyLogic)
        {
            return;
        }

        if (standbyLogic.IsReloadInProgress)
        {
            Log.Information("Standby is already reloading after syncing new db credentials with boss");
            return;
        }

        // Runs on the thread pool and blocks the thread that raised the event until the
        // certificates are applied. An exception surfaces to that caller.
        Task.Run(async () =>
        {
            await componentRunner.ApplyLatestCertificatesFromDbAsync().ConfigureAwait(false);
        }).GetAwaiter().GetResult();
    }
}
