/*
 * Static helpers for the filter code: an ordering of timestamps by their exact value, and search,
 * prefix and suffix tests over binary blobs. Null inputs or an array shorter than the sequence
 * give -1 or false rather than throwing.
 */
using Dratavo.ExpressionFilters.Core.Binary;
using Dratavo.ExpressionFilters.Core.Timestamp;
using System.Runtime.CompilerServices;

namespace Dratavo.ExpressionFilters.Implementation.Filter
{
    internal static class FilterHelper
    {
        /// <summary>
        /// Only Exact is compared. If the left side is null or has no Exact value, the method
        /// returns -1 before it looks at the right side, so two missing values also give -1.
        /// </summary>
        public static int CompareTimestamp(Timestamp? left, Timestamp? right)
        {
            if (left is not { Exact: not null })
            {
                return -1;
            }

            if (right is not { Exact: not null })
            {
                return 1;
            }

            return DateTime.Compare(left.Exact.Value, right.Exact.Value);
        }

        /// <summary>
        /// Returns the index of the first occurrence of sequence in array, or -1 if there is none,
        /// and an empty sequence matches at 0. For example, with array 1,2,3,2,3 and sequence 2,3,
        /// n is 3 and the loop returns 1.
        /// </summary>
        public static int BinaryBlobSearch(BinaryBlob? array, BinaryBlob? sequence)
        {
            if (array is null || sequence is null || array.Length < sequence.Length)
            {
                return -1;
            }

            if (sequence.Length == 0)
            {
                return 0;
            }

            var n = array.Length - sequence.Length;
            var startByte = sequence.Value[0];
            var length = sequence.Length;

            for (var i = 0; i <= n; i++)
            {
                // The first-byte test is cheap and skips the slice comparison at most positions.
                if (startByte == array.Value[i] &&
                    array.Value.Slice(i, length).SequenceEqual(sequence.Value))
                {
                    return i;
                }
            }

            return -1;
        }

        public static bool BinaryBlobStartsWith(BinaryBlob? array, BinaryBlob? sequence)
        {
            if (array is null || sequence is null || array.Length < sequence.Length)
            {
                return false;
            }

            return sequence.Length == 0 || array.Value.Slice(0, sequence.Length).SequenceEqual(sequence.Value);
        }

        public static bool BinaryBlobEndsWith(BinaryBlob? array, BinaryBlob? sequence)
        {
            if (array is null || sequence is null || array.Length < sequence.Length)
            {
                return false;
            }

            return sequence.Length == 0 || array.Value.Slice(array.Length - sequence.Length, sequence.Length).SequenceEqual(sequence.Value);
        }
    }
}
