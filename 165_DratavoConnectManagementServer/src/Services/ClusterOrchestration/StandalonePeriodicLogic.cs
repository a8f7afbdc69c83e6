using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common.Clusterization;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

/// <summary>
/// Cluster logic for a server that runs alone; it can hand over to boss mode while keeping its
/// running components.
/// </summary>
public class StandalonePeriodicLogic : ComponentPeriodicLogicBase
{
    public const string LogicIdValue = "standalone";

    public override string LogicId => LogicIdValue;

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly object syncObj = new();

    private readonly IClusterComponentRunner componentRunner;

    // if we go from 'standalone' to 'boss' because of the connectivity issue, and connectivity is restored, we do not
    // want to stop running schedulers or other tasks, it will go to the boss mode then the boss will take a decision
    // if we want to return to the normal mode or resign and give a role to other standby server instance
    private bool dontSuspendComponent;

    private IBossDbLock dbLock;

    public StandalonePeriodicLogic(ClusterComponentInfo myInfo, IClusterOrchestrationStorage clusterStorage, IClusterComponentRunner componentRunner, IDateTimeProvider dateTimeProvider)
        : base(myInfo, clusterStorage, dateTimeProvider)
    {
        this.componentRunner = componentRunner;
    }

    /// <summary>
    /// Releases the previously held lock before storing the new one, so at most one boss lock is
    /// held here; passing null just releases the current one.
    /// </summary>
    public void UpdateDbLock(IBossDbLock newDbLock)
    {
        lock (syncObj)
        {
            dbLock?.Release();
            dbLock = newDbLock;
        }
    }

    public async Task SwitchToBossModeAsync()
    {
        Log.Debug("SwitchToBossModeAsync is triggered");

        // Set before the switch so the deactivation that follows skips suspending components and
        // clears the flag again.
        dontSuspendComponent = true;

        FireChangeLogicToBossMode(dbLock);
    }

    protected override async Task ProcessLogicActivatedAsync()
    {
        Log.Debug("Trigger BossModeActivatedAsync");

        MyInfo.ComponentMode = ComponentClusterMode.Standalone;

        await SyncComponentsInfosAndUpdateMyModeAsync().ConfigureAwait(false);

        // Standalone reuses the boss activation of the runner, so a standalone server runs the
        // same components as a boss.
        await componentRunner.BossModeActivatedAsync();
    }

    protected override async Task ProcessLogicDeactivatedAsync()
    {
        // A one-shot flag: only the deactivation caused by SwitchToBossModeAsync is skipped.
        if (!dontSuspendComponent)
        {
            Log.Debug("Trigger BossModeDeactivatedAsync");

            await componentRunner.BossModeDeactivatedAsync();
        }
        else
        {
            dontSuspendComponent = false;
        }
    }

    protected override async Task<int?> ProcessLogicTickInternalAsync()
    {
        await SyncComponentsInfosAndUpdateMyModeAsync().ConfigureAwait(false);

        return null;
    }
}
