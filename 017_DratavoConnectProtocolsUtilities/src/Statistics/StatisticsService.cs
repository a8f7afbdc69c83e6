/*
 * Collects process-wide message, timing and connection counts in static state and logs a summary
 * on a timer. Every On... and Update method does nothing until Initialize has run. Counters use
 * Interlocked and timing samples go onto concurrent stacks, so any thread can report.
 * PrintStatistics swaps counters to zero and drains the stacks, so each summary covers only the
 * time since the previous one. Requests in progress and queue size are read without resetting,
 * giving a snapshot at print time.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Utilities.PACommon.Statistics;

public class StatisticsService
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Per-interval counters, reset to zero each time PrintStatistics runs.
    /// </summary>
    private static long _numMessagesReceived;
    private static long _totalDataReceived;

    private static long _numMessagesSent;
    private static long _totalDataSent;

    /// <summary>
    /// Samples in milliseconds, drained by GetMinMaxAverageFromTimes at each print.
    /// </summary>
    private static ConcurrentStack<double> RequestProcessingTimes { get; } = new();
    private static ConcurrentStack<double> ResponseSendingTimes { get; } = new();

    private static long _numTeDisconnections;
    private static long _numTeReconnections;

    /// <summary>
    /// Maps request id to its UTC start time. An entry stays until its end or timeout is reported,
    /// so it counts as in progress across intervals.
    /// </summary>
    private static ConcurrentDictionary<uint, DateTime> RequestsInProgress { get; } = new();

    private static long _numRequestsTimedOut;

    /// <summary>
    /// Holds the last reported size; each update overwrites it rather than adding to it.
    /// </summary>
    private static long _requestQueueSize;

    /// <summary>
    /// Initializes statistics service.
    /// </summary>
    /// <param name="statisticsPrintingInterval">Positive value indicates interval in ms for statistics printing. Non-positive value disables statistics printing.</param>
    public static void Initialize(int statisticsPrintingInterval)
    {
        // Set before the interval check, so collection is enabled even when printing is disabled;
        // with no timer, nothing resets the counters.
        Initialized = true;

        StatisticsPrintingIntervalMs = statisticsPrintingInterval;
        if (StatisticsPrintingIntervalMs <= 0)
        {
            return;
        }

        // AutoReset makes Elapsed fire every interval, e.g. 60000 gives one summary per minute;
        // the handler runs on a thread-pool thread.
        StatisticsPrintingTimer = new System.Timers.Timer(StatisticsPrintingIntervalMs);
        StatisticsPrintingTimer.AutoReset = true;
        StatisticsPrintingTimer.Elapsed += (_, _) => PrintStatistics();
        StatisticsPrintingTimer.Start();
    }

    private static bool Initialized { get; set; }

    private static int StatisticsPrintingIntervalMs { get; set; }

    private static System.Timers.Timer? StatisticsPrintingTimer { get; set; }

    public static void OnMessageReceived(int size)
    {
        if (!Initialized)
        {
            return;
        }

        Interlocked.Increment(ref _numMessagesReceived);
        Interlocked.Add(ref _totalDataReceived, size);
    }

    public static void OnMessageSent(long size)
    {
        if (!Initialized)
        {
            return;
        }

        Interlocked.Increment(ref _numMessagesSent);
        Interlocked.Add(ref _totalDataSent, size);
    }

    public static void OnResponseMessageSent(double timeSpentSendingMs)
    {
        if (!Initialized)
        {
            return;
        }

        ResponseSendingTimes.Push(timeSpentSendingMs);
    }

    public static void OnRequestProcessingStart(uint requestId)
    {
        if (!Initialized)
        {
            return;
        }

        // Indexer assignment overwrites the start time if the same id starts again.
        RequestsInProgress[requestId] = DateTime.UtcNow;
    }

    public static void OnRequestProcessingEnd(uint requestId)
    {
        // An end with no recorded start, or whose start lies after now, is dropped without a
        // sample. TryRemove also makes a second end for the same id a no-op.
        if (!Initialized || !RequestsInProgress.TryRemove(requestId, out var startTime) || startTime > DateTime.UtcNow)
        {
            return;
        }

        // Example: start 10:00:00.000 and end 10:00:00.250 push 250.
        var requestProcessingTime = DateTime.UtcNow - startTime;
        RequestProcessingTimes.Push(requestProcessingTime.TotalMilliseconds);
    }

    /// <summary>
    /// Triggers OnRequestProcessingEnd and increments OnRequestTimeout counter
    /// </summary>
    public static void OnRequestTimeout(uint requestId)
    {
        if (!Initialized)
        {
            return;
        }

        // A timed-out request whose start was recorded is also pushed as a processing sample, with
        // the time up to the timeout.
        OnRequestProcessingEnd(requestId);
        Interlocked.Increment(ref _numRequestsTimedOut);
    }

    public static void OnTransactionEngineDisconnect()
    {
        if (!Initialized)
        {
            return;
        }

        Interlocked.Increment(ref _numTeDisconnections);
    }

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

        // Exchange stores the value atomically, so readers see the size from the latest call.
        Interlocked.Exchange(ref _requestQueueSize, knownSize);
    }

    private static void PrintStatistics()
    {
        Log.Debug("Processing protocol adapter statistics");

        // Exchange reads and zeroes in one step, so an increment landing between read and reset is
        // not lost.
        var numMessagesReceived = Interlocked.Exchange(ref _numMessagesReceived, 0);
        var totalDataReceived = Interlocked.Exchange(ref _totalDataReceived, 0);

        var numMessagesSent = Interlocked.Exchange(ref _numMessagesSent, 0);
        var totalDataSent = Interlocked.Exchange(ref _totalDataSent, 0);

        var numTeDisconnections = Interlocked.Exchange(ref _numTeDisconnections, 0);
        var numTeReconnections = Interlocked.Exchange(ref _numTeReconnections, 0);

        var numRequestsTimedOut = Interlocked.Exchange(ref _numRequestsTimedOut, 0);
        // Not reset: counts requests still open at print time.
        var numCurrentRequestsInProgress = RequestsInProgress.Count;

        var requestQueueSize = Interlocked.Read(ref _requestQueueSize);

        var (numRequestTimings, minRequestTime, maxRequestTime, avgRequestTime) = GetMinMaxAverageFromTimes(RequestProcessingTimes);
        var (numReponseTimings, minResponseTime, maxResponseTime, avgResponseTime) = GetMinMaxAverageFromTimes(ResponseSendingTimes);

        var statsMsgBuilder = new StringBuilder();
        // The period start is now minus the interval, not the time of the previous print.
        statsMsgBuilder.AppendLine($"Protocol adapter statistics over period {DateTime.Now - TimeSpan.FromMilliseconds(StatisticsPrintingIntervalMs):u} - {DateTime.Now:u}:");
        statsMsgBuilder.AppendLine($"Messages received (by TE connection): {numMessagesReceived}, total size: {totalDataReceived} bytes");
        statsMsgBuilder.AppendLine($"Messages sent (by TE connection): {numMessagesSent}, total size: {totalDataSent} characters");
        statsMsgBuilder.AppendLine($"TE disconnections: {numTeDisconnections}, reconnections: {numTeReconnections}");
        // The processed count is the number of timing samples, so it includes timed-out requests.
        statsMsgBuilder.Append($"Requests processed: {numRequestTimings}");
        if (numRequestTimings > 0)
        {
            statsMsgBuilder.AppendLine($", avg time: {Math.Round(avgRequestTime, 3)}ms, min time: {Math.Round(minRequestTime, 3)}ms, max time: {Math.Round(maxRequestTime, 3)}ms");
        }
        else
        {
            statsMsgBuilder.AppendLine();
        }
        statsMsgBuilder.AppendLine($"Requests which timed out: {numRequestsTimedOut}");
        statsMsgBuilder.AppendLine($"Current requests in progress: {numCurrentRequestsInProgress}");
        statsMsgBuilder.AppendLine($"Current request queue size: {requestQueueSize}");
        statsMsgBuilder.Append($"Responses sent: {numReponseTimings}");
        if (numReponseTimings > 0)
        {
            statsMsgBuilder.AppendLine($", avg time: {Math.Round(avgResponseTime, 3)}ms, min time: {Math.Round(minResponseTime, 3)}ms, max time: {Math.Round(maxResponseTime, 3)}ms");
        }
        else
        {
            statsMsgBuilder.AppendLine();
        }

        Log.Debug(statsMsgBuilder.ToString());
    }


    private static (int, double, double, double) GetMinMaxAverageFromTimes(ConcurrentStack<double> timeStack)
    {
        // Returns early without allocating a buffer when no samples were pushed.
        if (timeStack.IsEmpty)
        {
            return (0, 0, 0, 0);
        }

        // The buffer is sized from Count at this moment; samples pushed afterwards stay for the
        // next summary. TryPopRange returns how many slots it filled.
        var timesBuf = new double[timeStack.Count];
        var numTimings = timeStack.TryPopRange(timesBuf);

        if (numTimings == 0)
        {
            return (0, 0, 0, 0);
        }

        // Only the filled part of the buffer is used, in case fewer items were popped than the
        // buffer holds.
        var times = timesBuf.Take(numTimings);

        // These start values let the first sample set both min and max. Example: samples 2, 4 and
        // 9 give (3, 2, 9, 5).
        var minTime = double.MaxValue;
        var maxTime = double.MinValue;
        var timesSum = 0.0;

        foreach (var time in times)
        {
            if (time < minTime)
            {
                minTime = time;
            }

            if (time > maxTime)
            {
                maxTime = time;
            }

            timesSum += time;
        }

        var avgTime = timesSum / numTimings;

        return (numTimings, minTime, maxTime, avgTime);
    }
}
