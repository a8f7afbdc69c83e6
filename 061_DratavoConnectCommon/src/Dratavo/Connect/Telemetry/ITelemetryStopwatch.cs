namespace Dratavo.Connect.Telemetry;

/// <summary>
/// Dispose stops timing if Stop was not called first.
/// </summary>
public interface ITelemetryStopwatch:IDisposable
{
    /// <summary>
    /// Stop the metric earlier then Dispose() is being called
    /// All next Dispose() calls have no effect
    /// </summary>
    public void Stop();
}
