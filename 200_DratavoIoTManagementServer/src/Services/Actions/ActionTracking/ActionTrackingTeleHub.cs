/*
 * Publishes action-tracking telemetry: two volatile gauges count the callbacks and request ids
 * currently being tracked, and a temporal counter counts failures. The metric fields stay null
 * until OnActivate builds them, so calling any public method before activation would throw.
 */
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;

public class ActionTrackingTeleHub : TelemetryHub
{
    public const string HubId = "ActionTracking";
    public override string Id => HubId;

    #region Our metrics.
    private ICounterMetricTracker callbacksUnderTracking;
    private ICounterMetricTracker requestIdsUnderTracking;
    private ICounterMetricTracker failures;
    #endregion // Our metrics.

    protected override void OnActivate()
    {
        callbacksUnderTracking = BuildSimpleCounterMetric("CallbacksUnderTracking", MetricsTypes.Volatile);
        requestIdsUnderTracking = BuildSimpleCounterMetric("RequestIdsUnderTracking", MetricsTypes.Volatile);

        failures = BuildSimpleCounterMetric("Failures", MetricsTypes.Temporal);
    }

    public void CallbackRegistered()
    {
        callbacksUnderTracking.Increment();
    }

    public void CallbackProcessed()
    {
        // Must be paired with CallbackRegistered; a missed or extra call leaves the gauge off for
        // good.
        callbacksUnderTracking.Decrement();
    }

    public void RequestIdRegistered()
    {
        requestIdsUnderTracking.Increment();
    }

    /// <summary>
    /// Must be paired with RequestIdRegistered for the gauge to return to zero.
    /// </summary>
    public void RequestIdProcessed()
    {
        requestIdsUnderTracking.Decrement();
    }

    public void CountFailure()
    {
        failures.Increment();
    }
}
