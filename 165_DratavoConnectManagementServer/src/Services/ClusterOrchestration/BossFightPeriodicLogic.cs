/*
 * Runs one election step per tick to decide whether this management server instance moves to
 * standby, standalone or boss mode. Each tick syncs component records and reads the recorded boss
 * and its lock state from cluster storage. It drops to standby on storage errors, a disabled or
 * invalid own record, another locked boss, or active maintenance. Otherwise it tries to take the
 * lock through storage, but a freshly activated instance first waits DelayForPreviousBossSec, and
 * a non-preferred instance waits DelayForPreferredPrioritySec longer. Both delays are measured
 * from the activation time stored by ProcessLogicActivatedAsync.
 */
using System.Reflection;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

/// <summary>
/// Boss fight periodic logic.
/// </summary>
public class BossFightPeriodicLogic(
    ClusterComponentInfo myInfo,
    IClusterOrchestrationStorage clusterStorage,
    ClusterOrchestrationConfiguration config,
    IDateTimeProvider dateTimeProvider) : ComponentPeriodicLogicBase(myInfo, clusterStorage, dateTimeProvider)
{
    public const string LogicIdValue = "bossFight";
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    private readonly ClusterOrchestrationConfiguration config = config;
    private DateTimeOffset startTime;

    /// <inheritdoc />
    public override string LogicId => BossFightPeriodicLogic.LogicIdValue;

    /// <inheritdoc />
    protected override Task ProcessLogicActivatedAsync()
    {
        // Starts the handicap clock: the delays below are measured from this moment, so every
        // re-activation restarts them.
        this.startTime = DateTimeProvider.UtcNow;
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    protected override async Task<int?> ProcessLogicTickInternalAsync()
    {
        // Every path of the tick returns this same period, so the next tick is scheduled after
        // BossFightTickPeriodMSec whatever mode was chosen.
        var desiredDelay = (int?)this.config.BossFightTickPeriodMSec;
        List<ClusterComponentInfo> allComponents;
        ClusterComponentInfo? bossInfo;
        bool isBossLocked;
        try
        {
            // Only these two storage reads are guarded; an exception from either one sends the
            // instance to standby instead of failing the tick.
            allComponents = await this.SyncComponentsInfosAndUpdateMyModeAsync()
                .ConfigureAwait(false);
            (bossInfo, isBossLocked) = await this.ClusterStorage.GetBossInfoAsync()
                .ConfigureAwait(false);
            BossFightPeriodicLogic.Log.Debug(bossInfo != null ? $"Actual boss info: {bossInfo}" : "Actual boss info is empty");
        }
        catch (Exception ex)
        {
            BossFightPeriodicLogic.Log.Error(ex, "Database access problem =>  go to 'standby' mode");
            this.FireChangeLogicToStandbyMode();
            return desiredDelay;
        }

        // A missing own record is treated the same as a disabled one, and the logged reason then
        // falls back to the enum default.
        var myInfoInDb = allComponents.FirstOrDefault(x => x.ComponentId == this.MyInfo.ComponentId);
        if (myInfoInDb == null || myInfoInDb.Disabled)
        {
            BossFightPeriodicLogic.Log.Warning("I am disabled with reason: {MyInfoClustersDisabledReasons} =>  go to 'standby' mode",
                myInfoInDb?.ClustersDisabledReasons ?? default);
            this.FireChangeLogicToStandbyMode();
            return desiredDelay;
        }

        if (!this.IsMyDbInfoCorrect(allComponents))
        {
            BossFightPeriodicLogic.Log.Warning("I am not valid =>  go to 'standby' mode");
            this.FireChangeLogicToStandbyMode();
            return desiredDelay;
        }

        if (bossInfo != null)
        {
            // if db contains an active boss and this boss is not me, let's be afraid
            if (isBossLocked && bossInfo.ComponentId != this.MyInfo.ComponentId)
            {
                BossFightPeriodicLogic.Log.Debug("An active different boss is already present =>  go to 'standby' mode");
                this.FireChangeLogicToStandbyMode();
                return desiredDelay;
            }
        }

        IBossDbLock? dbLock;
        // Tries for the lock at once when nobody holds it: either no boss is recorded, or the
        // recorded unlocked boss is this instance. An unlocked boss that is a different instance
        // skips this branch and goes through the handicap waits below.
        if ((bossInfo == null && !isBossLocked) ||
            (bossInfo != null && !isBossLocked && bossInfo.ComponentId == this.MyInfo.ComponentId))
        {
            // nobody is boss now (or I was a boss, but there were problems and another active instance is not boss now?, let's attempt to boss)
            dbLock = await this.ClusterStorage.TrySetLockAsync(this.MyInfo)
                .ConfigureAwait(false);
            // When storage returns null, no mode change happens here and the tick continues to the
            // maintenance and handicap checks.
            if (dbLock != null) // null if DB is not responsible or from DB
            {
                if (dbLock.Locked)
                {
                    // The synced component list holds only this instance, so the held lock is
                    // handed to standalone mode instead of boss mode.
                    if (allComponents.Count == 1)
                    {
                        BossFightPeriodicLogic.Log.Debug("There is no other instances in db other than me + db lock is set by me => go to 'standalone' mode");
                        this.FireChangeLogicToStandaloneMode(dbLock);
                    }
                    else
                    {
                        BossFightPeriodicLogic.Log.Debug("I was a boss and db lock is successfully set by me => go to 'boss' mode");
                        this.FireChangeLogicToBossMode(dbLock);
                    }
                }
                else
                {
                    BossFightPeriodicLogic.Log.Information("Attention: there where no other records in db or i was a boss, but db lock failed => go to 'standby' mode");
                    this.FireChangeLogicToStandbyMode();
                }

                return desiredDelay;
            }
        }

        DateTimeOffset? maintenanceFinish = null;
        if (this.IsMaintenanceModeActive(maintenanceFinish, bossInfo))
        {
            BossFightPeriodicLogic.Log.Warning("Maintenance mode is active up to {BossInfoMaintenanceFinishTime} =>  go to 'standby' mode", bossInfo?.MaintenanceFinishTime ?? default(DateTime));
            this.FireChangeLogicToStandbyMode();
            return desiredDelay;
        }

        // else another instance may still be the boss in db -> let's wait a bit in case boss is shutting down
        double startDelay = (this.DateTimeProvider.UtcNow - this.startTime).TotalSeconds;
        // Example: with DelayForPreviousBossSec = 10 and activation 4 s ago, the tick only waits;
        // from 10 s on, the instance may go on to the next check.
        if (startDelay < this.config.DelayForPreviousBossSec)
        {
            BossFightPeriodicLogic.Log.Debug("A previous boss handicap, time since the boss fight started = {StartDelay} sec, handicap value = {ConfigDelayForPreviousBossSec} sec", 
                startDelay, this.config.DelayForPreviousBossSec);
            return desiredDelay;
        }

        bool preferred = await this.CheckAmIPreferredNextInstanceAsync()
            .ConfigureAwait(false);
        // Example: with DelayForPreviousBossSec = 10 and DelayForPreferredPrioritySec = 5, the
        // preferred instance tries for the lock from 10 s and any other instance only from 15 s,
        // which gives the preferred one a head start.
        if (!preferred && startDelay < this.config.DelayForPreferredPrioritySec + this.config.DelayForPreviousBossSec)
        {
            BossFightPeriodicLogic.Log.Debug("A preferred instance handicap, time since the boss fight started = {StartDelay} sec, handicap value (without other handicaps) = {ConfigDelayForPreferredPrioritySec} sec",
                startDelay, this.config.DelayForPreferredPrioritySec);
            return desiredDelay;
        }

        // Second lock attempt, made after the waits; both a null result and a lock that was not
        // obtained lead to standby below.
        dbLock = await this.ClusterStorage.TrySetLockAsync(this.MyInfo)
            .ConfigureAwait(false);
        if (dbLock != null && dbLock.Locked)
        {
            BossFightPeriodicLogic.Log.Debug("I am the winner => go to 'boss' mode, time since the boss fight started = {StartDelay} sec", startDelay);
            this.FireChangeLogicToBossMode(dbLock);
            return desiredDelay;
        }

        BossFightPeriodicLogic.Log.Debug("I am a looser => go to 'standby' mode, time since the boss fight started = {StartDelay} sec", startDelay);
        this.FireChangeLogicToStandbyMode();
        return desiredDelay;
    }

    /// <summary>
    /// Checks am I the most correct to become to boss from manual settings
    /// </summary>
    /// <returns></returns>
    protected async Task<bool> CheckAmIPreferredNextInstanceAsync()
    {
        // Compares ids only. When storage reports no preferable management server, the result is
        // false and this instance waits the full preferred-priority delay.
        var preferable = await this.ClusterStorage.GetPreferableComponentAsync(ComponentType.ManagementServer)
            .ConfigureAwait(false);
        return preferable?.ComponentId == this.MyInfo.ComponentId;
    }
}
