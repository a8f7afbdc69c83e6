using Dratavo.TelnoNex.PerfMetrics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Represents message queue server's performance metrics.
    /// </summary>
    public sealed class MessageQueueMetrics : PerformanceCounters
    {
        private const string PERF_PROTOCOL = "Dratavo.Comm.Protocol";
        private const string CONNECTIONS = "Total connections";
        private const string NEW_CONNECTIONS = "New connections";
        private const string DROPPED_CONNECTIONS = "Dropped connections";
        private const string THREADS = "Total threads";
        private const string HQUEUE = "H Queue length";
        private const string IQUEUE = "I Queue length";
        private const string MQUEUE = "M Queue length";
        private const string SENT = "Sent messages/second";
        private const string RECEIVED = "Received messages/second";
        private const string PROCESSED = "Processed messages/second";
        private const string AVG_WAITING_TIME = "Average waiting time";
        private const string AVG_PROCESSING_TIME = "Average processing time";
        private const string BASE = " base";
        private const int QUEUE_SIZE = 32;
        private AverageCounter _averageWaitingTimeCounter;
        private AverageCounter _averageProcessingTimeCounter;

        /// <summary>Performance counters index.</summary>
        public enum CounterIndex
        {
            /// <summary>
            /// The values run from 0 in declaration order and index the counter array directly;
            /// MaxCounter equals the number of real counters and is not a counter itself.
            /// </summary>
            Connections = 0,
            NewConnections,
            DroppedConnections,
            Threads,
            HighQueue,
            IntermediateQueue,
            MediumQueue,
            SentMessagesPerSecond,
            ReceivedMessagesPerSecond,
            ProcessedMessagesPerSecond,
            AverageWaitingTime,
            AverageProcessingTime,
            MaxCounter,
        }

        /// <summary>
        /// Total opened connections.
        /// </summary>
        public long Connections
        {
            // When Enabled is false the getters return 0 and the setters do nothing, so callers
            // need no checks of their own.
            get { return Enabled ? _counters[(int)CounterIndex.Connections].RawValue : 0; }
            set { if (Enabled) _counters[(int)CounterIndex.Connections].RawValue = value; }
        }

        /// <summary>
        /// Total active threads.
        /// </summary>
        public long Threads
        {
            get { return Enabled ? _counters[(int)CounterIndex.Threads].RawValue : 0; }
            set { if (Enabled) _counters[(int)CounterIndex.Threads].RawValue = value; }
        }

        /// <summary>
        /// High priority message queue size.
        /// </summary>
        public long HighQueue
        {
            get { return Enabled ? _counters[(int)CounterIndex.HighQueue].RawValue : 0; }
            set { if (Enabled) _counters[(int)CounterIndex.HighQueue].RawValue = value; }
        }

        /// <summary>
        /// Medium priority message queue size.
        /// </summary>
        public long MediumQueue
        {
            get { return Enabled ? _counters[(int)CounterIndex.MediumQueue].RawValue : 0; }
            set { if (Enabled) _counters[(int)CounterIndex.MediumQueue].RawValue = value; }
        }

        /// <summary>
        /// Intermediate priority message queue size.
        /// </summary>
        public long IntermediateQueue
        {
            get { return Enabled ? _counters[(int)CounterIndex.IntermediateQueue].RawValue : 0; }
            set { if (Enabled) _counters[(int)CounterIndex.IntermediateQueue].RawValue = value; }
        }

        /// <summary>
        /// Creates the message queue performance counters.
        /// </summary>
        /// <returns>Always <c>true</c>.</returns>
        public static bool Create()
        {
            return true;
        }

        /// <summary>
        /// Starts all message queue performance metrics.
        /// </summary>
        public override bool Start()
        {
            CategoryName = PERF_PROTOCOL;
            var counters = new[]
            {
                new Tuple<string, PerformanceCounterType, string>(CONNECTIONS, PerformanceCounterType.NumberOfItems32, string.Empty),
                new Tuple<string, PerformanceCounterType, string>(NEW_CONNECTIONS, PerformanceCounterType.CounterDelta32, string.Empty),
                new Tuple<string, PerformanceCounterType, string>(DROPPED_CONNECTIONS, PerformanceCounterType.CounterDelta32, string.Empty),
                new Tuple<string, PerformanceCounterType, string>(THREADS, PerformanceCounterType.NumberOfItems32, string.Empty),
                new Tuple<string, PerformanceCounterType, string>(HQUEUE, PerformanceCounterType.NumberOfItems32, string.Empty),
                new Tuple<string, PerformanceCounterType, string>(IQUEUE, PerformanceCounterType.NumberOfItems32, string.Empty),
                new Tuple<string, PerformanceCounterType, string>(MQUEUE, PerformanceCounterType.NumberOfItems32, string.Empty),
                new Tuple<string, PerformanceCounterType, string>(SENT, PerformanceCounterType.RateOfCountsPerSecond32, string.Empty),
                new Tuple<string, PerformanceCounterType, string>(RECEIVED, PerformanceCounterType.RateOfCountsPerSecond32, string.Empty),
                new Tuple<string, PerformanceCounterType, string>(PROCESSED, PerformanceCounterType.RateOfCountsPerSecond32, string.Empty),
                new Tuple<string, PerformanceCounterType, string>(AVG_WAITING_TIME, PerformanceCounterType.NumberOfItems32, string.Empty),
                new Tuple<string, PerformanceCounterType, string>(AVG_PROCESSING_TIME, PerformanceCounterType.NumberOfItems32, string.Empty),
            };
            // Each average covers at most the last QUEUE_SIZE (32) samples, so a single slow
            // message moves the reported value by roughly 1/32 of its excess.
            _averageWaitingTimeCounter = new AverageCounter(QUEUE_SIZE);
            _averageProcessingTimeCounter = new AverageCounter(QUEUE_SIZE);
            // The tuple array must stay in the same order as CounterIndex, because every property
            // and callback reads _counters by that enum's integer value; inserting a counter in
            // one place only would make writes land on the wrong counter.
            return Start(counters);
        }

        /// <summary>
        /// Stops all message queue performance metrics.
        /// </summary>
        public void Stop()
        {
            // Counters are stopped first, and after the averages are set to null every callback
            // depends on Enabled being false to avoid dereferencing them.
            base.Stop();
            if (_averageWaitingTimeCounter != null)
            {
                _averageWaitingTimeCounter.Reset();
                _averageWaitingTimeCounter = null;
            }
            if (_averageProcessingTimeCounter != null)
            {
                _averageProcessingTimeCounter.Reset();
                _averageProcessingTimeCounter = null;
            }
        }

        /// <summary>Adds connections to the existing count.</summary>
        public void AddConnections(int connections)
        {
            if (Enabled)
            {
                // A negative argument lowers the total first, so Connections always reflects the
                // net count while the new and dropped counters only ever grow.
                _counters[(int)CounterIndex.Connections].IncrementBy(connections);
                // Zero takes the else branch and adds 0 to DroppedConnections, which leaves the
                // count unchanged.
                if (connections > 0)
                {
                    _counters[(int)CounterIndex.NewConnections].IncrementBy(connections);
                }
                else
                {
                    // the counter is always added, so substract if negative.
                    _counters[(int)CounterIndex.DroppedConnections].IncrementBy(-connections);
                }
            }
        }

        /// <summary>Callback method invoked when a message is sent.</summary>
        public void OnMessageSent(Message message)
        {
            if (Enabled)
            {
                _counters[(int)CounterIndex.SentMessagesPerSecond].Increment();
            }
        }

        /// <summary>Callback method invoked when a message is received.</summary>
        public void OnMessageReceived(Message message)
        {
            if (Enabled)
            {
                _counters[(int)CounterIndex.ReceivedMessagesPerSecond].Increment();
            }
        }

        /// <summary>Callback method invoked when the server starts to process a received message.</summary>
        public void OnBeginProcessing(Message message)
        {
            // Internal messages carry no Connection, and skipping them keeps timer traffic out of
            // both the waiting time and the processed rate.
            if (Enabled && message.Connection != null)  // do not measure for internal messages (e.g.: timer).
            {
                // Waiting time is the time from the message's TimeStamp to the start of
                // processing, in whole milliseconds, e.g. a message
                // stamped 250.7 ms earlier adds 250. TimeStamp is assumed to be UTC; a local time
                // would skew every sample by the zone offset.
                var waitingMilliseconds = (long)(DateTime.UtcNow - message.TimeStamp).TotalMilliseconds;
                _averageWaitingTimeCounter.Add(waitingMilliseconds);
                // The counter is NumberOfItems32, so the monitor shows the stored average as it is
                // rather than computing a rate from it.
                _counters[(int)CounterIndex.AverageWaitingTime].RawValue = _averageWaitingTimeCounter.Average;
                // A message counts as processed when processing begins, not when it ends, so
                // messages still running are already included in the rate.
                _counters[(int)CounterIndex.ProcessedMessagesPerSecond].Increment();
            }
        }

        /// <summary>Callback method invoked when the server completes the processing of a msg.</summary>
        public void OnEndProcessing(Message message, long ticks)
        {
            if (Enabled && message.Connection != null)  // do not measure for internal messages (e.g.: timer).
            {
                // The ticks value is stored as given, so its unit must match the waiting time,
                // milliseconds, for the two averages to be comparable.
                _averageProcessingTimeCounter.Add(ticks);
                _counters[(int)CounterIndex.AverageProcessingTime].RawValue = _averageProcessingTimeCounter.Average;
            }
        }

        /// <summary>Returns a string that represents all of the performance counter names and values.</summary>
        public override string ToString()
        {
            var info = "MessageQueueMetrics";
            if (Enabled)
            {
                var sb = new StringBuilder();
                // Names and values are joined in array order as "name":value pairs separated by
                // commas.
                for (var i = 0; i < _counters.Length; ++i)
                {
                    if (i > 0)
                    {
                        sb.Append(",");
                    }
                    // NextValue on a rate counter takes a new sample relative to the previous
                    // read, so calling ToString also affects the interval used by the next read.
                    sb.AppendFormat("\"{0}\":{1}", _counters[i].CounterName, _counters[i].NextValue());
                }
                info = info + ": " + sb.ToString();
            }
            return info;
        }
    }
}
