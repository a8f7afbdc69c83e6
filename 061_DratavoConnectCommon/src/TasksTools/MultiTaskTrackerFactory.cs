/*
 * Builds a new MultiTaskTracker with the given concurrency limit on every call.
 */
namespace Dratavo.Connect.Common.TasksTools
{
    public class MultiTaskTrackerFactory : IMultiTaskTrackerFactory
    {
        public IMultiTaskTracker Build(int maxConcurrentTasks)
        {
            return new MultiTaskTracker(maxConcurrentTasks);
        }
    }
}
