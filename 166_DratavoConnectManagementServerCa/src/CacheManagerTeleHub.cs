/*
 * Telemetry hub registered as CacheManager; activating it creates an activity source of the same
 * name, and StartTracing hands out started internal activities wrapped as TracingActivity.
 */
using Dratavo.Connect.Common.Telemetry;
using Dratavo.Connect.Telemetry;
using System.Diagnostics;

namespace Dratavo.Connect.ManagementServer.Cache;

public class CacheManagerTeleHub : TelemetryHub
{
    public const string DbSyncActivityName = "DbSync";
    public const string TracingItemsSyncedTagName = "SyncedItems";
    public const string HubId = "CacheManager";

    private ActivitySource? activitySource;

    public override string Id => HubId;

    public override bool TracesSource => true;

    protected override void OnActivate() => activitySource = new ActivitySource(HubId);

    public ITracingActivity StartTracing(string name)
    {
        // The source exists only after OnActivate, and CreateActivity returns null when nothing
        // listens; that null is still wrapped.
        var activity = this.activitySource!.CreateActivity(name, ActivityKind.Internal);
        activity?.Start();
        return new TracingActivity(activity);
    }
}
