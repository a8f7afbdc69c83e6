/*
 * Drives a standby cluster instance. On each tick it reports its own health to the database, looks
 * up the current boss, keeps a connection to it and pings it. When the boss is missing,
 * unreachable or silent, it fires a switch to the boss-fight logic. A maintenance period set by a
 * message suppresses those switches while it lasts. Messages, response actions and disconnects
 * arrive through callbacks registered in the constructor. The boss record, the maintenance
 * deadline and the connection are shared between the tick and those callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

public class StandbyPeriodicLogic : ComponentPeriodicLogicBase
{
    public const string LogicIdValue = "standby";

    public override string LogicId => LogicIdValue;

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Single-slot semaphore used as an async-capable lock around the maintenance deadline and
    /// disconnecting.
    /// </summary>
    private readonly SemaphoreSlim syncObj = new(1, 1);
    private readonly ClusterOrchestrationConfiguration config;
    private readonly IClusterComponentRunner componentRunner;
    private readonly ClusterOrchestrationClient connectionClient;
    private readonly IMessageHandler messageHandler;

    /// <summary>
    /// Boss record from the latest database lookup. It is null until the first lookup and is used
    /// both to connect and to check who answers pings.
    /// </summary>
    private ClusterComponentInfo bossInfo;
    /// <summary>
    /// Set from a maintenance message and cleared to null when the message has no period.
    /// </summary>
    private DateTimeOffset? maintenanceModeEnabledUpToTime;
    /// <summary>
    /// Last database availability reported to the boss. It is null until the first report and read
    /// as true, so a first check that reaches the database sends nothing.
    /// </summary>
    private bool? isDbAvailable;

    /// <summary>
    /// Keeps component reloads requested by response actions from overlapping.
    /// </summary>
    public InterlockedToggle IsReloadInProgress { get; } = new();

    private bool IsMaintenanceModeActive
    {
        get
        {
            // Read under the same lock that the message handler writes under.
            using (syncObj.Lock())
            {
                return IsMaintenanceModeActive(maintenanceModeEnabledUpToTime, bossInfo);
            }
        }
    }

    public StandbyPeriodicLogic(
        ClusterComponentInfo myInfo,
        IClusterOrchestrationStorage clusterStorage,
        ClusterOrchestrationConfiguration config,
        IClusterTcpCommunicationFabric communicationFabric,
        IClusterComponentRunner componentRunner,
        IDateTimeProvider dateTimeProvider,
        IMessageHandler messageHandler) : base(myInfo, clusterStorage, dateTimeProvider)
    {
        this.config = config;
        this.componentRunner = componentRunner;
        this.messageHandler = messageHandler;

        // The client is created once, and its events route disconnects, incoming messages and
        // response actions to this instance.
        connectionClient = new ClusterOrchestrationClient(communicationFabric, MyInfo);
        connectionClient.OnServerDisconnected += ProcessBossDisconnectedAsync;
        connectionClient.OnMessage += ProcessMessageAsync;
        connectionClient.OnResponseAction += ProcessResponseActionAsync;
    }

    private async Task<bool> CheckAndUpdateSelfHealthStateAsync()
    {
        Dictionary<string, ClusterMsHealthInfo> activeComponents = null;
        var canAccessDb = true;
        try
        {
            // A failure here only marks the database as unreachable, so the boss can still be
            // notified below.
            activeComponents = await ClusterStorage.GetHealthInfoForMSsAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // if we can not access the db, everything is wrong ..

            Log.Error(ex, "Can not access DB");
            canAccessDb = false;
        }

        // Synchronisation runs even after a failed read. A result without a correct record of this
        // instance also counts as no database access.
        var instances = await SyncComponentsInfosAndUpdateMyModeAsync().ConfigureAwait(false);
        if (!IsMyDbInfoCorrect(instances))
        {
            canAccessDb = false;
        }

        // notify my Boss
        if (isDbAvailable.GetValueOrDefault(true) != canAccessDb)
        {
            // Only changes are sent. For example, a first failure moves null (read as true) to
            // false and sends one notification, and later failures send nothing until access
            // returns.
            isDbAvailable = canAccessDb;
            await connectionClient.NotifyBossDbConnectionStateChanged(canAccessDb).ConfigureAwait(false);
        }

        if (!canAccessDb)
        {
            // Without database access the instance reports itself as not working.
            return false;
        }

        ClusterMsHealthInfo myInfo;
        activeComponents.TryGetValue(MyInfo.ComponentId, out myInfo);

        if (myInfo == null || myInfo.Info?.ComponentId == null)
        {
            Log.Warning("Can not find personal info, ComponentId = {MyInfoComponentId}", MyInfo.ComponentId);
            // Missing own records are logged but still count as working, so the tick goes on to
            // the boss checks.
            return true;
        }

        if (myInfo == null || myInfo.HealthStatus?.ComponentId == null)
        {
            Log.Warning("Can not find personal health info, ComponentId = {MyInfoComponentId}", MyInfo.ComponentId);
            return true;
        }

        // Stored reasons minus DatabaseNotAccessible form the default result, since this instance
        // has just read the database. For example, that flag plus one other stored reason leaves
        // only the other.
        var disabledReasonInDb = myInfo.Info.ClustersDisabledReasons;

        // if DB instructs DBInaccessible it means some server ignores our notification about DB is inaccessible
        var newDisabledReason = disabledReasonInDb & ~ComponentClustersDisabledReason.DatabaseNotAccessible;

        // The first record in Boss mode is taken as the boss.
        var boss = activeComponents.Values.FirstOrDefault(x => x.Info.ComponentMode == ComponentClusterMode.Boss);
        if (boss == null || boss.HealthStatus?.ComponentId == null)
        {
            Log.Warning("Can not find a Boss health info");
        }
        else
        {
            if (boss.HealthStatus.ComponentId == MyInfo.ComponentId)
            {
                Log.Debug("Available Boss health info is the same as my - skip comparing");
            }
            else
            {
                // Only a different boss with health data causes a full recomputation from both
                // instances' health and info.
                newDisabledReason = HealthStateCheckHelper.ReasonsToBeDisabled(myInfo.HealthStatus, myInfo.Info, boss.HealthStatus, boss.Info);
            }
        }

        // Any remaining reason flag makes the instance disabled.
        var newDisabled = newDisabledReason != 0;

        // The database is written only when the reasons or the stored Disabled flag differ from
        // the new result.
        if (disabledReasonInDb != newDisabledReason || newDisabled != myInfo.Info.Disabled)
        {
            Log.Warning("Instance 'disabled' state is changed.  'disabled' state = {AmIDisabled}, disabled reason = {ComponentClustersDisabledReason}", newDisabled, newDisabledReason);
            await ClusterStorage.UpdateDisabledComponentInfoAsync(MyInfo.ComponentId, newDisabled, newDisabledReason).ConfigureAwait(false);
        }

        // even if 'disabled' state was updated we can still consider ourselves WORKING
        return !newDisabled;
    }

    private async Task<bool> CheckBossPresentInDbAsync()
    {
        var bossInfoRequest = await ClusterStorage.GetBossInfoAsync().ConfigureAwait(false);
        // Stores the boss record for the connection and ping steps of the same tick. The returned
        // flag is used as "boss active".
        bossInfo = bossInfoRequest.Item1;

        return bossInfoRequest.Item2;
    }

    private async Task<bool> RepairConnectionIfRequiredAsync()
    {
        // An open connection is kept. Otherwise a new one needs a known boss.
        if (!connectionClient.IsConnected)
        {
            if (bossInfo == null)
            {
                return false;
            }

            return await connectionClient.ConnectAsync(config, bossInfo).ConfigureAwait(false);
        }

        return true;
    }

    private async Task<bool> CheckBossAliveAsync()
    {
        var isBossAlive = false;

        if (connectionClient.IsConnected)
        {
            var response = await connectionClient.SendPingAsync().ConfigureAwait(false);

            // A reply counts only if it comes from the boss in the stored record.
            isBossAlive = response != null && response.SenderId == bossInfo.ComponentId;
        }

        return isBossAlive;
    }

    private async Task ProcessBossDisconnectedAsync()
    {
        // Called from the client's disconnect event, outside the tick.
        if (!IsMaintenanceModeActive)
        {
            Log.Debug("Boss is disconnected => go to 'boss fight' mode");
            FireChangeLogicToBossFight();
        }
        else
        {
            Log.Warning("Boss is disconnected, but Maintenance is on, ignoring this");
        }
    }

    private async Task<(OrchestrationMessage, OrchestrationResponseAction)> ProcessMessageAsync(OrchestrationMessage message)
    {
        OrchestrationMessage response = null;
        var responseAction = OrchestrationResponseAction.None;

        if (message == null)
        {
            return (response, responseAction);
        }

        // For example, PeriodSec 600 at 10:00 UTC sets the deadline to 10:10 UTC, and no period
        // clears it. Other messages go to the optional handler.
        if (message.TypeId == OrchestrationMessageTypeId.MaintenanceModeEnabled)
        {
            using (await syncObj.LockAsync().ConfigureAwait(false))
            {
                if (message.PeriodSec.HasValue)
                {
                    maintenanceModeEnabledUpToTime = DateTimeProvider.UtcNow.AddSeconds(message.PeriodSec.Value);
                }
                else
                {
                    maintenanceModeEnabledUpToTime = null;
                }
            }

            response = new OrchestrationMessage
            {
                TypeId = OrchestrationMessageTypeId.Ok,
            };
        }
        else if (messageHandler != null)
        {
            (response, responseAction) = await messageHandler.ProcessOrchestrationMessageAsync(message).ConfigureAwait(false);
        }

        return (response, responseAction);
    }

    private async Task ProcessResponseActionAsync(OrchestrationResponseAction responseAction)
    {
        // Flags are checked independently, so one action can both notify the boss and reload.
        if (responseAction.HasFlag(OrchestrationResponseAction.NotifyBossDbConnectionLost))
        {
            await connectionClient.NotifyBossDbConnectionStateChanged(false).ConfigureAwait(false);
        }

        if (responseAction.HasFlag(OrchestrationResponseAction.ReloadComponent))
        {
            // A true result here is treated as a reload already running, so this request is
            // dropped, not queued.
            if (IsReloadInProgress.SetValue(true))
            {
                Log.Information("Standby already reloading");
                return;
            }

            try
            {
                await componentRunner.ReloadAsync(responseAction).ConfigureAwait(false);
            }
            finally
            {
                // Reset in finally so a failed reload does not block later ones.
                IsReloadInProgress.SetValue(false);
            }
        }
    }

    protected override async Task ProcessLogicActivatedAsync()
    {
        // Mode is set before syncing so the stored record shows standby.
        MyInfo.ComponentMode = ComponentClusterMode.Standby;

        await SyncComponentsInfosAndUpdateMyModeAsync().ConfigureAwait(false);

        await componentRunner.StandbyModeActivatedAsync();
    }

    protected override async Task ProcessLogicDeactivatedAsync()
    {
        using (await syncObj.LockAsync().ConfigureAwait(false))
        {
            connectionClient.Disconnect();
        }
    }

    /// <summary>
    /// Steps run in a fixed order because connection repair uses the boss record that the lookup
    /// stores. A step that does not complete ends the tick, and every path returns null.
    /// </summary>
    protected override async Task<int?> ProcessLogicTickInternalAsync()
    {
        bool amIOk = false;
        var completed = await RunAsStepAsync("Check and update self health", async () =>
        {
            amIOk = await CheckAndUpdateSelfHealthStateAsync().ConfigureAwait(false);
        });

        if (!completed)
        {
            return null;
        }

        bool isBossActiveInDb = false;
        completed = await RunAsStepAsync("Check the boss is present", async () =>
        {
            isBossActiveInDb = await CheckBossPresentInDbAsync().ConfigureAwait(false);
        });

        if (!completed)
        {
            return null;
        }

        bool isConnectionOk = false;
        completed = await RunAsStepAsync("Repair connection id required", async () =>
        {
            isConnectionOk = await RepairConnectionIfRequiredAsync().ConfigureAwait(false);
        }).ConfigureAwait(false);

        if (!completed)
        {
            return null;
        }

        // Read once so all decisions in this tick use the same value.
        var isMaintenanceModeActive = IsMaintenanceModeActive;

        // A disabled or invalid instance skips the boss checks and starts no boss fight in this
        // tick.
        if (!amIOk)
        {
            Log.Debug("I am disabled or not valid - there is no sense to check boss state, stop this logic cycle...");
            return null;
        }

        if (bossInfo?.ComponentId == null || !isBossActiveInDb)
        {
            if (!isMaintenanceModeActive)
            {
                Log.Debug("Active boss is not detected => go to 'boss fight' mode");
                FireChangeLogicToBossFight();
            }
            else
            {
                Log.Information("Active boss is not detected, but Maintenance is on, ignoring this");
            }

            return null;
        }

        // A connection that could not be repaired is treated like a lost boss.
        if (!isConnectionOk)
        {
            if (!isMaintenanceModeActive)
            {
                Log.Debug("Connection to the boss is lost => go to 'boss fight' mode");
                FireChangeLogicToBossFight();
            }
            else
            {
                Log.Information("Connection to the boss is lost, but Maintenance is on, ignoring this");
            }
        }
        else
        {
            var isAlive = false;
            // Only an open connection is pinged. A missing or foreign reply leads to a boss fight
            // unless maintenance is on.
            completed = await RunAsStepAsync("Check the boss is alive", async () =>
            {
                isAlive = await CheckBossAliveAsync().ConfigureAwait(false);
            });

            if (!completed)
            {
                return null;
            }

            if (!isAlive)
            {
                if (!isMaintenanceModeActive)
                {
                    Log.Debug("Ping of the boss is failed => go to 'boss fight' mode");
                    FireChangeLogicToBossFight();
                }
                else
                {
                    Log.Information("Ping of the boss is failed, but Maintenance is on, ignoring this");
                }
            }
        }

        return null;
    }
}
