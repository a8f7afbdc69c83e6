using System;

namespace Dratavo.Connect.Common.Extensions
{
    /// <summary>
    /// Numeric helper methods.
    /// </summary>
    public static class NumericExtensions
    {
        /// <summary>
        /// Converts a bytes value to kilobytes.
        /// </summary>
        /// <param name="sizeInBytes">The size in bytes.</param>
        /// <returns>The size in kilobytes.</returns>
        public static double BytesToKilobytes(long sizeInBytes)
        {
            return sizeInBytes / 1024d;
        }

        /// <summary>
        /// Converts a kilobytes value to megabytes.
        /// </summary>
        /// <param name="sizeInBytes">The size in bytes.</param>
        /// <returns>The size in megabytes.</returns>
        public static double KilobytesToMegaBytes(this long sizeInBytes)
        {
            return sizeInBytes / 1024d;
        }

        /// <summary>
        /// Converts a bytes value to megabytes.
        /// </summary>
        /// <param name="sizeInBytes">The size in bytes.</param>
        /// <returns>The size in megabytes as a double.</returns>
        public static double BytesToMegabytes(this long sizeInBytes)
        {
            // Divides twice by 1024, so 1,048,576 bytes gives 1.0.
            return sizeInBytes / 1024d / 1024d;
        }

        /// <summary>
        /// Rounds a number up to the nearest multiple of the the given number.
        /// </summary>
        /// <param name="number">The number to round.</param>
        /// <param name="toNearest">The number to round to.</param>
        /// <returns>The rounded number.</returns>
        public static int RoundUpToNearest(int number, int toNearest)
        {
            // A zero divisor would divide by zero and a negative one has no sensible multiple, so
            // the number is returned unchanged.
            if (toNearest <= 0)
            {
                return number;
            }

            // Rounds the quotient up, then multiplies back. For example, 10 to the nearest 4 gives
            // ceil(2.5) = 3, so the result is 12. For a negative number, rounding goes towards
            // zero: -10 to the nearest 4 gives ceil(-2.5) = -2, so the result is -8.
            return (int)Math.Ceiling((double)number / toNearest) * toNearest;
        }

        /// <summary>
        ///  Rounds a number down to the nearest multiple of the given number.
        /// </summary>
        /// <param name="number">The number to round.</param>
        /// <param name="toNearest">The number to round to.</param>
        /// <returns>The rounded number.</returns>
        public static int RoundDownToNearest(int number, int toNearest)
        {
            if (toNearest <= 0)
            {
                return number;
            }

            // Rounds the quotient down, then multiplies back. For example, 10 to the nearest 4
            // gives floor(2.5) = 2, so the result is 8; -10 gives floor(-2.5) = -3, so the result
            // is -12.
            return (int)Math.Floor((double)number / toNearest) * toNearest;
        }
    }
}
