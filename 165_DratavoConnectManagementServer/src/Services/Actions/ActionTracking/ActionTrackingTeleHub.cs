/*
 * Publishes the tracker's metrics under the hub id ActionTracking. Two gauges cover callbacks and
 * request ids under tracking; each is raised on registration and lowered when the tracker removes
 * the entry. A failure counter only grows.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public class ActionTrackingTeleHub: TelemetryHub
{
    public const string HubId = "ActionTracking";

    private ICounterMetricTracker callbacksUnderTracking;
    private ICounterMetricTracker requestIdsUnderTracking;
    private ICounterMetricTracker failures;

    public override string Id => HubId;

    /// <summary>
    /// The trackers are set only here, so activation must come before any other call.
    /// </summary>
    protected override void OnActivate()
    {
        callbacksUnderTracking = BuildSimpleCounterMetric("CallbacksUnderTracking", MetricsTypes.Gauge);
        requestIdsUnderTracking = BuildSimpleCounterMetric("RequestIdsUnderTracking", MetricsTypes.Gauge);
        failures = BuildSimpleCounterMetric("Failures", MetricsTypes.IncrementalCounter);
    }

    public void CallbackRegistered()
    {
        callbacksUnderTracking.Increment();
    }

    public void CallbackProcessed()
    {
        callbacksUnderTracking.Decrement();
    }

    public void RequestIdRegistered()
    {
        requestIdsUnderTracking.Increment();
    }

    public void RequestIdProcessed()
    {
        requestIdsUnderTracking.Decrement();
    }

    public void CountFailure()
    {
        failures.Increment();
    }
}
