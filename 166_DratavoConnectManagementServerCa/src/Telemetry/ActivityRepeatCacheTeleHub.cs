/*
 * Telemetry hub, registered under a fixed id, that reports the highest generated chain id as a
 * gauge and counts events where the repeat limit was reached.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Cache.Telemetry;

public class ActivityRepeatCacheTeleHub : TelemetryHub
{
    public const string HubId = "ActivityRepeatCache";

    private ICounterMetricTracker maxChainIdCounter;
    private ICounterMetricTracker repeatLimitReachedCounter;

    public override string Id => HubId;

    /// <summary>
    /// The trackers are created only here, so both On methods need the hub to be activated first;
    /// before that the fields are null.
    /// </summary>
    protected override void OnActivate()
    {
        maxChainIdCounter = BuildSimpleCounterMetric("MaxChainId", MetricsTypes.Gauge);
        repeatLimitReachedCounter = BuildSimpleCounterMetric("RepeatLimitReached", MetricsTypes.Counter);
    }

    public void OnChainIdGenerated(uint maxChainId)
    {
        maxChainIdCounter.SetGauge(maxChainId);
    }

    public void OnRepeatLimitReached()
    {
        repeatLimitReachedCounter.Increment();
    }
}
