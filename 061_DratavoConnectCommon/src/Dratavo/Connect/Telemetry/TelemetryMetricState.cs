/*
 * Public fields, not properties, let Interlocked take these longs by ref.
 */
namespace Dratavo.Connect.Telemetry;

public class TelemetryMetricState
{
    public string MetricId;
    public long Gauge;
    public long IncrementalDelta;
    public long Incremental;
    public long UpDown;
    public MetricsTypes TypesSet;
}
