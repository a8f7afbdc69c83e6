namespace Dratavo.Connect.Telemetry.DataStructures;

/// <summary>
/// Values mirror the aggregation temporality of OpenTelemetry; Unspecified is zero, so an unset
/// field reads as that.
/// </summary>
public enum AggregationTemporality
{
    /// <summary>
    /// UNSPECIFIED is the default AggregationTemporality, it MUST not be used.
    /// </summary>
    Unspecified = 0,

    /// <summary>
    /// DELTA is an AggregationTemporality for a metric aggregator which reports
    /// changes since last report time.
    /// </summary>
    Delta = 1,

    /// <summary>
    /// CUMULATIVE is an AggregationTemporality for a metric aggregator which
    /// reports changes since a fixed start time.
    /// </summary>
    Cumulative = 2
}
