/*
 * Describes the result of peeking a queue: its priority, its resource condition and where that
 * came from, and how many single-item and multi-item buckets to take, with the dequeue left to a
 * supplied handler.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging;

public record AggregatedPeekProbe<T>(
    PeekProbeResults PeekProbeResult,
    Priorities Priority,
    ResourceConditionOrigins ResourceConditionOrigin,
    IResourceCondition ResourceCondition,
    int SingleItemBucketsToProcess,
    int MultipleItemsBucketsToProcess,
    Func<int, int, IDequeueResult> DequeueHandler) : IPeekProbe
{
    /// <summary>
    /// The resources state passed in is not used; the handler gets the stored single-item count
    /// first and the multiple-items count second.
    /// </summary>
    public IDequeueResult Dequeue(IResourcesState resourcesState) => DequeueHandler(SingleItemBucketsToProcess, MultipleItemsBucketsToProcess);
}
