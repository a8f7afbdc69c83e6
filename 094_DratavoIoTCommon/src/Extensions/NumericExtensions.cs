namespace Dratavo.IoT.Common.Extensions;

/// <summary>
/// Extensions for number manipulations.
/// </summary>
public static class NumericExtensions
{
    /// <summary>
    /// Round number to the nearest <paramref name="toNearest"/>
    /// </summary>
    /// <param name="number">The number to round.</param>
    /// <param name="toNearest">The number to round the ceiling to.</param>
    /// <returns></returns>
    public static int RoundUpToNearest(int number, int toNearest)
    {
        if (toNearest <= 0)
        {
            return number;
        }

        // Rounds up to a multiple of toNearest, e.g. 7 by 5 gives 10 and -7 by 5 gives -5; zero or
        // negative steps return the number unchanged.
        return (int)Math.Ceiling((double)number / toNearest) * toNearest;
    }

    /// <summary>
    /// Round number to the nearest <paramref name="toNearest"/>
    /// </summary>
    /// <param name="number">The number to round.</param>
    /// <param name="toNearest">The number to round the ceiling to.</param>
    /// <returns></returns>
    public static int RoundDownToNearest(int number, int toNearest)
    {
        if (toNearest <= 0)
        {
            return number;
        }

        // Rounds down to a multiple, e.g. 7 by 5 gives 5 and -7 by 5 gives -10.
        return (int)Math.Floor((double)number / toNearest) * toNearest;
    }

    /// <summary>
    /// Calculates size in bytes to MB
    /// </summary>
    /// <param name="sizeInBytes"></param>
    /// <returns></returns>
    public static double BytesToMegabytes(long sizeInBytes)
    {
        // Uses 1024-based units, so 1048576 bytes gives 1.0.
        return sizeInBytes / 1024d / 1024d;
    }

    public static double BytesToKilobytes(long sizeInBytes)
    {
        return sizeInBytes / 1024d;
    }

    public static double KilobytesToMegaBytes(long sizeInBytes)
    {
        return sizeInBytes / 1024d;
    }
}
