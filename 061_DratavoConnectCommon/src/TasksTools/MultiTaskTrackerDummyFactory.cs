/*
 * Builds trackers through a function supplied by the caller, so any IMultiTaskTracker, such as
 * MultiTaskTrackerDummy, can be returned for a given concurrency limit.
 */
using System;

namespace Dratavo.Connect.Common.TasksTools
{
    public class MultiTaskTrackerDummyFactory : IMultiTaskTrackerFactory
    {
        private Func<int, IMultiTaskTracker> buildHandler;

        public MultiTaskTrackerDummyFactory(Func<int, IMultiTaskTracker> buildHandler)
        {
            this.buildHandler = buildHandler;
        }

        public IMultiTaskTracker Build(int maxConcurrentTasks)
        {
            return buildHandler.Invoke(maxConcurrentTasks);
        }
    }
}
