/*
 * A telemetry hub for user action firing: activation creates an ActivitySource named with the hub
 * id, and StartUserActivity then creates, starts and wraps tracing activities from it.
 */
using System.Diagnostics;
using Dratavo.IoT.Common.Telemetry;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Services.Actions;

public class ActionFiringServiceTeleHub : TelemetryHub
{
    public const string TracingSyncActivityName = "UserActionFiring";

    public const string AffectedDevicesNumberTag = "Devices";

    public const string HubId = "ActionFiringService";

    private ActivitySource activitySource;

    public override string Id => HubId;

    /// <inheritdoc />
    public override bool TracesSource => true;

    /// <inheritdoc />
    protected override void OnActivate()
    {
        activitySource = new ActivitySource(HubId);
    }

    public ITracingActivity? StartUserActivity()
    {
        // OnActivate must run first, or activitySource is still null here. CreateActivity returns
        // null when no listener samples this source, so the start is null-conditional and the
        // wrapper may hold null.
        var activity = activitySource.CreateActivity(TracingSyncActivityName, ActivityKind.Internal);
        activity?.Start();
        return new TracingActivity(activity);
    }
}
