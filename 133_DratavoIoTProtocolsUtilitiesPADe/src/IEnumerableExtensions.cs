/*
 * Runs an async delegate over each item of a sequence with at most a given number of calls running
 * at once. One call shares a single semaphore among all its items. Task.WhenAll enumerates the
 * query, so every item's task starts at once. Each task waits on the semaphore before running the
 * body and releases it in finally, so a faulted body still frees its slot for the rest. One
 * overload returns nothing, and the other gathers the results.
 */
namespace Dratavo.IoT.Protocols.Utilities.PADefinitions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "BCL code wont be able to add ConfigureAwait as this will break ABI.")]
    public static class IEnumerableExtensions
    {
        public static Task ForEachAsync<T>(this IEnumerable<T> source, int dop, Func<T, Task> body)
        {
            // A dop below 1 makes the SemaphoreSlim constructor throw, because its maximum count
            // must be positive.
            var semaphore = new SemaphoreSlim(dop, dop);
            return Task.WhenAll(from item in source select ProcessAsync(item, body, semaphore));
        }

        private static async Task ProcessAsync<T>(T item, Func<T, Task> body, SemaphoreSlim semaphore)
        {
            await semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                await body(item).ConfigureAwait(false);
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Task.WhenAll keeps results in source order: items a, b, c give body(a), body(b), body(c)
        /// even when c finishes first.
        /// </summary>
        public static Task<R[]> ForEachAsync<T, R>(this IEnumerable<T> source, int dop, Func<T, Task<R>> body)
        {
            var semaphore = new SemaphoreSlim(dop, dop);
            return Task.WhenAll(from item in source select ProcessAsync(item, body, semaphore));
        }

        private static async Task<R> ProcessAsync<T, R>(T item, Func<T, Task<R>> body, SemaphoreSlim semaphore)
        {
            await semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await body(item).ConfigureAwait(false);
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
