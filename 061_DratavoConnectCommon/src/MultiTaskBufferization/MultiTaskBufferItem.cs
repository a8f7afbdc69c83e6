/*
 * Pairs a buffered value with the stopwatch that times its wait in the queue.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Common.MultiTaskBufferization
{
    internal class MultiTaskBufferItem<TData>
    {
        public TData Data { get; set; }

        public ITelemetryStopwatch Stopwatch { get; set; }
    }
}
