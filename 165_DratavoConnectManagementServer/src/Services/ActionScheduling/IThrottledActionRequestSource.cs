/*
 * Contract for asynchronously getting the next action queue container, cancellable through the
 * token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public interface IThrottledActionRequestSource
{
    Task<ActionQueueContainer> GetNextAsync(CancellationToken ct);
}
