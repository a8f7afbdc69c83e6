using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Serilog;

using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common;

/// <summary>
///     Helper methods for retrying methods, optionally after a delay.
/// </summary>
public static class Retry
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    ///     Executes an action, retrying if any exceptions are thrown.
    /// </summary>
    /// <param name="action">The action to execute.</param>
    /// <param name="retryInterval">The interval to wait in between retries.</param>
    /// <param name="maxAttemptCount">The maximum number of attempts.</param>
    public static void Do(Action action, TimeSpan retryInterval, int maxAttemptCount = 3)
    {
        // The action is wrapped as a function returning null so both overloads share one retry
        // loop and the same exception handling.
        Do<object>(() =>
        {
            action();
            return null;
        }, retryInterval, maxAttemptCount);
    }

    /// <summary>
    ///     Executes a function, retrying if any exceptions are thrown.
    /// </summary>
    /// <typeparam name="T">The function result type.</typeparam>
    /// <param name="action">The function to execute.</param>
    /// <param name="retryInterval">The interval to wait in between retries.</param>
    /// <param name="maxAttemptCount">The maximum number of attempts.</param>
    public static T Do<T>(Func<T> action, TimeSpan retryInterval, int maxAttemptCount = 3)
    {
        // Every failed attempt's exception is kept, so the AggregateException thrown at the end
        // holds one inner exception per attempt, in order.
        List<Exception> exceptions = new();
        // With maxAttemptCount of zero or less the loop never runs and an empty AggregateException
        // is thrown without calling the action.
        for (int attempted = 0; attempted < maxAttemptCount; attempted++)
        {
            try
            {
                if (attempted > 0)
                {
                    // The sleep sits inside the try and only runs before a retry, so the first
                    // attempt starts at once and no delay follows the last failure.
                    Thread.Sleep(retryInterval);
                    // The logged number counts retries, not attempts: with 3 attempts the messages
                    // read "1 / 3" and "2 / 3".
                    Log.Debug("Retrying attempt {Attempted} / {MaxAttemptCount}", attempted, maxAttemptCount);
                }
                return action();
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }
        }

        throw new AggregateException(exceptions);
    }

    /// <summary>
    ///     Executes a task, retrying if any exceptions are thrown.
    /// </summary>
    /// <param name="action">The task to execute.</param>
    /// <param name="retryInterval">The interval to wait in between retries.</param>
    /// <param name="maxAttemptCount">The maximum number of attempts.</param>
    public static async Task DoAsync(Func<Task> action, TimeSpan retryInterval, int maxAttemptCount = 3)
    {
        await DoAsync<object>(async () =>
        {
            await action().ConfigureAwait(false);
            return null;
        }, retryInterval, maxAttemptCount).ConfigureAwait(false);
    }

    /// <summary>
    ///     Executes a function, retrying if any exceptions are thrown.
    /// </summary>
    /// <typeparam name="T">The task result type.</typeparam>
    /// <param name="action">The task to execute.</param>
    /// <param name="retryInterval">The interval to wait in between retries.</param>
    /// <param name="maxAttemptCount">The maximum number of attempts.</param>
    public static async Task<T> DoAsync<T>(Func<Task<T>> action, TimeSpan retryInterval, int maxAttemptCount = 3)
    {
        // This mirrors the synchronous Do<T>: one exception per attempt, and an empty
        // AggregateException if maxAttemptCount is zero or less.
        List<Exception> exceptions = new();
        int attempted = 0;
        while (attempted < maxAttemptCount)
        {
            try
            {
                if (attempted > 0)
                {
                    // Task.Delay is used instead of Thread.Sleep, so no thread is blocked between
                    // attempts.
                    await Task.Delay(retryInterval).ConfigureAwait(false);
                    Log.Debug("Retrying attempt {Attempted} / {MaxAttemptCount}", attempted, maxAttemptCount);
                }
                return await action().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }
            attempted++;
        }

        throw new AggregateException(exceptions);
    }

    /// <summary>
    ///     Executes a function repeatedly until <paramref name="shouldStop" /> returns true for the generated result or
    ///     for a thrown exception.
    /// </summary>
    /// <typeparam name="T">The function result type.</typeparam>
    /// <param name="action">The function to execute.</param>
    /// <param name="retryInterval">The interval to wait in between retries.</param>
    /// <param name="shouldStop">Determines whether executions should stop.</param>
    public static T DoUntil<T>(Func<T> action, TimeSpan retryInterval, Func<(T Result, Exception Ex), bool> shouldStop)
    {
        // There is no attempt limit here; the loop only ends when shouldStop returns true, so a
        // shouldStop that never does keeps this running forever.
        List<Exception> exceptions = new();
        while (true)
        {
            try
            {
                T result = action();
                // A successful result goes through shouldStop too; a false answer means sleep and
                // run the action again, not give up.
                if (shouldStop((result, null)))
                {
                    return result;
                }

                // An exception thrown by shouldStop or by this sleep lands in the catch below and
                // is handled like a failure of the action.
                Thread.Sleep(retryInterval);
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
                // On failure shouldStop receives the default result together with the exception;
                // returning true stops retrying and throws every collected exception.
                if (shouldStop((default, ex)))
                {
                    break;
                }
                Thread.Sleep(retryInterval);
            }
        }

        throw new AggregateException(exceptions);
    }

    /// <summary>
    ///     Executes a task repeatedly until <paramref name="shouldStop" /> returns true for the generated result or
    ///     for a thrown exception.
    /// </summary>
    /// <typeparam name="T">The task result type.</typeparam>
    /// <param name="action">The task to execute.</param>
    /// <param name="retryInterval">The interval to wait in between retries.</param>
    /// <param name="shouldStop">Determines whether executions should stop.</param>
    public static async Task<T> DoUntilAsync<T>(Func<Task<T>> action, TimeSpan retryInterval, Func<(T Result, Exception Ex), Task<bool>> shouldStop)
    {
        // Only the last exception is kept and rethrown as-is, not wrapped, unlike the synchronous
        // DoUntil.
        Exception toThrow;
        while (true)
        {
            try
            {
                T result = await action().ConfigureAwait(false);
                if (await shouldStop((result, null)).ConfigureAwait(false))
                {
                    return result;
                }

                await Task.Delay(retryInterval).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                toThrow = ex;
                if (await shouldStop((default, ex)).ConfigureAwait(false))
                {
                    break;
                }

                await Task.Delay(retryInterval).ConfigureAwait(false);
            }
        }

        // The throw statement resets the stack trace of the rethrown exception to this line.
        throw toThrow;
    }

    /// <summary>
    ///     Executes a task repeatedly until <paramref name="shouldStop" /> returns true for the generated result or
    ///     for a thrown exception, or the maximum number of attempts is reached.
    /// </summary>
    /// <typeparam name="T">The task result type.</typeparam>
    /// <param name="action">The task to execute.</param>
    /// <param name="retryInterval">The interval to wait in between retries.</param>
    /// <param name="shouldStop">Determines whether executions should stop.</param>
    /// <param name="maxAttemptCount">The maximum number of attempts.</param>
    public static async Task<T> DoUntilMaxAttemptCountAsync<T>(Func<Task<T>> action, TimeSpan retryInterval, Func<(T Result, Exception Ex), Task<bool>> shouldStop, int maxAttemptCount = 3)
    {
        List<Exception> exceptions = new();
        int attempted = 0;
        // The loop runs one extra pass when attempted equals maxAttemptCount, only to record the
        // max-attempt exception and leave.
        while (attempted <= maxAttemptCount)
        {
            if (attempted == maxAttemptCount)
            {
                // This synthetic exception is added even when every attempt succeeded but
                // shouldStop rejected the results, so the caller always gets an exception here.
                exceptions.Add(new Exception($"Max attempt count {maxAttemptCount} reached"));
                break;
            }
            try
            {
                T result = await action().ConfigureAwait(false);
                if (await shouldStop((result, null)).ConfigureAwait(false))
                {
                    return result;
                }

                await Task.Delay(retryInterval).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // An exception after which shouldStop says stop is thrown alone when it is the
                // only one collected; otherwise all are wrapped.
                exceptions.Add(ex);
                if (await shouldStop((default, ex)).ConfigureAwait(false))
                {
                    break;
                }

                await Task.Delay(retryInterval).ConfigureAwait(false);
            }
            attempted++;
        }

        // With one collected exception it is rethrown directly; with more an AggregateException
        // wraps them all, including the max-attempt one.
        throw exceptions.Count > 1 ? new AggregateException(exceptions) : exceptions.First();
    }
}
