/*
 * Applies the same flag rules as SimpleCounterMetric, but adds the values into an in-memory
 * TelemetryMetricState instead of Meter instruments. TelemetryHub creates these trackers in test
 * mode so that the totals can be read back through State.
 */
namespace Dratavo.Connect.Telemetry;

public class SimpleCounterMetricDummy : ICounterMetricTracker
{
    private TelemetryMetricState state;

    public string Id { get; private set; }

    /// <summary>
    /// Each read builds a new object, so later changes don't alter it. Each field is read
    /// separately, so the values may come from slightly different moments.
    /// </summary>
    public TelemetryMetricState State => new TelemetryMetricState()
    {
        MetricId = state.MetricId,
        TypesSet = state.TypesSet,
        Incremental = Interlocked.Read(ref state.Incremental),
        IncrementalDelta = Interlocked.Read(ref state.IncrementalDelta),
        UpDown = Interlocked.Read(ref state.UpDown),
        Gauge = Interlocked.Read(ref state.Gauge),
    };

    public SimpleCounterMetricDummy(
        string id,
        MetricsTypes typesSet)
    {
        Id = id;
        state = new TelemetryMetricState()
        {
            MetricId = Id
        };
        state.TypesSet = typesSet;
    }

    public void Increment(IReadOnlyList<KeyValuePair<string, object?>> tags = null)
    {
        // Tags are not passed on; only the totals are kept.
        Change(1);
    }

    public void Decrement()
    {
        Change(-1);
    }

    public void Change(long delta, IReadOnlyList<KeyValuePair<string, object?>> tags = null)
    {
        if (delta > 0 && (state.TypesSet & MetricsTypes.IncrementalCounter) != 0)
        {
            Interlocked.Add(ref state.Incremental, delta);
        }
        if ((state.TypesSet & MetricsTypes.UpDown) != 0)
        {
            Interlocked.Add(ref state.UpDown, delta);
        }
        if ((state.TypesSet & MetricsTypes.Gauge) != 0)
        {
            Interlocked.Add(ref state.Gauge, delta);
        }
    }

    public void SetGauge(long value)
    {
        // Same arithmetic as SimpleCounterMetric.SetGauge: Gauge is overwritten, and only a rise
        // is added to Incremental.
        long delta = value - Interlocked.Exchange(ref state.Gauge, value);
        if (delta > 0 && (state.TypesSet & MetricsTypes.IncrementalCounter) != 0)
        {
            Interlocked.Add(ref state.Incremental, delta);
        }
    }
}
