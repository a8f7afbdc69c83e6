using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using Dratavo.IoT.NetStandardCommon.Logging;
using Timer = System.Timers.Timer;

namespace Dratavo.IoT.Protocols.Utilities.PACommon.Statistics
{
    /// <summary>
    /// Protocol Adapter statistics service.
    /// 
    /// There are two areas that statistics are tracked in this service - at the time Protocol Adapter is receiving messages from (and sending messages to) the T/E,
    /// and also at time of event processing (or in this case processing of a request for event forwarding, then sending the forwarded event, and finally receiving a response to the forwarded event) by the respective protocol implementation .
    /// 
    /// Examples of data tracked at the communications level:
    /// - Messages received/sent
    /// - Total data received/sent
    /// - T/E disconnections/reconnections
    /// 
    /// Examples of data tracked at the event handling level:
    /// - Requests in progress/timed out
    /// - Time spent sending responses and min/max/average resposne sending times
    /// </summary>
    public class StatisticsService
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// All counters are static and shared process-wide; they are updated only through
        /// Interlocked and reset to zero on each print.
        /// </summary>
        private static long _numMessagesReceived;
        private static long _totalDataReceived;
        private static long _numMessagesSent;
        private static long _totalDataSent;

        private static long _numTeDisconnections;
        private static long _numTeReconnections;

        private static long _numRequestsTimedOut;

        private static long _requestQueueSize; //to avoid Php Adapters skipping processing requests, keep track of the size of queue blocking the thread from quickly removing messages from queue

        /// <summary>
        /// Each entry is one duration in ms, drained completely at every print, so the reported
        /// figures cover only the last interval.
        /// </summary>
        private static ConcurrentStack<double> RequestProcessingTimes { get; } = new ConcurrentStack<double>();

        private static ConcurrentStack<double> ResponseSendingTimes { get; } = new ConcurrentStack<double>();

        /// <summary>
        /// Maps request id to UTC start time; an id that is never ended or timed out stays here and
        /// is counted as in progress.
        /// </summary>
        private static ConcurrentDictionary<uint, DateTime> RequestsInProgress { get; } = new ConcurrentDictionary<uint, DateTime>();

        /// <summary>
        /// Initializes statistics service with a specified interval for how often statistics are printed to log
        /// </summary>
        /// <param name="statisticsPrintingInterval">Interval of how often to print statistics to log</param>
        public static void Initialize(int statisticsPrintingInterval)
        {
            // Initialized is set before the timer exists. Calling this twice creates a second
            // timer, and the first one keeps printing.
            Initialized = true;
            StatisticsPrintingIntervalMs = statisticsPrintingInterval;

            // AutoReset repeats the event every interval. The interval must be positive, or the
            // Timer constructor throws.
            StatisticsPrintingTimer = new Timer(StatisticsPrintingIntervalMs) { AutoReset = true };
            StatisticsPrintingTimer.Elapsed += (_, __) => PrintStatistics();
            StatisticsPrintingTimer.Start();
        }

        private static bool Initialized { get; set; }

        private static int StatisticsPrintingIntervalMs { get; set; }

        private static Timer StatisticsPrintingTimer { get; set; }

        /// <summary>
        /// Call when a T/E message has been received
        /// </summary>
        /// <param name="size">Size of the message in string characters</param>
        public static void OnMessageReceived(int size)
        {
            if (!Initialized)
            {
                return;
            }

            Interlocked.Increment(ref _numMessagesReceived);
            // Size is counted in characters, not bytes.
            Interlocked.Add(ref _totalDataReceived, size);
        }

        /// <summary>
        /// Call when a message has been sent to the T/E
        /// </summary>
        /// <param name="size">Size of the message in string characters</param>
        public static void OnMessageSent(int size)
        {
            if (!Initialized)
            {
                return;
            }

            Interlocked.Increment(ref _numMessagesSent);
            Interlocked.Add(ref _totalDataSent, size);
        }

        /// <summary>
        /// Call when a response message has been sent to the T/E
        /// </summary>
        /// <param name="timeSpentSendingMs">Time in ms spent sending the response</param>
        public static void OnResponseMessageSent(double timeSpentSendingMs)
        {
            if (!Initialized)
            {
                return;
            }

            ResponseSendingTimes.Push(timeSpentSendingMs);
        }

        /// <summary>
        /// Call when a request has started processing in the Php Adapter
        /// </summary>
        /// <param name="requestId">Request ID</param>
        public static void OnRequestProcessingStart(uint requestId)
        {
            if (!Initialized)
            {
                return;
            }

            // A repeated start for the same id overwrites the earlier start time.
            RequestsInProgress[requestId] = DateTime.UtcNow;
        }

        /// <summary>
        /// Call when a request has finished processing in the Php Adapter
        /// </summary>
        /// <param name="requestId">Request ID</param>
        public static void OnRequestProcessingEnd(uint requestId)
        {
            // Protective check in case of multi-threading lag or if request is already stale via timeout
            if (!Initialized || !RequestsInProgress.TryRemove(requestId, out var requestStartTime) || requestStartTime > DateTime.UtcNow)
            {
                return;
            }
            RequestProcessingTimes.Push((DateTime.UtcNow - requestStartTime).TotalMilliseconds);
        }

        /// <summary>
        /// Call when a request has timed out in the Php Adapter
        /// </summary>
        /// <param name="requestId">Request ID</param>
        public static void OnRequestTimeout(uint requestId)
        {
            if (!Initialized)
            {
                return;
            }

            // A timed-out request that is still in progress is recorded in the processing-time
            // stats as well as counted as timed out.
            OnRequestProcessingEnd(requestId); // force removal from RequestsInProgress map
            Interlocked.Increment(ref _numRequestsTimedOut);
        }

