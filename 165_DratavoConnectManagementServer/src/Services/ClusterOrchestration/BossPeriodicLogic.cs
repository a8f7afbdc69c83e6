using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

/// <summary>
/// Boss periodic logic.
/// </summary>
[ExcludeFromCodeCoverage]
public class BossPeriodicLogic : ComponentPeriodicLogicBase
{
    public const string LogicIdValue = "boss";

    /// <summary>
    /// Retry schedule for reading boss info: three attempts, with waits of 3, 9 and 27 s after each
    /// failure.
    /// </summary>
    private const int CheckHealthRetriesCount = 3;
    private const int CheckHealthStepBaseSec = 3;
    private const int CheckHealthStepMultiplierSec = 3;

    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <inheritdoc />
    public override string LogicId => BossPeriodicLogic.LogicIdValue;

    /// <summary>
    /// Guards dbLock and ignoreServerBadHealthUntil. It is used both through the Lock/LockAsync
    /// extensions and as a plain C# lock monitor.
    /// </summary>
    private readonly SemaphoreSlim syncObj = new (1, 1);

    private readonly IClusterComponentRunner componentRunner;
    private IBossDbLock? dbLock;
    private ClusterOrchestrationConfiguration config;
    private readonly ClusterOrchestrationServer server;
    private readonly IMessageHandler messageHandler;

    /// <summary>
    /// Set by SwitchToStandaloneModeAsync so that the following deactivation skips
    /// BossModeDeactivatedAsync, because the component keeps running standalone.
    /// </summary>
    private bool dontSuspendComponent;
    private DateTimeOffset? ignoreServerBadHealthUntil;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="myInfo">my info of component.</param>
    /// <param name="clusterStorage">Cluster storage.</param>
    /// <param name="config">Cluster orchestration configuration.</param>
    /// <param name="componentRunner">interface for calls of start/suspend functions of the component itself.</param>
    /// <param name="communicationFabric">interface of rabbit mq abstract wrapper.</param>
    /// <param name="dateTimeProvider">Date/Time provider.</param>
    /// <param name="messageHandler">Message handler.</param>
    public BossPeriodicLogic(ClusterComponentInfo myInfo, IClusterOrchestrationStorage clusterStorage,
        ClusterOrchestrationConfiguration config,
        IClusterComponentRunner componentRunner, IClusterTcpCommunicationFabric communicationFabric,
        IDateTimeProvider dateTimeProvider, IMessageHandler messageHandler)
        : base(myInfo, clusterStorage, dateTimeProvider)
    {
        this.config = config;
        this.componentRunner = componentRunner;
        this.messageHandler = messageHandler;
        this.server = new ClusterOrchestrationServer(communicationFabric, config, myInfo);
    }

    /// <summary>
    /// Send notifying that we are entering into maintenance mode.
    /// </summary>
    /// <param name="periodSec">Maintenance period (in seconds).</param>
    /// <returns></returns>
    public async Task<BroadcastResult> NotifyMaintenanceModeEnabledAsync(int periodSec)
    {
        BossPeriodicLogic.Log.Debug("{NotifyMaintenanceModeEnabledName} is triggered, period = {PeriodSec}", nameof(NotifyMaintenanceModeEnabledAsync), periodSec);
        var result = await this.server.NotifyMaintenanceModeEnabledAsync(periodSec, this.config.MessageResponseTimeoutMSec)
            .ConfigureAwait(false);
        BossPeriodicLogic.Log.Debug("{NotifyMaintenanceModeEnabledName} result: {BroadcastResult}", nameof(NotifyMaintenanceModeEnabledAsync), result);
        return result;
    }

    /// <summary>
    /// Send to notify all instances to start "full" health update procedure for every installed logic.
    /// </summary>
    /// <returns></returns>
    public async Task<BroadcastResult> NotifyHealthCheckStartRequestedAsync()
    {
        BossPeriodicLogic.Log.Debug("NotifyHealthCheckStartRequestedAsync is triggered");
        var result = await this.server.NotifySimpleActivityRequestedAsync(OrchestrationMessageTypeId.HealthCheckStartRequested,
                this.config.MessageResponseTimeoutMSec)
            .ConfigureAwait(false);
        return result;
    }

