using System.Diagnostics;
using System.Reflection;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Stacks.Base.Statistics;

/// <summary>
/// Data needed for PA to MS message metrics tracking.
/// That data is linked to a PA to MS message.
/// </summary>
public class PAtoMSMessageMetrics
{
    /// <summary>
    /// Holds per-message timing for one message sent from PA to MS.
    /// </summary>
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// PA message type.
    /// </summary>
    public PAToMSMessageType PAToMSMessageType {
        get; set;
    }

    /// <summary>
    /// Used for time metrics. Starts when server receives device message up until MOS processes the alert or the response.
    /// </summary>
    private Stopwatch? MessageProcessingTimeStopwatch {
        get; set;
    }

    /// <summary>
    /// Signals that the response or alert processing has started.
    /// </summary>
    public void SignalResponseOrAlertMessageProcessingStart()
    {
        // Restarting the stopwatch discards any earlier timing on this object.
        MessageProcessingTimeStopwatch = Stopwatch.StartNew();
		StatisticsService.Instance.SignalResponseOrAlertProcessingStart();
    }

    /// <summary>
    /// Records nothing when the start was never signalled, so the start and complete counters can
    /// differ.
    /// </summary>
    public void SignalResponseOrAlertMessageProcessingCompleted(uint requestId)
    {
        if (MessageProcessingTimeStopwatch is null)
        {
            Log.Debug($"No timing statistics to record for request ID {requestId}");
            return;
        }

        // Stopped but not cleared; a second call records the same elapsed time again.
        MessageProcessingTimeStopwatch.Stop();

        StatisticsService.Instance.SignalResponseOrAlertProcessingComplete(PAToMSMessageType);
        StatisticsService.Instance.SignalResponseOrAlertProcessingTime(MessageProcessingTimeStopwatch.TotalMilliseconds(), PAToMSMessageType);
    }

    /// <summary>
    /// Stops the processing timer when handling of the message is over, so the time until it is sent is not counted.
    /// </summary>
    public void SignalHandlingWasCompleted() => MessageProcessingTimeStopwatch?.Stop();

    /// <summary>
    /// Transfer the stopwatch to another PAtoMSMessageMetrics object.
    /// Used for multipart response.
    /// </summary>
    public void TransferStopwatchTo(PAtoMSMessageMetrics other)
    {
        // Both objects then share the same stopwatch, so a multipart response is timed from the
        // first part's start.
        other.MessageProcessingTimeStopwatch = MessageProcessingTimeStopwatch;
    }
}
