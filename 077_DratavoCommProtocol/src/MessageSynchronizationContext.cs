/*
 * Routes SynchronizationContext callbacks onto a TaskScheduler: Post starts each callback as a
 * task on that scheduler, and Send runs it synchronously, calling it directly when already on this
 * context.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Represents a <see cref="SynchronizationContext"/> that sends and posts
    /// messages on a <see cref="TaskScheduler"/>.
    /// </summary>
    internal sealed class MessageSynchronizationContext : SynchronizationContext
    {
        private readonly TaskScheduler _scheduler;

        public MessageSynchronizationContext(TaskScheduler scheduler)
        {
            _scheduler = scheduler;
        }

        public override SynchronizationContext CreateCopy()
        {
            return new MessageSynchronizationContext(_scheduler);
        }

        /// <inheritdoc />
        public override void Post(SendOrPostCallback d, object state)
        {
            // Returns as soon as the task is queued, and the callback runs later when the
            // scheduler picks the task up.
            new Task(() => d(state)).Start(_scheduler);
        }

        /// <inheritdoc />
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Current == this)
            {
                d(state);
                return;
            }

            // RunSynchronously blocks until the callback finishes, whether the scheduler runs the
            // task inline or queues it and waits.
            new Task(() => d(state)).RunSynchronously(_scheduler);
        }
    }
}
