/*
 * Limits how many tasks run at once with a semaphore, and completes a TaskCompletionSource once
 * every started task has finished and the producer has said it will start no more. The counter
 * begins at 1 for the producer. Each TryStartTaskAsync adds 1, while CompleteTask and
 * WaitAllTasksCompletedAsync each take 1 away. Reaching zero completes the wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.TasksTools
{
    public class MultiTaskTracker : IMultiTaskTracker
    {
        private TaskCompletionSource tsc;
        private SemaphoreSlim concurrentRequestsLimiter;
        /// <summary>
        /// Example: the constructor sets it to 1, two starts make 3, two completions make 1, and
        /// WaitAllTasksCompletedAsync makes 0, which completes the wait.
        /// </summary>
        private uint counter;

        public MultiTaskTracker(int maxConcurrentTasks)
        {
            tsc = new TaskCompletionSource();
            concurrentRequestsLimiter = new SemaphoreSlim(maxConcurrentTasks);
            StartTasksProducing();
        }

        public async Task TryStartTaskAsync(CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref counter);
            try
            {
                await concurrentRequestsLimiter.WaitAsync(cancellationToken);
            }
            catch
            {
                // A cancelled or failed wait undoes its own increment, so the caller must not call
                // CompleteTask for it.
                if (Interlocked.Decrement(ref counter) == 0)
                {
                    SetAllTasksCompleted();
                }
                throw;
            }
        }

        public void CompleteTask()
        {
            concurrentRequestsLimiter.Release();
            if (Interlocked.Decrement(ref counter) == 0)
            {
                SetAllTasksCompleted();
            }
        }

        public Task WaitAllTasksCompletedAsync(CancellationToken cancellationToken)
        {
            CompleteTasksProducing();
            // Cancellation ends only this wait. The producer's count is already gone.
            return tsc.Task.WaitAsync(cancellationToken);
        }

        private void StartTasksProducing()
        {
            Interlocked.Increment(ref counter);
        }

        private void CompleteTasksProducing()
        {
            if (Interlocked.Decrement(ref counter) == 0)
            {
                SetAllTasksCompleted();
            }
        }

        private void SetAllTasksCompleted()
        {
            tsc.SetResult();
        }
    }
}
