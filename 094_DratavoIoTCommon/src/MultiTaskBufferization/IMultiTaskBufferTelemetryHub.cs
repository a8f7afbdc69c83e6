/*
 * Declares telemetry hooks for a multi-task buffer. They cover setup with a task count,
 * activation, counters for messages in, out, processed, failed and per task index, and stopwatches
 * for processing time and time in the queue.
 */
using System;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.Common.MultiTaskBufferization;

public interface IMultiTaskBufferTelemetryHub : IDisposable
{
    void Configure(int tasksCount);
    void Activate();
    void RegisterMessageIn();
    void RegisterMessageOut();
    void RegisterProcessedMessage();
    void RegisterFailedMessages();
    void RegisterTaskMessage(int index);
    ITelemetryStopwatch GetMessageProcessingStopwatch();
    ITelemetryStopwatch GetinQueueMessageStopwatch();
}
