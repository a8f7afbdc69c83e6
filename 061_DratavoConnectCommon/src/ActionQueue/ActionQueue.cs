/*
 * Runs each appended async delegate in turn on the base queue's single reader, skipping null
 * delegates.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.ActionQueue;

public class ActionQueue : ActionQueueBase<Func<Task>>
{
    protected override async Task Executor(Func<Task> item)
    {
        if (item != null)
        {
            await item.Invoke();
        }
    }
}
