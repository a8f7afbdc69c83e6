namespace Dratavo.Connect.Telemetry;
#nullable enable

/// <summary>
/// Receives messages from the internal TelemetryService and makes the telemetry available.
/// If your metrics object is instantiatable for every thread:
/// 1) create it static instance
/// 2) add this metrics object on any Message initialization (see MessageTypes.ResourceTypes as a sample) 
/// </summary>
public interface ITelemetryHub : IDisposable
{
    /// <summary>
    /// Telemetry partition ID. Could be empty, then the Telemetry stores data for this hub separatly from partitioned metrics. 
    /// </summary>
    string Id { get; }
}
