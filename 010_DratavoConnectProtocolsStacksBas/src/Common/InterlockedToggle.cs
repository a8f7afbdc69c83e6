using System.Threading;

namespace Dratavo.Connect.Common;

/// <summary>
///     Wrapper class around Interlocked.CompareExchange for booleans, allowing implicit casting to/from bool.
/// </summary>
public class InterlockedToggle
{
    /// <summary>
    /// The flag is stored as an int because Interlocked works on int. Only 0 and 1 are ever
    /// written, and 1 means true.
    /// </summary>
    private int _rawValue;

    /// <summary>
    ///     Gets the current value.
    /// </summary>
    public bool GetValue() => Interlocked.CompareExchange(ref _rawValue, 0, 0) == 1;

    /// <summary>
    ///     Sets the value to whatever is given, and returns whether it was originally enabled.
    /// </summary>
    /// <returns>Whether it was originally enabled. (The previous value)</returns>
    public bool SetValue(bool value) => Interlocked.Exchange(ref _rawValue, value ? 1 : 0) == 1;

    /// <summary>
    /// A null toggle throws here when it is converted to bool.
    /// </summary>
    public static implicit operator bool(InterlockedToggle t) => t.GetValue();
}
