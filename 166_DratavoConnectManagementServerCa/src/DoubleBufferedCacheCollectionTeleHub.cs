/*
 * Groups the double-buffered cache's metrics into one telemetry hub: a gauge for the item count
 * and counters for flush time, switches and failures. The trackers are created in OnActivate, and
 * every method dereferences them with !, so a call made before activation throws a
 * NullReferenceException.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Cache;

public class DoubleBufferedCacheCollectionTeleHub : TelemetryHub
{
    public const string HubId = "DoubleBufferedCache";

    private ICounterMetricTracker? length;
    private ICounterMetricTracker? flushSyncTimeMs;
    private ICounterMetricTracker? flushesCount;
    private ICounterMetricTracker? switchesCount;
    private ICounterMetricTracker? failures;

    public override string Id => HubId;

    protected override void OnActivate()
    {
        length = BuildSimpleCounterMetric("CommonLength", MetricsTypes.Gauge);
        flushSyncTimeMs = BuildSimpleCounterMetric("CommonFlushTimeMs", MetricsTypes.StopWatch);
        flushesCount = BuildSimpleCounterMetric("CommonFlushes", MetricsTypes.StopWatch);
        switchesCount = BuildSimpleCounterMetric("CommonSwitches", MetricsTypes.StopWatch);
        failures = BuildSimpleCounterMetric("CommonFailures", MetricsTypes.StopWatch);
    }

    public void ItemAdded()
    {
        length!.Increment();
    }

    public void ChangeItemsCount(long count)
    {
        length!.Change(count);
    }

    /// <summary>
    /// Moves the gauge down by count, so a flush of 500 items changes it by -500.
    /// </summary>
    public void ItemRemoved(long count)
    {
        length!.Change(-1 * count);
    }

    public void CountSwitches()
    {
        switchesCount!.Increment();
    }

    public void CountFailures()
    {
        failures!.Increment();
    }

    /// <summary>
    /// Returns a stopwatch on the flush-time metric; the caller disposes it, as FlushAsync does
    /// with using.
    /// </summary>
    public ITelemetryStopwatch StartDbSync()
    {
        return new TelemetryStopwatch(flushSyncTimeMs!);
    }
}
