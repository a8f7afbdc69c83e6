/*
 * Pairs a dequeued container with its processing handler, which ProcessAsync invokes on it;
 * ToString gives an empty string for a null container.
 */
using System.Threading.Tasks;



namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling;

public record struct ContainersDequeueResult(
    ActionQueueContainer Container,
    Func<ActionQueueContainer, Task> ProcessHandler
    ) : IDequeueResult
{
    public async Task ProcessAsync()
    {
        await ProcessHandler(Container);
    }

    public override string ToString()
    {
        return Container == null ? string.Empty : Container.ToString();
    }
}
