/*
 * Wraps Interlocked so reference and numeric fields can be read and written atomically with a full
 * memory fence, including long and double, whose plain reads can tear on 32-bit platforms.
 */
namespace Dratavo.Connect.Common;

public static class InterlockedHelper
{
    /// <summary>
    /// A read is a compare-exchange whose replacement equals its comparand, so the field never
    /// changes but its current value comes back atomically.
    /// </summary>
    public static T GetValue<T>(ref T item) where T : class => Interlocked.CompareExchange(ref item, null, null);
    public static void SetValue<T>(ref T item, T value) where T : class => Interlocked.Exchange(ref item, value);
    public static int GetValue(ref int item) => Interlocked.CompareExchange(ref item, 0, 0);
    public static void SetValue(ref int item, int value) => Interlocked.Exchange(ref item, value);
    public static long GetValue(ref long item) => Interlocked.CompareExchange(ref item, 0, 0);
    public static void SetValue(ref long item, long value) => Interlocked.Exchange(ref item, value);
    public static double GetValue(ref double item) => Interlocked.CompareExchange(ref item, 0, 0);
    public static void SetValue(ref double item, double value) => Interlocked.Exchange(ref item, value);
    public static float GetValue(ref float item) => Interlocked.CompareExchange(ref item, 0, 0);
    public static void SetValue(ref float item, float value) => Interlocked.Exchange(ref item, value);
}
