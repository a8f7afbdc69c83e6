using Dratavo.Connect.Common.ProcessingPriorities;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// A specific implementation of <see cref="ICurrentItemProbe"/> interface which should be
    /// used for empty queues. It is always returning a completed task from its <see cref="WaitEvent"/>
    /// and <see cref="Result"/> property equals to <see cref="ProbeResults.NotPossibleProcess"/>.
    /// </summary>
    public class EmptyQueuePeekProbe : ICurrentItemProbe
    {
        /// <inheritdoc/>
        public ProbeResults Result => ProbeResults.NotPossibleProcess;

        /// <inheritdoc/>
        public WaitEventBase WaitEvent { get; }

        /// <inheritdoc/>
        public long RequiredGeneralCapacity => 0;

        /// <inheritdoc/>
        public Priorities Priority => PriorityDefault.Value;


        /// <summary>
        /// Constructor for <see cref="EmptyQueuePeekProbe"/> class.
        /// </summary>
        public EmptyQueuePeekProbe(WaitEventBase waitEvent = null)
        {
            // Null is allowed. In that case WaitEvent is null, and callers must check for it
            // before waiting.
            WaitEvent = waitEvent;
        }

        /// <inheritdoc/>
        public DequeueResult Dequeue()
        {
            // Returns a null container and no capacity, because an empty queue has nothing to
            // give.
            return default;
        }
    }
}
