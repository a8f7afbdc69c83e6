/*
 * Collects named timing statistics and logs them periodically. Init creates the shared instance
 * reached through Current. Start launches a stopwatch and a timer that logs each counter's count,
 * average and total milliseconds, then resets it. Code gets a Counter by name from Add and times
 * work with Begin/End or a TimerScope. Both read the stopwatch through Current, so Start must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Dratavo.Comm
{
    public class CommTracer : IDisposable
    {
        public class Counter
        {
            private readonly string _name;
            private int _count;
            private long _time;
            public string Name { get { return _name; } }
            public int Count { get { return _count; } }
            public long TotalTime { get { return _time; } }
            /// <summary>
            /// Integer milliseconds: a total of 25 over a count of 4 gives 6.
            /// </summary>
            public long Average { get { return _count == 0 ? 0 : _time / _count; } }

            public Counter(string name)
            {
                _name = name;
            }

            public void Reset()
            {
                _time = 0;
                _count = 0;
            }

            public TimeSpan Begin()
            {
                return Current.Stopwatch.Elapsed;
            }

            public void End(TimeSpan startTime)
            {
                var endTime = Current.Stopwatch.Elapsed;
                // Truncates to whole milliseconds, so a 0.9 ms span adds 0 to the total but still
                // counts once.
                var delta = (long)(endTime - startTime).TotalMilliseconds;
                // Interlocked updates let several threads end timings on one counter at once.
                Interlocked.Add(ref _time, delta);
                Interlocked.Increment(ref _count);
            }

            public IDisposable Scope()
            {
                return new TimerScope(this);
            }
        }

        public class TimerScope : IDisposable
        {
            private Counter _counter;
            private TimeSpan _startTime;

            public TimerScope(Counter counter)
            {
                _counter = counter;
                // A null counter, which Add returns while stopped, leaves the scope inert.
                if (counter != null)
                    _startTime = counter.Begin();
            }

            public void Dispose()
            {
                if (_counter != null)
                {
                    _counter.End(_startTime);
                    // Clearing the counter makes a repeated Dispose record nothing more.
                    _counter = null;
                }
            }
        }

        private static CommTracer _tracer;
        private readonly Dictionary<string, Counter> _counters;
        private Stopwatch _watch;
        private Timer _timer;

        public static void Init()
        {
            _tracer = new CommTracer();
        }

        public static CommTracer Current { get { return _tracer; } }

        private CommTracer()
        {
            _counters = new Dictionary<string, Counter>();
        }

        public bool Enabled { get { return _timer != null; } }

        public Stopwatch Stopwatch { get { return _watch; } }

        public Counter Add(string name)
        {
            // While stopped this returns null, which callers must handle.
            if (!Enabled)
                return null;

            Counter counter;
            // Shares the lock with the timer callback, so counters aren't added while the log loop
            // enumerates them.
            lock (_counters)
            {
                if (!_counters.TryGetValue(name, out counter))
                {
                    counter = new Counter(name);
                    _counters[name] = counter;
                }
            }
            return counter;
        }

        public void Start(int interval = 0)
        {
            if (Enabled)
                return;

            // Anything under one second, including the default 0, becomes 5000 ms.
            if (interval < 1000)
                interval = 5000;

            _watch = Stopwatch.StartNew();

            // Fires first after one interval and then every interval, so each logged line covers
            // only the span since the previous report.
            _timer = new Timer(o =>
            {
                Log.Event("Perf stats:");
                lock (_counters)
                {
                    foreach (var counter in _counters.Values)
                    {
                        Log.Event(string.Format("Perf stats: {0}: Count: {1}, Average: {2}, Total: {3}", counter.Name, counter.Count, counter.Average, counter.TotalTime));
                        counter.Reset();
                    }
                }
            }, null, interval, interval);
        }

        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                // With the timer nulled, Enabled is false, so Start can run again with a fresh
                // stopwatch while the counters stay registered.
                _timer = null;
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
                Stop();
        }
    }
}
