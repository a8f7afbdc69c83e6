/*
 * Hands out the next dequeued work item asynchronously under a cancellation token, and lists the
 * resource types tied to workers.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.Common.ResourceManagement;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    public interface IActionQueueContainersProvider
    {
        Task<IDequeueResult> GetNextAsync(CancellationToken ct);

        IEnumerable<ResourceTypeIds> WorkerRelatedResourceTypeIds { get; }
    }
}
