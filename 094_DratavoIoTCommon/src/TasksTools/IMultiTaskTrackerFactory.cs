/*
 * Creates a multi-task tracker limited to the given number of concurrent tasks.
 */
namespace Dratavo.IoT.Common.TasksTools;

public interface IMultiTaskTrackerFactory
{
    IMultiTaskTracker Build(int maxConcurrentTasks);
}
