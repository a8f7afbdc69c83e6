/*
 * Hands each queued item to one delegate supplied at construction, called on the base worker in
 * arrival order; a null delegate drops items.
 */
using System;
using System.Collections.Concurrent;

namespace Dratavo.IoT.LoggingService.Utilities
{
    /// <summary>
    /// Execute only one action delegate
    /// </summary>
    public class ActionQueueSingleAction<T> : ActionQueueBase<T>
    {
        private readonly Action<T> action;

        public ActionQueueSingleAction(Action<T> action)
        {
            this.action = action;
        }

        protected override void Executor(T item)
        {
            action?.Invoke(item);
        }
    };
};
