/*
 * Wraps ranges of an array as ArraySegment views over the same array instead of copying, rejecting
 * ranges outside the array with IndexOutOfRangeException.
 */
using System;

namespace Dratavo.RemoteControl.Server.Protocol.Utils
{
    internal class ArrayHelper
    {
        public static ArraySegment<T> GetSubArrayWithoutCopying<T>(T[] array, int offset, int count)
        {
            // Comparing count with Length - offset rather than offset + count with Length avoids
            // int overflow for large values.
            if (offset < 0 || count < 0 || count > array.Length - offset)
            {
                throw new IndexOutOfRangeException($"offset = {offset}, count = {count}, array.Length = {array.Length}");
            }

            return new ArraySegment<T>(array, offset, count);
        }

        public static ArraySegment<T> RightOf<T>(T[] array, int offset)
        {
            return GetSubArrayWithoutCopying(array, offset, array.Length - offset);
        }
    }
}
