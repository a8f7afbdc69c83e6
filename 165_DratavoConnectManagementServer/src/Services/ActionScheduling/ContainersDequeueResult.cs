/*
 * Pairs a dequeued container with the delegate that processes it, so ProcessAsync only runs that
 * delegate on the container; ToString gives an empty string when no container is set.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public record struct ContainersDequeueResult(ActionQueueContainer Container, Func<ActionQueueContainer, Task> ProcessHandler) : IDequeueResult
    {
        public async Task ProcessAsync()
        {
            await ProcessHandler(Container);
        }

        public override string ToString()
        {
            return Container?.ToString() ?? string.Empty;
        }
    }
}
