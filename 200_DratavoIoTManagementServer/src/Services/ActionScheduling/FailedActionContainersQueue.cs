using System.Threading.Channels;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Synchronized queue containing references to <c>ActionQueueContainer</c> instances which were failed on latest attempt of execution.
    /// </summary>
    public class FailedActionContainersQueue
    {
        private Channel<ActionQueueContainer> failedActionContainers;
        private QueuesSynchronizationContext queuesSyncContext;

        /// <summary>
        /// Size of the queue (number of items it contains).
        /// </summary>
        public int Size => failedActionContainers.Reader.Count;

        /// <summary>
        /// Constructor for <c>FailedActionContainersQueue</c> class.
        /// </summary>
        /// <param name="queuesSyncContext">An instance of synchronized context.</param>
        public FailedActionContainersQueue(QueuesSynchronizationContext queuesSyncContext)
        {
            // Multiple readers and writers are allowed because several threads enqueue failures
            // and dequeue retries.
            var unboundedChannelOptions = new UnboundedChannelOptions
            {
                SingleReader = false,
                SingleWriter = false
            };
            // With an unbounded channel, TryWrite only fails once the writer has been completed,
            // and this class never completes it.
            failedActionContainers = Channel.CreateUnbounded<ActionQueueContainer>(unboundedChannelOptions);
            this.queuesSyncContext = queuesSyncContext;
            // Registers the emptiness check with the context, which calls it while the context
            // lock is held.
            this.queuesSyncContext.LinkFailedActionContainersQueue(CheckEmptyThreadNotSafe);
        }

        /// <summary>
        /// Puts an <c>ActionQueueContainer</c> instance into the queue.
        /// </summary>
        /// <param name="container">An instance of <c>ActionQueueContainer</c> which should be enqueued into the queue.</param>
        public void Enqueue(ActionQueueContainer container)
        {
            // Writing and waking happen under the context lock, so a waiter cannot see an empty
            // queue after the item is added.
            queuesSyncContext.LockContext();
            try
            {
                failedActionContainers.Writer.TryWrite(container);
                // Wakes queues that are waiting so the new failed container can be picked up for
                // retry.
                queuesSyncContext.UnlockWaitEvent();
            }
            finally
            {
                queuesSyncContext.UnlockContext();
            }
        }

        /// <summary>
        /// Dequeues an <c>ActionQueueContainer</c> instance from the queue.
        /// </summary>
        /// <param name="container">Output parameter of <c>ActionQueueContainer</c> type.</param>
        /// <returns>A boolean flag which indicates whether the operation succeed.</returns>
        public bool TryDequeue(out ActionQueueContainer container)
        {
            // This does not take the context lock. It returns false at once when the queue is
            // empty.
            return failedActionContainers.Reader.TryRead(out container);
        }

        /// <summary>
        /// Not thread safe by name. It is only called through the synchronization context while
        /// that context is locked.
        /// </summary>
        private bool CheckEmptyThreadNotSafe() => failedActionContainers.Reader.Count == 0;
    }
}