        /// <summary>
        /// Call when the transaction engine (TE) connection has been disconnected
        /// </summary>
        public static void OnTransactionEngineDisconnect()
        {
            if (!Initialized)
            {
                return;
            }

            Interlocked.Increment(ref _numTeDisconnections);
        }

        /// <summary>
        /// Call when the transaction engine (TE) connection has been reconnected
        /// </summary>
        public static void OnTransactionEngineReconnect()
        {
            if (!Initialized)
            {
                return;
            }

            Interlocked.Increment(ref _numTeReconnections);
        }

        public static void UpdateRequestQueueSize(int knownSize)
        {
            if (!Initialized)
            {
                return;
            }

            // Overwritten rather than accumulated; the last known size is what gets printed.
            Interlocked.Exchange(ref _requestQueueSize, knownSize);
        }

        private static void PrintStatistics()
        {
            Log.Debug("Processing protocol adapter statistics");

            // Exchange reads and resets each counter in one step, so increments made between two
            // reads fall into the next period instead of being lost.
            var numMsgsReceived = Interlocked.Exchange(ref _numMessagesReceived, 0);
            var totalDataReceived = Interlocked.Exchange(ref _totalDataReceived, 0);
            var numMsgsSent = Interlocked.Exchange(ref _numMessagesSent, 0);
            var totalDataSent = Interlocked.Exchange(ref _totalDataSent, 0);

            var numTeDisconnections = Interlocked.Exchange(ref _numTeDisconnections, 0);
            var numTeReconnections = Interlocked.Exchange(ref _numTeReconnections, 0);

            var numRequestsTimedOut = Interlocked.Exchange(ref _numRequestsTimedOut, 0);

            var numCurrentRequestsInProgress = RequestsInProgress.Count;
            var requestQueueSize = Interlocked.Read(ref _requestQueueSize);
            // Draining the stacks here empties them for the next interval.
            var (numRequestsProcessed, minRequestTime, maxRequestTime, avgRequestTime) = GetMinMaxAverageFromTimes(RequestProcessingTimes);
            var (numResponsesSent, minResponseTime, maxResponseTime, avgResponseTime) = GetMinMaxAverageFromTimes(ResponseSendingTimes);

            var statisticsOutput = new StringBuilder();

            // The start time is taken from the configured interval, not from the actual previous
            // print, so timer drift is not shown.
            statisticsOutput.AppendLine($"Protocol adapter statistics over period {DateTime.Now - TimeSpan.FromMilliseconds(StatisticsPrintingIntervalMs):u} - {DateTime.Now:u}:");

            statisticsOutput.AppendLine($"Messages received (by TE connection): {numMsgsReceived}, total size: {totalDataReceived} characters");
            statisticsOutput.AppendLine($"Messages sent (by TE connection): {numMsgsSent}, total size: {totalDataSent} characters");

            statisticsOutput.AppendLine($"TE disconnections: {numTeDisconnections}, reconnections: {numTeReconnections}");

            statisticsOutput.Append($"Requests processed: {numRequestsProcessed}");
            // Average, min and max are shown only when at least one sample exists, to avoid
            // printing the 0 placeholders.
            if (numRequestsProcessed > 0)
            {
                statisticsOutput.AppendLine($", avg time: {Math.Round(avgRequestTime, 3)}ms, min time: {Math.Round(minRequestTime, 3)}ms, max time: {Math.Round(maxRequestTime, 3)}ms");
            }
            else
            {
                statisticsOutput.AppendLine();
            }

            statisticsOutput.AppendLine($"Requests which timed out: {numRequestsTimedOut}");
            statisticsOutput.AppendLine($"Current requests in progress: {numCurrentRequestsInProgress}");
            statisticsOutput.AppendLine($"Current request queue size: {requestQueueSize}");

            statisticsOutput.Append($"Responses sent: {numResponsesSent}");
            if (numResponsesSent > 0)
            {
                statisticsOutput.AppendLine($", avg time: {Math.Round(avgResponseTime, 3)}ms, min time: {Math.Round(minResponseTime, 3)}ms, max time: {Math.Round(maxResponseTime, 3)}ms");
            }
            else
            {
                statisticsOutput.AppendLine();
            }

            Log.Debug(statisticsOutput.ToString());
        }

        private static (int Count, double Min, double Max, double Average) GetMinMaxAverageFromTimes(ConcurrentStack<double> timeStack)
        {
            if (timeStack.IsEmpty)
            {
                return (0, 0, 0, 0);
            }

            // More items can be pushed after Count is read; they stay on the stack for the next
            // period.
            var arr = new double[timeStack.Count];
            // Can pop fewer than arr.Length if another thread drained the stack, so only numPopped
            // entries are valid.
            var numPopped = timeStack.TryPopRange(arr, 0, arr.Length);
            if (numPopped == 0)
            {
                return (0, 0, 0, 0);
            }

            var timeValues = arr.Take(numPopped);
            var min = double.MaxValue;
            // double.MinValue is the most negative double, so the first sample always replaces it.
            var max = double.MinValue;
            var sum = 0.0;
            foreach (var time in timeValues)
            {
                if (time < min)
                {
                    min = time;
                }

                if (time > max)
                {
                    max = time;
                }

                sum += time;
            }

            // Example: samples 2, 4 and 9 ms give min 2, max 9 and average 15 / 3 = 5 ms.
            var avg = sum / numPopped;

            return (numPopped, min, max, avg);
        }
    }
}
