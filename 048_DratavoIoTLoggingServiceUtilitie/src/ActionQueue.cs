/*
 * Queues parameterless delegates and runs each in order; null entries are skipped.
 */
using System;
using System.Collections.Concurrent;

namespace Dratavo.IoT.LoggingService.Utilities
{
    public class ActionQueue : ActionQueueBase<Action>
    {
        protected override void Executor(Action item)
        {
            item?.Invoke();
        }
    }
};
