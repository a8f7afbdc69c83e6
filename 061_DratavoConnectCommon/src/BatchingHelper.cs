namespace Dratavo.Connect.Common;

using System.Runtime.CompilerServices;

/// <summary>
/// Splits data into batches of a shared batch size; the size is process-wide static state, so an
/// override affects every caller.
/// </summary>
public static class BatchingHelper
{
    private static int BatchSize = 2500;

    public const int DefaultBatchSize = 2500;

    /// <summary>
    /// No validation: zero or negative values make the array-based slicing below throw when the
    /// first batch array is created or filled.
    /// </summary>
    public static void OverrideDefaultBatchSize(int batchSize)
    {
        BatchSize = batchSize;
    }

    public static async IAsyncEnumerable<IEnumerable<TObj>> SliceBatchesAsync<TObj>(
        Func<BatchingPageInfo<TObj>, Task<IReadOnlyList<TObj>>> batchedDataSource)
    {
        // Requests one more item than the batch size so a full page shows whether another page
        // follows without an extra empty query.
        var batchInfo = new BatchingPageInfo<TObj>(false, default, BatchSize + 1);
        while (true)
        {
            var items = await batchedDataSource(batchInfo).ConfigureAwait(false);
            if (items.Count == 0)
            {
                break;
            }

            // Yields a lazy view over items, so the consumer must enumerate it before the next
            // page is fetched.
            yield return items.Take(BatchSize);

            var hasMore = items.Count > BatchSize;
            if (hasMore)
            {
                // Take the last obj to use for continued paging
                // Note that the obj is retrieved before Take() (so is the last in the resulted batch.
                batchInfo = new(true, items[^1], BatchSize + 1);
            }

            if (!hasMore)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Synchronous twin of SliceBatchesAsync with the same lookahead-by-one paging contract.
    /// </summary>
    public static IEnumerable<IEnumerable<TObj>> SliceBatches<TObj>(
        Func<BatchingPageInfo<TObj>, IReadOnlyList<TObj>> batchedDataSource)
    {
        var batchInfo = new BatchingPageInfo<TObj>(false, default, BatchSize + 1);
        while (true)
        {
            var items = batchedDataSource(batchInfo);
            if (items.Count == 0)
            {
                break;
            }

            yield return items.Take(BatchSize);

            var hasMore = items.Count > BatchSize;
            if (hasMore)
            {
                // Take the last obj to use for continued paging
                // Note that the obj is retrieved before Take() (so is the last in the resulted batch.
                batchInfo = new(true, items[^1], BatchSize + 1);
            }

            if (!hasMore)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Null or empty input yields nothing; a list already within the batch size is returned as is,
    /// without copying.
    /// </summary>
    public static IEnumerable<IReadOnlyList<TObj>> SliceBatches<TObj>
        (IReadOnlyList<TObj>? objToProcess, int? overrideBatchSize = null)
    {
        if (objToProcess == null || objToProcess.Count < 1)
        {
            yield break;
        }

        var batchSize = overrideBatchSize ?? BatchSize;

        // if it can be processed in one batch, no slicing and copying is needed
        if (batchSize >= objToProcess.Count)
        {
            yield return objToProcess;
            yield break;
        }

        // The index is also advanced inside the inner loop, so each outer step starts a new batch.
        // For example, 5 items with a size of 2 give batches of 2, 2 and 1.
        for (int i = 0; i < objToProcess.Count; i++)
        {
            // initiate the array with max size of the expected batch
            var objResult = new TObj[batchSize];
            objResult[0] = objToProcess[i];
            var batchCount = 1;

            while (batchCount < objResult.Length && ++i < objToProcess.Count)
            {
                objResult[batchCount] = objToProcess[i];
                batchCount++;
            }

            if (batchCount == objResult.Length)
            {
                // the initial array size was used and filled with all the data
                yield return objResult;
            }
            else
            {
                // shrink the array size to the actual batch count and send it
                Array.Resize(ref objResult, batchCount);
                yield return objResult;
                // A short batch means the source is exhausted, so stop.
                yield break;
            }
        }
    }

    public static IEnumerable<IReadOnlyList<TObj>> SliceBatches<TObj>
        (this IEnumerable<TObj>? objToProcess, int? overrideBatchSize = null)
    {
        // Lists take the indexed path, which can return the input without copying.
        if (objToProcess is IReadOnlyList<TObj> objList)
        {
            return SliceBatches(objList, overrideBatchSize);
        }

        // Streams the sequence in one pass, so a lazy source is enumerated only once.
        return SliceBatchesEnumerable(objToProcess, overrideBatchSize);
    }

    private static IEnumerable<IReadOnlyList<TObj>> SliceBatchesEnumerable<TObj>
        (IEnumerable<TObj>? objToProcess, int? overrideBatchSize)
    {
        if (objToProcess == null)
        {
            yield break;
        }

        var batchSize = overrideBatchSize ?? BatchSize;

        using var enumerator = objToProcess.GetEnumerator();

        while (enumerator.MoveNext())
        {
            var objResult = new TObj[batchSize];
            objResult[0] = enumerator.Current;
            var batchCount = 1;

            while (batchCount < objResult.Length && enumerator.MoveNext())
            {
                objResult[batchCount] = enumerator.Current;
                batchCount++;
            }

            if (batchCount == objResult.Length)
            {
                // the initial array size was used and filled with all the data
                yield return objResult;
            }
            else
            {
                // shrink the array size to the actual batch count and send it
                Array.Resize(ref objResult, batchCount);
                yield return objResult;
                yield break;
            }
        }
    }

    /// <summary>
    /// Returns every pairing of chunks (cross product): 3 chunks by 2 chunks give 6 tuples, and an
    /// empty side gives none.
    /// </summary>
    public static List<(T1[] ids1, T2[] ids2)> Chunk<T1, T2>(IEnumerable<T1> items1, IEnumerable<T2> items2, int batchSize)
    {
        IEnumerable<T1[]> batches1 = items1.Chunk(batchSize);
        IEnumerable<T2[]> batches2 = items2.Chunk(batchSize);

        return batches1.SelectMany(
            item1 => batches2.Select(
                item2 => (item1, item2))).ToList();
    }
}
