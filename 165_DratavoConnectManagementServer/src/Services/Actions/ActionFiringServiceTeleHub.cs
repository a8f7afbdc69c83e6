/*
 * Once activated, this telemetry hub owns an ActivitySource named after its hub id and starts
 * internal "UserActionFiring" tracing activities, wrapping each one in a TracingActivity.
 * StartUserActivity relies on OnActivate having created the source first.
 */
using System.Diagnostics;
using Dratavo.Connect.Common.Telemetry;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.Actions;
/// <summary>
/// Telemetry hub for the action firing service.
/// </summary>
public class ActionFiringServiceTeleHub : TelemetryHub
{
    public const string TracingSyncActivityName = "UserActionFiring";
    public const string AffectedDevicesNumberTag = "Devices";
    public const string HubId = "ActionFiringService";
    public override string Id => HubId;

    public override bool TracesSource => true;

    private ActivitySource? activitySource;

    protected override void OnActivate()
    {
        activitySource = new ActivitySource(HubId);
    }

    public ITracingActivity StartUserActivity()
    {
        // CreateActivity returns null when no listener samples this source, so Start is
        // null-conditional and TracingActivity receives the null activity.
        var activity = activitySource.CreateActivity(TracingSyncActivityName, ActivityKind.Internal);
        activity?.Start();
        return new TracingActivity(activity);
    }
}
