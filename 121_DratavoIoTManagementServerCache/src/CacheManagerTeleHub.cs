using System.Diagnostics;
using Dratavo.IoT.Common.Telemetry;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Cache;

/// <summary>
/// <see cref="TelemetryHub" /> implementation for Cache Manager.
/// </summary>
public class CacheManagerTeleHub : TelemetryHub
{
    /// <summary>
    /// Unique id of the <see cref="CacheManagerTeleHub" />.
    /// </summary>
    public const string HubId = "CacheManager";

    /// <summary>
    /// Name of the activity representing the database synchronization process.
    /// </summary>
    public const string DbSyncActivityName = "DbSync";

    /// <summary>
    /// Name of the tags that is used to count number of items synchronized in a single database synchronization process.
    /// </summary>
    public const string TracingItemsSyncedTagName = "SyncedItems";

    /// <summary>
    /// Stays null until OnActivate runs; StartTracing depends on activation having happened first.
    /// </summary>
    private ActivitySource activitySource;

    /// <inheritdoc />
    public override string Id => HubId;

    /// <inheritdoc />
    public override bool TracesSource => true;

    /// <inheritdoc />
    protected override void OnActivate() => activitySource = new ActivitySource(HubId);

    /// <summary>
    /// Creates and starts a tracing activity with the given name.
    /// </summary>
    public ITracingActivity StartTracing(string name)
    {
        // CreateActivity gives null when no listener samples this source, so starting is guarded.
        var activity = activitySource.CreateActivity(name, ActivityKind.Internal);
        activity?.Start();

        // The wrapper is returned even around a null activity, so callers never check for null
        // themselves.
        return new TracingActivity(activity);
    }
}
