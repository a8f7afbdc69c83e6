namespace Dratavo.Connect.Telemetry;

/// <summary>
/// Advanced telemetry service features
/// </summary>
public interface ITelemetryService
{
    /// <summary>
    /// Search metrics by class (type)
    /// </summary>
    public T GetTelemetryHub<T>(string id) where T :ITelemetryHub;
}
