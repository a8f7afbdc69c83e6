using Serilog;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Common
{
    /// <summary>
    /// Runs an action again and again, sync or async, with a fixed wait between attempts. Do and
    /// DoAsync run a fixed number of attempts and throw an AggregateException of every failure. The
    /// Until variants let a shouldStop predicate judge each result or exception. The void overloads
    /// wrap the action so that it returns null.
    /// </summary>
    public static class Retry
    {
        private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void Do(Action action, TimeSpan retryInterval, int maxAttemptCount = 3)
        {
            Do<object>(() =>
            {
                action();
                return null;
            }, retryInterval, maxAttemptCount);
        }

        public static T Do<T>(Func<T> action, TimeSpan retryInterval, int maxAttemptCount = 3)
        {
            var exceptions = new List<Exception>();

            // With the default of 3, attempt 0 runs at once and attempts 1 and 2 each follow a
            // wait; three failures give an AggregateException with three inner exceptions. With 0
            // or a negative count the action never runs and an empty AggregateException is thrown.
            for (int attempted = 0; attempted < maxAttemptCount; attempted++)
            {
                try
                {
                    if (attempted > 0)
                    {
                        // The wait comes only before retries, never before the first attempt, and
                        // Thread.Sleep blocks the calling thread.
                        Thread.Sleep(retryInterval);
                        Log.Debug("Retrying attempt {Attempted} / {MaxAttemptCount}", attempted, maxAttemptCount);
                    }

                    return action();
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }

            throw new AggregateException(exceptions);
        }

        public static async Task DoAsync(Func<Task> action, TimeSpan retryInterval, int maxAttemptCount = 3)
        {
            await DoAsync<object>(async () =>
            {
                await action().ConfigureAwait(false);
                return null;
            }, retryInterval, maxAttemptCount).ConfigureAwait(false);
        }

        public static async Task<T> DoAsync<T>(Func<Task<T>> action, TimeSpan retryInterval, int maxAttemptCount = 3)
        {
            var exceptions = new List<Exception>();

            for (int attempted = 0; attempted < maxAttemptCount; attempted++)
            {
                try
                {
                    if (attempted > 0)
                    {
                        await Task.Delay(retryInterval).ConfigureAwait(false);
                        Log.Debug("Retrying attempt {Attempted} / {MaxAttemptCount}", attempted, maxAttemptCount);
                    }

                    // The await is inside the try, so a task that faults is caught and retried
                    // just like a synchronous throw.
                    return await action().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }

            throw new AggregateException(exceptions);
        }

        /// <summary>
        /// There is no attempt limit; only shouldStop ends the loop. After a success the predicate
        /// gets the result with a null exception. After a failure it gets default(T) and the
        /// exception, and a true answer throws all the failures collected so far.
        /// </summary>
        public static T DoUntil<T>(Func<T> action, TimeSpan retryInterval, Func<(T, Exception), bool> shouldStop)
        {
            var exceptions = new List<Exception>();
            while (true)
            {
                try
                {
                    var successResult = action();
                    // This call is inside the try, so if the predicate throws here, that exception
                    // is recorded and sent to the predicate again as a failure.
                    if (shouldStop((successResult, null)))
                        return successResult;
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                    if (shouldStop((default, e)))
                        break;
                }
                
                Thread.Sleep(retryInterval);
            }

            throw new AggregateException(exceptions);
        }

        public static async Task<T> DoUntilAsync<T>(Func<Task<T>> action, TimeSpan retryInterval, Func<(T, Exception), Task<bool>> shouldStop)
        {
            // Only the latest failure is kept, and it is thrown as it is, not wrapped in an
            // AggregateException.
            Exception toThrow;
            while (true)
            {
                try
                {
                    var successResult = await action().ConfigureAwait(false);
                    if (await shouldStop((successResult, null)).ConfigureAwait(false))
                        return successResult;
                }
                catch (Exception e)
                {
                    toThrow = e;
                    if (await shouldStop((default, e)).ConfigureAwait(false))
                        break;
                }
                
                await Task.Delay(retryInterval).ConfigureAwait(false);
            }

            throw toThrow;
        }
        
        public static async Task<T> DoUntilMaxAttemptCountAsync<T>(Func<Task<T>> action, TimeSpan retryInterval, Func<(T, Exception), Task<bool>> shouldStop, int maxAttemptCount = 3)
        {
            var exceptions = new List<Exception>();
            // The loop goes up to maxAttemptCount inclusive; the last pass only records a limit
            // exception. Because of this, the interval is also waited once after the last attempt.
            for (var attempted = 0; attempted <= maxAttemptCount; attempted++)
            {
                if (attempted == maxAttemptCount)
                {
                    exceptions.Add(new Exception($"Max attempt count {maxAttemptCount} reached"));
                    break;
                }
                
                try
                {
                    var successResult = await action().ConfigureAwait(false);
                    if (await shouldStop((successResult, null)).ConfigureAwait(false))
                        return successResult;
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                    if (await shouldStop((default, e)).ConfigureAwait(false))
                        break;
                }
                
                await Task.Delay(retryInterval).ConfigureAwait(false);
            }

            // Example with a count of 3: if shouldStop always rejects the result, the only entry
            // is the limit exception, which is thrown as it is. If all three attempts throw, there
            // are 4 entries and an AggregateException is thrown.
            throw exceptions.Count > 1 ? new AggregateException(exceptions) : exceptions.First();
        }
    }
}
