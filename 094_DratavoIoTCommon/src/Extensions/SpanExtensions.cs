namespace Dratavo.IoT.Common.Extensions;

/// <summary>
/// Performance optimized span helper class to perform a task such as searching through a byte array
/// </summary>
public static class SpanExtensions
{
    public static bool SequenceContains(this ReadOnlySpan<byte> source, ReadOnlySpan<byte> target)
    {
        // Spans are value types; comparing one with null checks it against an empty span.
        if (source == null || target == null)
        {
            return false;
        }

        if (target.Length == 0)
        {
            // An empty target is found in any source, including an empty one.
            return true;
        }

        if (target.Length > source.Length)
        {
            return false;
        }

        // Every start position up to the last one that still fits the target is checked, e.g.
        // source 5 and target 2 checks offsets 0 to 3.
        for (int i = 0; i <= source.Length - target.Length; i++)
        {
            if (source.Slice(i, target.Length).SequenceEqual(target))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Splits array at given index
    /// </summary>
    /// <param name="array">The array to split, if null then both tuple values will be an empty <see cref="ArraySegment{T}"/></param>
    /// <param name="n">The given index</param>
    /// <param name="inclusive">Specifies whether the given index will be included in the first part or not</param>
    /// <returns>A tuple of both parts</returns>
    public static (ArraySegment<T>, ArraySegment<T>) SplitAt<T>(this T[] array, int n, bool inclusive = true)
    {
        if (array is null)
        {
            return (new(), new());
        }

        // With inclusive false the split is one earlier, e.g. n 3 on length 5 gives parts of 2 and
        // 3.
        var splitIndex = inclusive ? n : n - 1;

        // The unsigned cast also catches negative indices, which then return the whole array as
        // the first part.
        if ((uint)splitIndex > (uint)array.Length)
        {
            return (array, new());
        }

        return (new(array, 0, splitIndex), new(array, splitIndex, array.Length - splitIndex));
    }
}
