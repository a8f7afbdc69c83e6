/*
 * Feeds queued items one by one to a single async action given at construction, awaiting each; a
 * null action ignores them all.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.ActionQueue;

public class ActionQueueSingleActionAsync<T> : ActionQueueBase<T>
{
    private readonly Func<T, Task> action;

    public ActionQueueSingleActionAsync(Func<T, Task> action)
    {
        this.action = action;
    }

    protected override async Task Executor(T item)
    {
        if (this.action != null)
        {
            await this.action.Invoke(item);
        }
    }
}
