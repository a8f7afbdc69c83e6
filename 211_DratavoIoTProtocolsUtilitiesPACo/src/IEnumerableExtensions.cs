/*
 * Runs an async body over every item with at most dop bodies in flight, all sharing one semaphore;
 * the returned task finishes when all items finish and faults if any body throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public static class IEnumerableExtensions
    {
        public static Task ForEachAsync<T>(this IEnumerable<T> source, int dop, Func<T, Task> body)
        {
            var semaphore = new SemaphoreSlim(dop, dop);

            return Task.WhenAll(source.Select(item => ProcessAsync(item, body, semaphore)));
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
                // Releasing in finally frees the slot even when the body throws.
                semaphore.Release();
            }
        }
    }
}
