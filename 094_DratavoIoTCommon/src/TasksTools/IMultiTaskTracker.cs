/*
 * Tracks concurrent tasks: start one with an awaitable, cancellable call, mark one complete, and
 * await until all have completed.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.Common.TasksTools;
public interface IMultiTaskTracker
{
    Task TryStartTaskAsync(CancellationToken cancellationToken);

    void CompleteTask();

    Task WaitAllTasksCompletedAsync(CancellationToken cancellationToken);
}
