/*
 * Result of pre-processing a request for one queue; EnqueueAsync hands the container to the
 * enqueue handler only when the request was accepted, so a rejected result with null members does
 * nothing.
 */
using System.Threading.Tasks;



namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling;

public record struct ContainersPreProcessingResult(
    IContainersQueue ParentQueue,
    bool CanBeProcessed,
    ActionQueueContainer container,
    Func<ActionQueueContainer, Task> enqueueHandler
    ) : IPreProcessingResult
{
    public async Task EnqueueAsync()
    {
        if (CanBeProcessed)
        {
            await enqueueHandler(container);
        }
    }

    public override string ToString()
    {
        return $"Queue: {ParentQueue.QueueId}, CanBeProcessed: {CanBeProcessed}, Container: {container}";
    }
}
