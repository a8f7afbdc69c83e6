namespace Dratavo.Connect.Common.TasksTools;

/// <summary>
/// maxConcurrentTasks caps how many tasks one tracker lets run at once.
/// </summary>
public interface IMultiTaskTrackerFactory
{
    /// <summary>
    /// Create Tracking tasks Service
    /// </summary>
    /// <param name="maxConcurrentTasks">Number of concurent tasks</param>
    IMultiTaskTracker Build(int maxConcurrentTasks);

}