    public async Task<BroadcastResult> NotifyHealthCheckStatusRequestedAsync()
    {
        BossPeriodicLogic.Log.Debug("NotifyHealthCheckStatusRequestedAsync is triggered");
        var result = await this.server.NotifySimpleActivityRequestedAsync(OrchestrationMessageTypeId.HealthCheckStatusRequested,
                this.config.MessageResponseTimeoutMSec)
            .ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Updates db lock info.
    /// </summary>
    /// <param name="newDbLock">db lock.</param>
    public void UpdateDbLock(IBossDbLock newDbLock)
    {
        // Releases the previously held lock before replacing it, so at most one lock object stays
        // referenced.
        using (this.syncObj.Lock())
        {
            this.dbLock?.Release();
            this.dbLock = newDbLock;
        }
    }

    /// <summary>
    /// Raises ping event.
    /// </summary>
    /// <returns></returns>
    public async Task<BroadcastResult> PingComponentsAsync(IEnumerable<string> componentsIds)
    {
        BossPeriodicLogic.Log.Debug("{PingComponentsName} is triggered, components to ping = {Join}", nameof(PingComponentsAsync), string.Join(", ", componentsIds ?? Array.Empty<string>()));
        var result = await this.server.PingComponentsAsync(componentsIds, this.config.MessageResponseTimeoutMSec)
            .ConfigureAwait(false);
        BossPeriodicLogic.Log.Information("{PingComponentsName} result: {BroadcastResult}", nameof(PingComponentsAsync), result);
        return result;
    }

    /// <summary>
    /// Raises broadcast app setting configs event.
    /// </summary>
    /// <param name="configs">New app setting configs.</param>
    /// <param name="validateOnly">If true then validate new configs without application or updating management server</param>
    /// <param name="acceptWithoutValidation">If true then configs shall be applied without validation</param>
    /// <returns></returns>
    public async Task<BroadcastResult> BroadcastAppSettingConfigsAsync(Dictionary<string, string> configs, 
        bool validateOnly, bool acceptWithoutValidation)
    {
        BossPeriodicLogic.Log.Debug("{BroadcastAppSettingConfigsName} is triggered, configs.Count = {ConfigsCount}, validateOnly = {ValidateOnly}, accept without validation = {AcceptWithoutValidation}",
                nameof(BroadcastAppSettingConfigsAsync), configs.Count, validateOnly, acceptWithoutValidation);
        var result = await this.server.BroadcastAppSettingConfigsAsync(
                this.config.MessageResponseTimeoutMSec, configs, validateOnly, acceptWithoutValidation)
            .ConfigureAwait(false);
        BossPeriodicLogic.Log.Debug("{BroadcastAppSettingConfigsName} result: {BroadcastResult}", nameof(BroadcastAppSettingConfigsAsync), result);
        return result;
    }

    /// <summary>
    /// Switches to standalone mode.
    /// </summary>
    /// <returns></returns>
    public Task SwitchToStandaloneModeAsync()
    {
        BossPeriodicLogic.Log.Debug("PingComponentsAsync is triggered");
        // This flag must be set before the mode change fires, so that deactivation sees it.
        this.dontSuspendComponent = true;
        // The current lock is handed over to standalone mode.
        this.FireChangeLogicToStandaloneMode(this.dbLock);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Checks if a component with the specified id is connected.
    /// </summary>
    /// <param name="clientComponentId">Client component Id.</param>
    /// <returns></returns>
    public bool IsConnected(string clientComponentId)
    {
        return this.server.IsConnected(clientComponentId);
    }

    /// <summary>
    /// Forcefully disconnect a component with the specified id.
    /// </summary>
    /// <param name="clientComponentId">Client component Id.</param>
    /// <returns></returns>
    public bool DisconnectComponent(string clientComponentId)
    {
        return this.server.DisconnectComponent(clientComponentId);
    }

    /// <summary>
    /// Immediate synchronization of clusterization components infos.
    /// </summary>
    public async Task ReSyncComponentsInfosAsync()
    {
        await base.SyncComponentsInfosAndUpdateMyModeAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Restarts cluster orchestration server.
    /// </summary>
    public async Task RestartClusterOrchestrationServerAsync(int? periodSec)
    {
        if (periodSec != null)
        {
            // The server is expected to look unhealthy during the restart. The grace period covers
            // that window, measured from now by periodSec.
            lock (this.syncObj)
                this.ignoreServerBadHealthUntil = this.DateTimeProvider.UtcNow.AddSeconds(periodSec.Value);
        }

        await this.server.StopAsync()
            .ConfigureAwait(false);
        await this.server.StartAsync(this.messageHandler.ProcessOrchestrationMessageAsync)
            .ConfigureAwait(false);
    }

    protected override async Task ProcessLogicActivatedAsync()
    {
        // The server is started only after the component infos are synced, and the component is
        // activated as boss last.
        this.MyInfo.ComponentMode = ComponentClusterMode.Boss; //no other actually, just for information
        await base.SyncComponentsInfosAndUpdateMyModeAsync()
            .ConfigureAwait(false);
        await this.server.StartAsync(this.messageHandler.ProcessOrchestrationMessageAsync)
            .ConfigureAwait(false);

        BossPeriodicLogic.Log.Debug("Trigger BossModeActivatedAsync");
        await this.componentRunner.BossModeActivatedAsync();
    }

    protected override async Task ProcessLogicDeactivatedAsync()
    {
        // The flag is consumed once and reset, so later deactivations suspend the component as
        // usual.
        bool lockHandedOver = this.dontSuspendComponent;
        if (!lockHandedOver)
        {
            BossPeriodicLogic.Log.Debug("Trigger BossModeDeactivatedAsync");
            await this.componentRunner.BossModeDeactivatedAsync();
        }
        else
        {
            this.dontSuspendComponent = false;
        }

        // The lock is released before the server is stopped, which frees the database lock even if
        // stopping fails. A lock handed over to standalone mode is kept held.
        using (await this.syncObj.LockAsync()
            .ConfigureAwait(false))
        {
            if (this.dbLock != null)
            {
                if (!lockHandedOver)
                    this.dbLock.Release();
                this.dbLock = null;
            }
        }

        await this.server.StopAsync()
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected override async Task<int?> ProcessLogicTickInternalAsync()
    {
        // A server health failure ends the boss role unless it falls within the restart grace
        // period.
        if (!this.IsServerHealthOk())
        {
            BossPeriodicLogic.Log.Debug("Something wrong, IsServerHealthOk failed => go to 'boss fight' mode");
            this.FireChangeLogicToBossFight();
            return null;
        }

        bool amIStillBoss = false;
        const string CheckActionName = "Check am i still the boss";
        bool processed = await this.RunAsStepAsync(CheckActionName, async () =>
        {
            bool check = await this.CheckAmIStillBossAsync()
                .ConfigureAwait(false);
            amIStillBoss = check;
        })
        .ConfigureAwait(false);
        // amIStillBoss keeps its initial false value when the step fails, so a failed check also
        // drops to the boss fight.
        if (!amIStillBoss)
        {
            BossPeriodicLogic.Log.Debug("I am not a boss anymore => go to 'boss fight' mode");
            this.FireChangeLogicToBossFight();
            return null;
        }

        // Defensive exit for a step that did not finish but still left amIStillBoss true.
        if (!processed)
            return null;

        var components = await this.SyncComponentsInfosAndUpdateMyModeAsync()
            .ConfigureAwait(false);
        if (!this.IsMyDbInfoCorrect(components))
        {
            this.FireChangeLogicToBossFight();
            return null;
        }

        // alive boss lock is controlled by BossPeriodicLogic
        return null;
    }

    /// <summary>
    /// Checks the health of my cluster orchestration server.
    /// </summary>
    /// <returns></returns>
    protected bool IsServerHealthOk()
    {
        var isOk = this.server.IsServerHealthOk();
        if (!isOk)
        {
            lock (this.syncObj)
            {
                // An unhealthy server is reported as healthy while the grace period set by
                // RestartClusterOrchestrationServerAsync is still running.
                if (this.ignoreServerBadHealthUntil != null && this.ignoreServerBadHealthUntil > this.DateTimeProvider.UtcNow)
                {
                    BossPeriodicLogic.Log.Debug("My server health is not ok, but it is expected untill {IgnoreServerBadHealthUntil}", this.ignoreServerBadHealthUntil);
                    return true;
                }
            }
        }

        return isOk;
    }

    /// <summary>
    /// Checks am I still a boss.
    /// </summary>
    /// <returns></returns>
    protected async Task<bool> CheckAmIStillBossAsync()
    {
        ClusterComponentInfo? bossInfo = null;
        // GetBossInfoAsync supplies hasLock. The boss keeps its role only if the recorded id is
        // this instance's id and the lock is reported as held.
        bool hasLock = false; // here we check only that boss does not change, we should not check db lock when we are a boss
        bool loaded = false;
        Exception? lastException = null;

        int tries = BossPeriodicLogic.CheckHealthRetriesCount;
        int tryStepSec = BossPeriodicLogic.CheckHealthStepBaseSec;
        do
        {
            try
            {
                (bossInfo, hasLock) = await this.ClusterStorage.GetBossInfoAsync()
                    .ConfigureAwait(false);
                loaded = true;
            }
            catch (Exception ex)
            {
                lastException = ex;
                tries--;
                BossPeriodicLogic.Log.Error(ex, "Failed to get boss information, try ({Tries}). Retry after {TryStepSec} sec", BossPeriodicLogic.CheckHealthRetriesCount - tries, tryStepSec);
            }
            if (!loaded)
            {
                // The backoff triples the wait after each failure. After the third failure the
                // loop still waits before exiting.
                await Task.Delay(TimeSpan.FromSeconds(tryStepSec));
                tryStepSec *= BossPeriodicLogic.CheckHealthStepMultiplierSec;
            }
        } while (tries > 0 && !loaded);
        
        if (!loaded)
        {
            // When every retry fails, the last storage error is rethrown to the caller.
            throw lastException!;
        }

        bool idsEqual = bossInfo != null && bossInfo.ComponentId == this.MyInfo.ComponentId;
        var isBossIdentified = idsEqual && hasLock;
        if (!isBossIdentified)
        {
            BossPeriodicLogic.Log.Fatal("The boss status is lost: component ids mismatch = {B}, lock obtained = {HasLock}",
                !idsEqual, hasLock);
        }

        return isBossIdentified;
    }
}
