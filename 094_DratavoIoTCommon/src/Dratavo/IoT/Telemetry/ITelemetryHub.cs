using System;

namespace Dratavo.IoT.Telemetry;

/// <summary>
/// Telemetry Hub interface
/// </summary>
public interface ITelemetryHub : IDisposable
{
    /// <summary>
    /// Hub ID
    /// </summary>
    string Id { get; }
}
