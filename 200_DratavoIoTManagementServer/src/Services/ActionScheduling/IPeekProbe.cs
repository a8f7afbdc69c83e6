using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.ManagementServer.Services.ResourceManagement;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Snapshot of one peek, so that the scheduler can compare probes across queues before
    /// committing to one.
    /// </summary>
    public interface IPeekProbe
    {
        /// <summary>
        /// Result of peeking from container.
        /// </summary>
        PeekProbeResults PeekProbeResult { get; }

        /// <summary>
        /// Container priority.
        /// </summary>
        Priorities Priority { get; }
        
        /// <summary>
        /// Resource condition origin. This condition defines which <see cref="ResourceTypeIds"/> we talk about when we are asking about resource availability.
        /// </summary>
        ResourceConditionOrigins ResourceConditionOrigin { get; }

        /// <summary>
        /// Resource condition that must be true in <paramref name="resourcesState"/> to dequeue.
        /// </summary>
        IResourceCondition ResourceCondition { get; }

        /// <summary>
        /// Dequeue what we have peeked before.
        /// </summary>
        /// <param name="resourcesState">Same <paramref name="resourcesState"/> that was the input to <see cref="IContainersQueue.Peek"/> due to which <see cref="PeekProbeResult"/> is this.</param>
        IDequeueResult Dequeue(IResourcesState resourcesState);
    }

    /// <summary>
    /// NotEnoughResources means work exists but cannot start yet, unlike NothingToProcess.
    /// </summary>
    public enum PeekProbeResults
    {
        NothingToProcess,
        ContainerProvided,
        NotEnoughResources
    }
}
