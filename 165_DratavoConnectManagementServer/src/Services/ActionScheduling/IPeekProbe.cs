/*
 * Result of peeking a queue: an outcome, a priority, a resource condition and its origin, and a
 * Dequeue call made against a resources state.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public interface IPeekProbe
    {
        PeekProbeResults PeekProbeResult { get; }
        Priorities Priority { get; }
        ResourceConditionOrigins ResourceConditionOrigin { get; }
        IResourceCondition ResourceCondition { get; }
        IDequeueResult Dequeue(IResourcesState resourcesState);
    }
}
