/*
 * Pairs a queued value with the stopwatch that times its wait; the stopwatch is null when there is
 * no hub.
 */
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.Common.MultiTaskBufferization
{
    internal class MultiTaskBufferItem<TData>
    {
        public TData Data { get; set; }
        public ITelemetryStopwatch Stopwatch { get; set; }
    }
}
