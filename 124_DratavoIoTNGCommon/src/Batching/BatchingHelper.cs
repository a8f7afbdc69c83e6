/*
 * Splits two sequences into batches of at most batchSize items and returns every combination of
 * one batch from each.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.NGCommon.Batching
{
    public static class BatchingHelper
    {
        public static List<(T1[], T2[])> Chunk<T1, T2>(IEnumerable<T1> items1, IEnumerable<T2> items2, int batchSize)
        {
            var batches1 = items1.Chunk(batchSize);
            var batches2 = items2.Chunk(batchSize);
            // A cross product, not a zip: 3 batches and 2 batches give 6 tuples.
            return batches1.SelectMany(item1 => batches2.Select(item2 => (item1, item2))).ToList();
        }
    }
}
