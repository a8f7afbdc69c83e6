using System.Threading;

namespace Dratavo.IoT.Common;

/// <summary>
///     Helper class for interlocking GET calls on a variable.
/// </summary>
public static class InterlockedHelper
{
    /// <summary>
    ///     Gets the value of an atomically set value.
    /// </summary>
    public static T GetValue<T>(ref T item) where T : class
    {
        // CompareExchange with null for both the value and the comparand never changes the field.
        // It serves as a full-fence read of the current reference.
        return Interlocked.CompareExchange(ref item, null, null);
    }

    /// <summary>
    ///     Sets the value of an atomically set value.
    /// </summary>
    public static void SetValue<T>(ref T item, T value) where T : class
    {
        Interlocked.Exchange(ref item, value);
    }

    /// <summary>
    ///     Gets the value of an atomically set value.
    /// </summary>
    public static int GetValue(ref int item)
    {
        // Comparing 0 with 0 writes only the 0 that is already there, so the value is unchanged
        // while the read is atomic and fenced.
        return Interlocked.CompareExchange(ref item, 0, 0);
    }

    /// <summary>
    ///     Sets the value of an atomically set value.
    /// </summary>
    public static void SetValue(ref int item, int value)
    {
        Interlocked.Exchange(ref item, value);
    }

    /// <summary>
    ///     Gets the value of an atomically set value.
    /// </summary>
    public static long GetValue(ref long item)
    {
        // On 32-bit processes a plain long read can tear across two words. The interlocked read
        // returns a whole value.
        return Interlocked.CompareExchange(ref item, 0, 0);
    }

    /// <summary>
    ///     Sets the value of an atomically set value.
    /// </summary>
    public static void SetValue(ref long item, long value)
    {
        Interlocked.Exchange(ref item, value);
    }

    /// <summary>
    ///     Gets the value of an atomically set value.
    /// </summary>
    public static double GetValue(ref double item)
    {
        // Double and float comparison here follows Interlocked's bitwise rules. Writing back 0
        // only happens when the stored value is already zero, so the stored value stays the same.
        return Interlocked.CompareExchange(ref item, 0, 0);
    }

    /// <summary>
    ///     Sets the value of an atomically set value.
    /// </summary>
    public static void SetValue(ref double item, double value)
    {
        Interlocked.Exchange(ref item, value);
    }
    
        /// <summary>
    ///     Gets the value of an atomically set value.
    /// </summary>
    public static float GetValue(ref float item)
    {
        return Interlocked.CompareExchange(ref item, 0, 0);
    }

    /// <summary>
    ///     Sets the value of an atomically set value.
    /// </summary>
    public static void SetValue(ref float item, float value)
    {
        Interlocked.Exchange(ref item, value);
    }
}
