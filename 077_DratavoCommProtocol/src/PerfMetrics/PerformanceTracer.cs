using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace Dratavo.TelnoNex.PerfMetrics
{
    /// <summary>
    /// Named timing counters of the process, e.g. the time spent signing messages.
    /// </summary>
    public sealed class PerformanceTracer
    {
        private readonly ConcurrentDictionary<string, Counter> counters = new ConcurrentDictionary<string, Counter>();
        private readonly Stopwatch watch = Stopwatch.StartNew();

        public static PerformanceTracer Current { get; } = new PerformanceTracer();

        /// <summary>
        /// The same name always gives the same counter.
        /// </summary>
        public Counter GetOrAdd(string name)
        {
            return counters.GetOrAdd(name, _ => new Counter(watch));
        }

        public sealed class Counter
        {
            private readonly Stopwatch watch;
            private long count;
            private long totalTicks;

            internal Counter(Stopwatch watch)
            {
                this.watch = watch;
            }

            public long Count => Interlocked.Read(ref count);

            public TimeSpan TotalTime => TimeSpan.FromTicks(Interlocked.Read(ref totalTicks));

            /// <summary>
            /// Current reading of the tracer's clock; pass it to <see cref="AddSample"/> when the
            /// measured work ends.
            /// </summary>
            public TimeSpan CurrentTime => watch.Elapsed;

            /// <summary>
            /// Counts one sample lasting from <paramref name="startTime"/> until now.
            /// </summary>
            public void AddSample(TimeSpan startTime)
            {
                Interlocked.Add(ref totalTicks, (watch.Elapsed - startTime).Ticks);
                Interlocked.Increment(ref count);
            }

            public PerformanceTimer StartTimer()
            {
                return new PerformanceTimer(this);
            }
        }
    }

    /// <summary>
    /// Measures from creation until dispose; a default instance measures nothing.
    /// </summary>
    public struct PerformanceTimer : IDisposable
    {
        private PerformanceTracer.Counter counter;
        private readonly TimeSpan startTime;

        public PerformanceTimer(PerformanceTracer.Counter counter)
        {
            this.counter = counter;
            startTime = counter?.CurrentTime ?? TimeSpan.Zero;
        }

        public void Dispose()
        {
            counter?.AddSample(startTime);
            counter = null;
        }
    }
}
