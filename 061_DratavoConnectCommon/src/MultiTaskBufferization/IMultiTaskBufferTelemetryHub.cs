/*
 * Telemetry for a multi-task message buffer: it counts messages in, out, processed, failed and per
 * task index, and times processing and queue waits with stopwatches.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Common.MultiTaskBufferization;

public interface IMultiTaskBufferTelemetryHub : IDisposable
{
    public void Configure(int tasksCount);
    void Activate();
    void RegisterMessageIn();
    void RegisterMessageOut();
    void RegisterProcessedMessage();
    void RegisterFailedMessages();
    void RegisterTaskMessage(int index);
    ITelemetryStopwatch GetMessageProcessingStopwatch();
    ITelemetryStopwatch GetinQueueMessageStopwatch();
}
