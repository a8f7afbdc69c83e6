using System;

namespace Dratavo.Connect.Telemetry;

/// <summary>
/// Metric types supported by the system
/// </summary>
[Flags]
public enum MetricsTypes
{
    /// <summary>
    /// Accumulative counter
    /// Telemetry periodically sends the accumulated value as a difference
    /// </summary>
    IncrementalCounter = 1 << 0,

    /// <summary>
    /// Gausge. Telemetry collects only the last sent value.
    /// </summary>
    Gauge = 1 << 1,

    /// <summary>
    /// This type is a combination of IncrementalCounter and Gauge. 
    /// Gauge has to be set only once, the counter can be updated by Change method
    /// </summary>
    UpDown = 1 << 2,

    /// <summary>
    /// Period incremental long type 
    /// This type is may be used only from native telemetry implementation because it requires writing unsigned long to an output buffer
    /// </summary>
    PeriodIncrementalDelta = 1 << 3,

    Counter = 1 << 4,

    StopWatch = 1 << 5
}
