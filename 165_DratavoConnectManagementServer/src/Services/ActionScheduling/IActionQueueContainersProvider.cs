/*
 * Supplies the next dequeued item asynchronously, cancellable by token, along with the resource
 * types related to its worker.
 */
using Dratavo.Connect.Common.ResourceManagement;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public interface IActionQueueContainersProvider
{
    Task<IDequeueResult> GetNextAsync(CancellationToken ct);
    IEnumerable<ResourceTypeIds> WorkerRelatedResourceTypeIds { get; }
}
