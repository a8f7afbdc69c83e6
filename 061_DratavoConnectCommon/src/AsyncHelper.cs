/*
 * Runs asynchronous delegates to completion from synchronous code. Each delegate starts on the
 * default thread-pool scheduler, so it does not resume on the caller's synchronization context.
 * Unwrap yields the inner task, and GetResult blocks, then rethrows the original exception rather
 * than an AggregateException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common
{
    public static class AsyncHelper
    {
        private static readonly TaskFactory taskFactory = new TaskFactory(
            CancellationToken.None, TaskCreationOptions.None,
            TaskContinuationOptions.None, TaskScheduler.Default);

        public static TResult RunSync<TResult>(Func<Task<TResult>> func) =>
            taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();

        public static void RunSync(Func<Task> func) =>
            taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();

        public static void RunSync(Func<ValueTask> func) =>
            taskFactory.StartNew(() => func().AsTask()).Unwrap().GetAwaiter().GetResult();
    }
}
