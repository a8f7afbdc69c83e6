using System;

namespace Dratavo.IoT.Telemetry;

/// <summary>
/// Metric types
/// </summary>
[Flags]
public enum MetricsTypes
{
    /// <summary>
    /// PM indicator to count some events
    /// </summary>
    IncrementalCounter = 0x01,
 
    /// <summary>
    /// PM indicator to set some value
    /// </summary>
    Gauge = 0x02,
 
    /// <summary>
    /// Combination of IncrementalCounter and Gauge
    /// </summary>
    UpDown = 0x04,
        
    /// <summary>
    /// PM indicator to count some events but during this specific period
    /// </summary>
    PeriodIncrementalDelta = 0x08
}
