/*
 * Carries the outcome of a queue's pre-processing check. EnqueueAsync calls the enqueue handler
 * only when CanBeProcessed is true, so a rejected result, built with a null container and handler,
 * does nothing.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public record struct ContainersPreProcessingResult(IContainersQueue ParentQueue, bool CanBeProcessed, ActionQueueContainer container,
            Func<ActionQueueContainer, Task> enqueueHandler)
            : IPreProcessingResult
    {
        public async Task EnqueueAsync()
        {
            if (CanBeProcessed)
            { await enqueueHandler(container); }
        }

        public override string ToString()
        {
            return $"Queue: {ParentQueue.QueueId}, CanBeProcessed: {CanBeProcessed}, Container: {container}";
        }
    }
}
