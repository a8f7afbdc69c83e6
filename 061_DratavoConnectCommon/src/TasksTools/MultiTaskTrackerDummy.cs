/*
 * Wraps a real MultiTaskTracker and forwards the interface calls to it. It also adds
 * TestWaitAllTasksCompletedAsync, which ends producing, waits up to a timeout, and throws if the
 * tasks have not all completed by then.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.TasksTools
{
    public class MultiTaskTrackerDummy : IMultiTaskTracker
    {
        private MultiTaskTracker tracker;

        public MultiTaskTrackerDummy(int maxConcurrentTasks)
        {
            tracker = new MultiTaskTracker(maxConcurrentTasks);
        }

        public Task TryStartTaskAsync(CancellationToken cancellationToken)
        {
            return tracker.TryStartTaskAsync(cancellationToken);
        }

        public void CompleteTask()
        {
            tracker.CompleteTask();
        }

        public async Task WaitAllTasksCompletedAsync(CancellationToken cancellationToken)
        {
            await tracker.WaitAllTasksCompletedAsync(cancellationToken);
        }

        public async Task TestWaitAllTasksCompletedAsync(int timeoutSec, string debugInfo)
        {
            var originalTrackerTask = tracker.WaitAllTasksCompletedAsync(CancellationToken.None);
            // For example, timeoutSec 5 races the tracker against a 5000 ms delay. Whichever ends
            // first resumes this method.
            await Task.WhenAny(originalTrackerTask, Task.Delay(1000 * timeoutSec));
            // Any status other than RanToCompletion counts as timed out, including a wait that is
            // still pending.
            if (originalTrackerTask.Status != TaskStatus.RanToCompletion)
            {
                throw new Exception("Timeout: " + debugInfo);
            }
        }
    }
}
