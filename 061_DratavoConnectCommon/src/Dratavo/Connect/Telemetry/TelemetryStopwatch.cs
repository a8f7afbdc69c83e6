using Dratavo.Connect.Common.Telemetry;
using System.Diagnostics;

namespace Dratavo.Connect.Telemetry;

/// <summary>
/// Telemetry stopwatch
/// </summary>
public class TelemetryStopwatch : ITelemetryStopwatch
{
    private Stopwatch stopwatch;
    /// <summary>
    /// The tracker receives the elapsed time once, when the stopwatch is stopped.
    /// </summary>
    private ICounterMetricTracker tracker;

    /// <summary>
    /// Initializes a new instance of the <see cref="TelemetryStopwatch"/> class.
    /// </summary>
    /// <param name="tracker">The tracker.</param>
    public TelemetryStopwatch(ICounterMetricTracker tracker)
    {
        this.tracker = tracker;
        stopwatch = new Stopwatch();
        stopwatch.Start();
    }

    /// <summary>
    /// Disposes the object.
    /// </summary>
    public void Dispose()
    {
        Stop();
    }

    /// <summary>
    /// Stops the metrics.
    /// </summary>
    public void Stop()
    {
        // The null check makes Stop idempotent, so Dispose after an explicit Stop does not record
        // the time twice.
        if (stopwatch != null)
        {
            // Elapsed milliseconds are truncated to a whole number, e.g. 12.9 ms is reported as
            // 12.
            tracker.Change(stopwatch.ElapsedMilliseconds);
            stopwatch = null;
        }
    }
}
