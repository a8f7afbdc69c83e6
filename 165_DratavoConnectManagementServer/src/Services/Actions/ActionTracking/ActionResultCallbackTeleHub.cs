/*
 * Publishes three callback metrics under the hub id ActionResultCallback. One is a gauge that
 * CallbackCreated raises and CallbackDisposed lowers, so it shows the live count only when the
 * calls pair up. The other two are counters for failures and lost callbacks that only grow.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public class ActionResultCallbackTeleHub : TelemetryHub, IActionResultCallbackTeleHub
{
    public const string HubId = "ActionResultCallback";

    private ICounterMetricTracker totalCallbacks;
    private ICounterMetricTracker failures;
    private ICounterMetricTracker lostCallbacks;

    public override string Id => HubId;

    /// <summary>
    /// The trackers are assigned only here, so every other method needs activation to have run
    /// first.
    /// </summary>
    protected override void OnActivate()
    {
        totalCallbacks = BuildSimpleCounterMetric("TotalCallbacks", MetricsTypes.Gauge);
        failures = BuildSimpleCounterMetric("Failures", MetricsTypes.IncrementalCounter);
        lostCallbacks = BuildSimpleCounterMetric("LostCallbacks", MetricsTypes.IncrementalCounter);
    }

    public void CallbackCreated()
    {
        totalCallbacks.Increment();
    }

    public void CallbackDisposed()
    {
        totalCallbacks.Decrement();
    }

    public void CountFailures()
    {
        failures.Increment();
    }
    
    public void LostCallbackDetected()
    {
        lostCallbacks.Increment();
    }
}
