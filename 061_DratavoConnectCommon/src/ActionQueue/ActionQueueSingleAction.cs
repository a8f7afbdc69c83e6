/*
 * Passes each appended item, in order, to one async action fixed at construction; with a null
 * action every item is a no-op.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.ActionQueue;

public class ActionQueueSingleAction<T> : ActionQueueBase<T>
{
    private readonly Func<T, Task> action;

    public ActionQueueSingleAction(Func<T, Task> action)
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
