namespace Dratavo.Connect.Telemetry;

/// <summary>
/// This enum are aligned with Serilog. Do not modify it.
/// </summary>
public enum TelemetryLogLevel
{
    /// <summary>
    /// Order matches Serilog levels, which pass by position here.
    /// </summary>
    Debug,
    Info,
    Warn,
    Error,
    Fatal
}
