/*
 * Passes each queued item to one asynchronous delegate and blocks the worker until the returned
 * task completes, so items never overlap. A null delegate skips them.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Dratavo.IoT.LoggingService.Utilities
{
    /// <summary>
    /// Execute only one action delegate
    /// </summary>
    public class ActionQueueSingleActionAsync<T> : ActionQueueBase<T>
    {
        private readonly Func<T, Task> action;

        public ActionQueueSingleActionAsync(Func<T,Task> action)
        {
            this.action = action;
        }

        protected override void Executor(T item)
        {
            action?.Invoke(item).ConfigureAwait(false).GetAwaiter().GetResult();
        }
    };
};
