using System;

namespace Dratavo.Connect.Common.Extensions
{
    /// <summary>
    /// Provides a set of extension methods for searching and manipulating spans of data, including sequence matching
    /// and array splitting.
    /// </summary>
    public static class SpanExtensions
    {
        /// <summary>
        /// Determines whether the source span contains the specified target sequence of bytes.
        /// </summary>
        /// <param name="source">The span to search within for the target sequence.</param>
        /// <param name="target">The sequence of bytes to locate within the source span.</param>
        /// <returns>true if the target sequence is found within the source span; otherwise, false.</returns>
        public static bool SequenceContains(this ReadOnlySpan<byte> source, ReadOnlySpan<byte> target)
        {
            if (source == null || target == null)
            {
                return false;
            }

            // An empty target is treated as found in any source, matching the usual convention for
            // substring search.
            if (target.Length == 0)
            {
                return true;
            }

            if (target.Length > source.Length)
            {
                return false;
            }

            // The last start position is source.Length - target.Length, so every slice has the
            // full target length and stays in bounds.
            for (var i = 0; i <= source.Length - target.Length; i++)
            {
                if (source.Slice(i, target.Length).SequenceEqual(target))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Splits an array into two segments at the specified index, with an option to include or exclude the element
        /// at that index.
        /// </summary>
        /// <typeparam name="T">The type of the array elements.</typeparam>
        /// <param name="array">The array to split.</param>
        /// <param name="n">The zero-based index at which to split the array.</param>
        /// <param name="inclusive">true to include the element at the split index in the first segment; otherwise, false to include it in the
        /// second segment.</param>
        /// <returns>
        /// A tuple containing two ArraySegment<T> values: the first segment contains elements up to (and optionally including) index n;
        /// the second segment contains the remaining elements.
        /// </returns>
        public static (ArraySegment<T> first, ArraySegment<T> second) SplitAt<T>(this T[] array, int n, bool inclusive = true)
        {
            if (array == null)
            {
                return default;
            }

            var adjEnd = inclusive ? n : n - 1;
            // The unsigned cast turns a negative index into a large value, so one comparison
            // rejects both negative indexes and indexes past the end; in that case the whole array
            // becomes the first segment and the second is the default segment.
            if ((uint)adjEnd > (uint)array.Length)
            {
                return (array, default);
            }

            var first = new ArraySegment<T>(array, 0, adjEnd);
            // The second segment starts where the first ends, so together they cover the array
            // exactly once.
            var second = new ArraySegment<T>(array, adjEnd, array.Length - adjEnd);

            return (first, second);
        }
    }
}
