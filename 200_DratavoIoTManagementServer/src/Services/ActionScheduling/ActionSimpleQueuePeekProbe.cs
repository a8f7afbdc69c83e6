using System;
using Dratavo.IoT.Common.ProcessingPriorities;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Action queue probe that observes an item in the main queue.
    /// Then can point whether the item process or declined taking into account the queue state.
    /// </summary>
    public class ActionSimpleQueuePeekProbe(
        ProbeResults result,
        ActionQueueContainer container,
        Func<ActionQueueContainer, DequeueResult> dequeueHandler
    ) : ICurrentItemProbe
    {
        /// <summary>
        /// Fixed at construction; this probe does not re-evaluate the queue state.
        /// </summary>
        public ProbeResults Result { get; } = result;
        /// <summary>
        /// A main-queue item is already available, so there is nothing to wait on.
        /// </summary>
        public WaitEventBase? WaitEvent => null;

        public long RequiredGeneralCapacity => container.RequiredCapacity;

        public Priorities Priority => container.Priority;

        /// <summary>
        /// Removal is delegated to the owning queue, which takes the context lock itself.
        /// </summary>
        public DequeueResult Dequeue()
        {
            return dequeueHandler(container);
        }
    }
}
