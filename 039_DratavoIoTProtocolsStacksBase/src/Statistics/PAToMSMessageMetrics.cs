/*
 * Times the processing of one response or alert message and reports it to the shared
 * StatisticsService. The start call creates a stopwatch and signals start. The completed call
 * stops it and reports completion and elapsed milliseconds, tagged with PAToMSMessageType.
 */
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using System.Diagnostics;
using System.Reflection;

namespace Dratavo.IoT.Protocols.Stacks.Base.Statistics;

public class PAtoMSMessageMetrics
{
    public PAToMSMessageType PAToMSMessageType { get; set; }

    private Stopwatch? MessageProcessingTimeStopwatch { get; set; }

    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);

    public void SignalResponseOrAlertMessageProcessingStart()
    {
        MessageProcessingTimeStopwatch = Stopwatch.StartNew();
        StatisticsService.Instance.SignalResponseOrAlertProcessingStart();
    }

    public void SignalResponseOrAlertMessageProcessingCompleted(uint requestId)
    {
        // Completing without a prior start or transfer only logs and reports nothing.
        if (MessageProcessingTimeStopwatch is null)
        {
            Log.Debug($"No timing statistics to record for request ID {requestId}");
            return;
        }
        MessageProcessingTimeStopwatch.Stop();
        StatisticsService.Instance.SignalResponseOrAlertProcessingComplete(PAToMSMessageType);
        StatisticsService.Instance.SignalResponseOrAlertProcessingTime(MessageProcessingTimeStopwatch.TotalMilliseconds(), PAToMSMessageType);
    }

    public void TransferStopwatchTo(PAtoMSMessageMetrics other)
    {
        // Hands over the same Stopwatch object, so the other instance can complete timing begun
        // here without signalling start again.
        other.MessageProcessingTimeStopwatch = MessageProcessingTimeStopwatch;
    }
}
