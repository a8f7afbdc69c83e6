namespace Dratavo.Connect.Telemetry;

/// <summary>
/// Hub types need a parameterless constructor because registration creates them through new().
/// </summary>
public interface ITelemetryHubRegistrator
{
    /// <summary>
    /// Add your custom hub to telemetry
    /// For Core telemetry hub - use DI registration.
    /// Call this method before RegisterServices() method only
    /// </summary>
    void RegisterTelemetryHub<T>() where T : TelemetryHub, new();
}
