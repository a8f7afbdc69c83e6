using System;
using System.Collections.ObjectModel;
using System.Reflection;
using Serilog;

namespace Dratavo.Connect.Common;

/// <summary>
///     Provides an array segment inspired by <see cref="ArraySegment" />, whose count of items can be changed
///     after creation.
/// </summary>
/// <remarks>
///     Changes to the count are synchronized, and are rejected when the count would fall below zero or run past the
///     end of the wrapped array.
/// </remarks>
public class DynamicArraySegment<T>
{
    /// <summary>
    /// The logger is tagged with the closed generic type, so log entries show which element type
    /// raised them.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod().DeclaringType);

    // Current array in the segment.
    private T[] array;

    // Current offset in the segment of the array.
    private int offset;

    // Count of data in the array segment.
    private int count;

    // Lock object for thread synchronization.
    private readonly object countLock = new object();

    /// <summary>
    /// This is a read-only view over the whole wrapped array, not just the segment. Writes made
    /// through the original array still show through it.
    /// </summary>
    public ReadOnlyCollection<T> Arr => Array.AsReadOnly(array);
    public int Offset => offset;
    public int Count => count;

    /// <summary>
    ///     Creates a new <see cref="DynamicArraySegment{T}" /> to wrap <see cref="System.Array" />.
    /// </summary>
    /// <param name="array">Array that is wrapped around.</param>
    /// <param name="offset">Offset in the array that the segment starts.</param>
    /// <param name="count">Count of the items in the segment.</param>
    public DynamicArraySegment(T[] array, int offset, int count)
    {
        if (array == null)
        {
            throw new ArgumentNullException("Cannot have a null Array provided.");
        }

        if (offset < 0 || count < 0)
        {
            throw new ArgumentOutOfRangeException("Cannot have count or offset provided to be less than zero.");
        }

        if (offset + count > array.Length)
        {
            throw new ArgumentOutOfRangeException("Cannot have the sum of count and offset be greater than the array length.");
        }

        // Fields are assigned only after every check has passed, so a rejected call never leaves a
        // partly built instance.
        this.array = array;
        this.offset = offset;
        this.count = count;
    }

    /// <summary>
    ///     Creates an empty <see cref="DynamicArraySegment{T}" /> starting at offset, grown with IncrementCount.
    /// </summary>
    public DynamicArraySegment(T[] array, int offset)
        : this(array, offset, 0)
    {
    }

    /// <summary>
    ///     Creates an <see cref="DynamicArraySegment{T}" /> wrapping the entire target array.
    /// </summary>
    /// <param name="array">Array that is wrapped around.</param>
    public DynamicArraySegment(T[] array)
        : this(array, 0, array.Length)
    {
    }

    /// <summary>
    ///     Creates a new <see cref="DynamicArraySegment{T}" /> wrapping an <see cref="ArraySegment{T}" />.
    /// </summary>
    /// <param name="arraySegment">Segment being used to back the <see cref="DynamicArraySegment{T}" />.</param>
    public DynamicArraySegment(ArraySegment<T> arraySegment)
        : this(arraySegment.Array, arraySegment.Offset, arraySegment.Count)
    {
    }

    /// <summary>
    ///     Increments the values count in the segment of the array.
    /// </summary>
    /// <param name="i">Amount to increment values count by, 1 by default.</param>
    /// <returns>Boolean indicating if it was successful in incrementing the count.</returns>
    public bool IncrementCount(int i = 1)
    {
        lock (countLock)
        {
            return ChangeCount(count + i);
        }
    }

    /// <summary>
    ///     Decrements the values count in the segment of the array.
    /// </summary>
    /// <param name="i">Amount to decrement values count by, 1 by default.</param>
    /// <returns>Boolean indicating if it was successful in decrementing the count.</returns>
    public bool DecrementCount(int i = 1)
    {
        lock (countLock)
        {
            return ChangeCount(count - i);
        }
    }

    /// <summary>
    ///     Changes the count on the segment with supplied new value.
    /// </summary>
    /// <param name="newCount">New count that is being attempted to be set.</param>
    /// <returns>Boolean indicating if it was successful in setting the new count.</returns>
    private bool ChangeCount(int newCount)
    {
        // The bounds check and the assignment share one lock. Without it, two callers could each
        // pass the check against the same old count and then overwrite each other's result.
        lock (countLock)
        {
            // Have to take into account location in the array when checking count.
            if (offset + newCount > array.Length || newCount < 0)
            {
                Log.Warning("Count cannot be higher than the array's length or less than zero: {NewCount}.", newCount);
                // Out-of-range requests leave the count unchanged and are reported through the
                // return value rather than an exception.
                return false;
            }

            count = newCount;
        }

        return true;
    }

    /// <summary>
    ///     Provides the current data as a <see cref="ArraySegment{T}" />.
    /// </summary>
    public ArraySegment<T> ToArraySegment()
    {
        // The new ArraySegment shares the same array rather than copying it. Later changes to the
        // count do not affect segments already handed out.
        return new ArraySegment<T>(array, offset, count);
    }

    /// <summary>
    ///     Converts the array segment to a string, dependant on the underlying array being character type.
    /// </summary>
    /// <returns>String representation of the array segment data.</returns>
    public override string ToString()
    {
        // Only char arrays can be turned into text. Every other element type throws, so callers
        // must not rely on ToString for logging generic segments.
        if (typeof(T) == typeof(char))
        {
            return new string(array as char[], offset, count);
        }

        throw new TypeLoadException($"Array of {typeof(T)} cannot be converted to string.");
    }
}
