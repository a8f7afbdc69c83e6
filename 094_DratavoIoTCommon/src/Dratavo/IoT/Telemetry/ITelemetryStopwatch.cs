/*
 * A disposable stopwatch handle that can also be stopped explicitly before it is disposed.
 */
using System;

namespace Dratavo.IoT.Telemetry;

public interface ITelemetryStopwatch : IDisposable
{
    void Stop();
}
