namespace Dratavo.IoT.Telemetry.DataStructures;

/// <summary>
/// How meter and counter results are sampled
/// </summary>
public enum AggregationTemporality
{
    /// <summary>
    /// Unspecified
    /// </summary>
    Unspecified = 0,

    /// <summary>
    /// Delta results are that from the capture last collected :Counter
    /// Counter is a non negative quantity events eg Total number of requests
    /// Meter is an instantaneous reading eg CPU usage
    /// </summary>
    Delta = 1,

    /// <summary>
    /// Cumulative results are that from the process start:Counter
    /// Counter is a non negative quantity events eg Total number of requests
    /// Meter is an instantaneous reading eg CPU usage
    /// </summary>
    Cumulative = 2
}
