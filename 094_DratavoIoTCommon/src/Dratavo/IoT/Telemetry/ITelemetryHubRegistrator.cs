namespace Dratavo.IoT.Telemetry;

/// <summary>
/// Telemetry service
/// </summary>
public interface ITelemetryHubRegistrator
{
    /// <summary>
    /// Registers new telemetry hub for service
    /// </summary>
    void RegisterTelemetryHub<T>() where T : TelemetryHub, new();
}
