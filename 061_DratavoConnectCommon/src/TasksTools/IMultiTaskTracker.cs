namespace Dratavo.Connect.Common.TasksTools;

/// <summary>
/// Feature for tracking N tasks concurrently, could be use e.g. when split of procesess across threads with
/// Limit the maximum number of concurrent tasks to process a message.
/// </summary>
public interface IMultiTaskTracker
{
    /// <summary>
    /// Waits for a free slot when the concurrency limit is reached; each successful start needs one
    /// CompleteTask.
    /// </summary>
    Task TryStartTaskAsync(CancellationToken cancellationToken);

    void CompleteTask();

    Task WaitAllTasksCompletedAsync(CancellationToken cancellationToken);  
}
