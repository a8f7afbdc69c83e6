/*
 * Provides two async helpers. One fans a sequence of inputs out to an async function under a
 * concurrency limit and merges the returned lists. The other lets a caller stop awaiting a task
 * once a token is cancelled. The first helper uses one semaphore to cap in-flight calls and a
 * second as a mutex around the shared result list. The second races the task against a completion
 * source that the token completes.
 */
using System.Reflection;
using Serilog;
using JetBrains.Annotations;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common.Concurrency;

[PublicAPI]
public static class ConcurrencyHelper
{
    /// <summary>
    /// Used when callers pass no limit, so at most two calls to the function run at once.
    /// </summary>
    private const       int       DefaultMaxParallelTasks = 2;
    private static readonly ILogger Log                     = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Results are merged in completion order, not input order. An input whose function throws is
    /// logged and adds nothing, and the method itself does not fail because of it. Empty input
    /// returns an empty list. For example, 5 inputs with a limit of 2 start five Task.Run tasks,
    /// but only two pass the slot semaphore at a time.
    /// </summary>
    public static async Task<List<T>> RunInParallelAndCoalesceResultsAsync<S, T>( IEnumerable<S>      inputList,
                                                                                  Func<S, Task<List<T>>> function,
                                                                                  int                    maxParallelTasks = DefaultMaxParallelTasks )
    {
        var                   coalescedResults    = new List<T>();
        SemaphoreSlim         maxPingsSemaphore   = new(maxParallelTasks);
        // List<T> is not thread-safe, so AddRange runs under this one-slot semaphore.
        SemaphoreSlim         noOverwritesSemaphore = new(1);

        Log.Debug("Running {Count} tasks with parallelization of {MaxParallelTasks}", inputList.Count(), maxParallelTasks);
        await Task.WhenAll(from input in inputList
                           select Task.Run(async () =>
                                           {
                                               await maxPingsSemaphore.WaitAsync().ConfigureAwait(false);
                                               // Records whether the mutex was taken, so finally
                                               // releases it only in that case; a release after
                                               // function threw would raise its count to 2 and let
                                               // two writers in at once.
                                               var noOverwritesTaken = false;
                                               try
                                               {
                                                   var singleResult = await function(input).ConfigureAwait(false);
                                                   await noOverwritesSemaphore.WaitAsync().ConfigureAwait(false);
                                                   noOverwritesTaken = true;
                                                   coalescedResults.AddRange(singleResult);
                                               }
                                               catch (Exception exception)
                                               {
                                                   Log.Error(exception, "Exception while running task for input {Input}", input);
                                               }
                                               finally
                                               {
                                                   if (noOverwritesTaken)
                                                   {
                                                       noOverwritesSemaphore.Release();
                                                   }
                                                   maxPingsSemaphore.Release();
                                               }
                                           }))
                   .ConfigureAwait(false);

        Log.Debug("Parallel execution of {Count} tasks completed with {CoalescedResultsCount} results", inputList.Count(), coalescedResults.Count);
        return coalescedResults;
    }

    /// <summary>
    /// A task that can be cancelled.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="task"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    /// <exception cref="OperationCanceledException"></exception>
    /// <remarks>This is based on https://stackoverflow.com/a/39219240/7116 in the hopes to catch http timeouts early.</remarks>
    public static async Task<T> WithCancellationAsync<T>(this Task<T> task, CancellationToken cancellationToken)
    {
        // Completes when the token fires. Racing it against the task lets the caller stop waiting
        // without affecting the task, which keeps running.
        var        cancellationTaskCompletionSource = new TaskCompletionSource<bool>();
        using var  cancellationRegistration         = cancellationToken.Register(static state => ((TaskCompletionSource<bool>)state!).TrySetResult(true), cancellationTaskCompletionSource);
        var        completedTask                    = await Task.WhenAny(task, cancellationTaskCompletionSource.Task).ConfigureAwait(false);
        // The token won the race, so the wait ends with OperationCanceledException; the original
        // task's later outcome is ignored.
        if (!ReferenceEquals(task, completedTask))
        {
            throw new OperationCanceledException(cancellationToken);
        }
        // The task has already completed here, so this returns its result or rethrows its
        // exception.
        return await task.ConfigureAwait(false);
    }
}
