namespace Dratavo.Connect.Protocols.Stacks.Snmp
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the task for every item, at most maxDegreeOfParallelism at a time; the results keep the items' order.
        /// </summary>
        public static async Task<TResult[]> ForEachAsync<TItem, TResult>(this IEnumerable<TItem> source, int maxDegreeOfParallelism, Func<TItem, Task<TResult>> task)
        {
            using var throttle = new SemaphoreSlim(maxDegreeOfParallelism);
            return await Task.WhenAll(source.Select(async item =>
            {
                await throttle.WaitAsync().ConfigureAwait(false);
                try
                {
                    return await task(item).ConfigureAwait(false);
                }
                finally
                {
                    throttle.Release();
                }
            })).ConfigureAwait(false);
        }
    }
}
