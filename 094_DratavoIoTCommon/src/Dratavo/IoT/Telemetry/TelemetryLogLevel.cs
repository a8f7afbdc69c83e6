namespace Dratavo.IoT.Telemetry;

/// <summary>
/// List of possible log levels for a telemetry service
/// </summary>
public enum TelemetryLogLevel
{
    /// <summary>
    /// Debug level
    /// </summary>
    Debug = 0,

    /// <summary>
    /// Information level
    /// </summary>
    Info = 1,

    /// <summary>
    /// Warning level
    /// </summary>
    Warn = 2,

    /// <summary>
    /// Error level
    /// </summary>
    Error = 3,

    /// <summary>
    /// Fatal level
    /// </summary>
    Fatal = 4
}
