/*
 * Runs tasks through a MessageQueue: each task queued here is wrapped in a CommTaskMsg that
 * carries this scheduler, and ExecuteTask runs such a task and logs an error when it cannot.
 * Inline execution is allowed only on the queue's context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Represents a <see cref="TaskScheduler"/> that enqueues all tasks in
    /// a message queue.
    /// </summary>
    internal sealed class MessageTaskScheduler : TaskScheduler
    {
        private readonly MessageQueue _queue;

        public MessageTaskScheduler(MessageQueue queue)
        {
            _queue = queue ?? throw new ArgumentNullException(nameof(queue));
        }

        public void ExecuteTask(Task task)
        {
            // TryExecuteTask returns false when the task has already run or been started
            // elsewhere, so the failure is only logged.
            if (!TryExecuteTask(task))
            {
                Log.Error($"Failed executing task {task.Id}");
            }
        }

        /// <inheritdoc />
        protected override void QueueTask(Task task)
        {
            var msg = new CommTaskMsg(this, task);
            _queue.Enqueue(msg);
        }

        [ExcludeFromCodeCoverage]
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            throw new System.NotSupportedException();
        }

        [ExcludeFromCodeCoverage]
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Returning false outside the queue's context makes the runtime queue the task rather
            // than run it on the calling thread.
            if (SynchronizationContext.Current == _queue._context)
            {
                return TryExecuteTask(task);
            }

            return false;
        }
    }
}
