/*
 * Blocks until an async delegate finishes. The delegate is started on the default thread-pool
 * scheduler, so its awaits do not post back to the blocked caller's context.
 * GetAwaiter().GetResult() rethrows the original exception rather than an AggregateException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.Common
{
    public static class AsyncHelper
    {
        private static readonly TaskFactory taskFactory = new TaskFactory(
            CancellationToken.None,
            TaskCreationOptions.None,
            TaskContinuationOptions.None,
            TaskScheduler.Default);

        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            return taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();

        }

        public static void RunSync(Func<Task> func)
        {
            taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }
    }
}
