/*
 * Wraps System.Diagnostics.Metrics instruments behind one tracker. The MetricsTypes flags choose
 * which of a counter, an up-down counter and an observable gauge are created on the parent Meter,
 * each named from the Id plus a suffix. Change passes each delta to every selected instrument. The
 * gauge is a plain long that the Meter reads through a callback, and it is updated with
 * Interlocked so that concurrent writers and the reader always see whole values.
 */
using System.Diagnostics.Metrics;

namespace Dratavo.Connect.Telemetry;

public class SimpleCounterMetric : ICounterMetricTracker
{
    public string Id { get; private set; }

    public SimpleCounterMetric(
        string id,
        Meter parentMeter,
        MetricsTypes typesSet)
    {
        Id = id;
        this.typesSet = typesSet;
        if ((this.typesSet & MetricsTypes.IncrementalCounter) != 0)
        {
            // For example, the Id "CommonMetrics_Foo" produces an instrument named
            // "CommonMetrics_Foo_Counter".
            incrementalCounterMetric = parentMeter.CreateCounter<long>(Id + "_Counter");
        }
        if ((this.typesSet & MetricsTypes.UpDown) != 0)
        {
            upDownMetric = parentMeter.CreateUpDownCounter<long>(Id + "_UpDown");
        }
        if ((this.typesSet & MetricsTypes.Gauge) != 0)
        {
            gaugeMetric = parentMeter.CreateObservableGauge<long>(Id + "_Gauge", ReadGauge);
        }
    }

    public void Increment(IReadOnlyList<KeyValuePair<string, object?>> tags = null)
    {
        Change(1, tags);
    }

    public void Decrement()
    {
        Change(-1);
    }

    public void Change(long delta, IReadOnlyList<KeyValuePair<string, object?>> tags = null)
    {
        // Counter<T> only accepts growth, so zero or negative deltas skip it. For example,
        // Change(-3) with UpDown and IncrementalCounter set lowers only the up-down value.
        if (delta > 0 && (typesSet & MetricsTypes.IncrementalCounter) != 0)
        {
            incrementalCounterMetric.Add(delta, tags?.ToArray() ?? []);
        }
        if ((typesSet & MetricsTypes.UpDown) != 0)
        {
            upDownMetric.Add(delta);
        }
        if ((typesSet & MetricsTypes.Gauge) != 0)
        {
            Interlocked.Add(ref gaugeVal, delta);
        }
    }

    public void SetGauge(long value)
    {
        // Turns an absolute value into a delta against the previous gauge value. Setting 5 and
        // then 8 adds 3 to the counter, while setting 8 and then 2 adds nothing.
        long delta = value - Interlocked.Exchange(ref gaugeVal, value);
        if (delta > 0 && (typesSet & MetricsTypes.IncrementalCounter) != 0)
        {
            incrementalCounterMetric.Add(delta);
        }
    }

    #region privateParts

    private long gaugeVal = 0;
    private long actualDeltaVal = 0;

    private ObservableGauge<long> periodDeltaMetric;
    private ObservableGauge<long> gaugeMetric;

    private Counter<long> incrementalCounterMetric;
    private UpDownCounter<long> upDownMetric;

    MetricsTypes typesSet;

    /// <summary>
    /// Get a snapshot of the gauge value, no reset is done 
    /// </summary>
    private long ReadGauge()
    {
        return Interlocked.Read(ref gaugeVal);
    }

    /// <summary>
    /// Get a snapshot of the delta value, value is also reset 
    /// </summary>
    private long ReadDeltaGauge()
    {
        return Interlocked.Exchange(ref actualDeltaVal, 0);
    }


    #endregion
}
