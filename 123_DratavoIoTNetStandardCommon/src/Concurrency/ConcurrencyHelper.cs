using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.NetStandardCommon.Concurrency
{
    public static class ConcurrencyHelper
    {
        private const int DefaultMaxParallelTasks = 2;

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Accepts a list of inputs, and a function that when given one of those inputs
        /// returns a list of results. This function will then run the given function for each
        /// input and return the coalesced results.
        /// </summary>
        /// <typeparam name="S">The input</typeparam>
        /// <typeparam name="T">The results list type</typeparam>
        /// <param name="inputList">The input list that should have its task run</param>
        /// <param name="function">The function to execute on the input. This function should return a list of type T</param>
        /// <param name="maxParallelTasks">The number of tasks that should be run in parallel at once</param>
        public static async Task<List<T>> RunInParallelAndCoalesceResultsAsync<S, T>(IEnumerable<S> inputList,
            Func<S, Task<List<T>>> function, int maxParallelTasks = DefaultMaxParallelTasks)
        {
            // Results from all inputs are appended in completion order, not input order.
            var coalescedResults = new List<T>();
            var maxPingsSemaphore = new SemaphoreSlim(maxParallelTasks);
            // A one-slot semaphore guards the shared list, since List<T> is not thread-safe for
            // concurrent AddRange.
            var noOverwritesSemaphore = new SemaphoreSlim(1);

            // The input sequence is enumerated for counting, for Select and again at the end, so a
            // lazily produced sequence runs more than once.
            Log.Debug($"Running {inputList.Count()} tasks with parallelization of {maxParallelTasks}");

            // A task is started per input at once, but the semaphore keeps at most
            // maxParallelTasks bodies running; a value of 0 or less makes the SemaphoreSlim
            // constructor throw.
            await Task.WhenAll(inputList.Select(async input =>
            {
                await maxPingsSemaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    var taskResult = await function(input).ConfigureAwait(false);
                    await noOverwritesSemaphore.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        coalescedResults.AddRange(taskResult);
                    }
                    finally
                    {
                        noOverwritesSemaphore.Release();
                    }
                }
                catch (Exception ex)
                {
                    // A failing input is logged and skipped, so the caller gets partial results
                    // and no exception.
                    Log.Error($"Exception while running task for input {input}", ex);
                }
                finally
                {
                    maxPingsSemaphore.Release();
                }
            })).ConfigureAwait(false);

            Log.Debug($"Parallel execution of {inputList.Count()} tasks completed with {coalescedResults.Count} results");
            return coalescedResults;
        }
        /// <summary>
        /// Stops waiting when the token fires and throws OperationCanceledException; the underlying
        /// task itself is not cancelled and keeps running.
        /// </summary>
        public static async Task<T> WithCancellationAsync<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
            {
                var firstDoneTask = task;
                var task2 = await Task.WhenAny(task, tcs.Task).ConfigureAwait(false);
                if (firstDoneTask != task2)
                {
                    throw new OperationCanceledException(cancellationToken);
                }
            }
            // Awaiting again rethrows the task's own exception if it faulted.
            return await task.ConfigureAwait(false);
        }
    }
}
