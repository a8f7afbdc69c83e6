using System.Diagnostics.CodeAnalysis;

namespace Dratavo.IoT.Common.Extensions;

/// <summary>
/// Wraps single field reads and writes in a ReaderWriterLockSlim so each access takes the lock and
/// releases it even if an exception is thrown.
/// </summary>
public static class ReaderWriterLockSlimExtensions
{
    /// <summary>
    /// Returns the value while locking the <paramref name="fieldReference"/>.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="locker"></param>
    /// <param name="fieldReference"></param>
    /// <returns></returns>
    [return: MaybeNull]
    public static T ReadPropertyLocked<T>(this ReaderWriterLockSlim locker,
        ref T? fieldReference)
    {
        // The field is read by reference inside the lock, so the returned copy reflects the value
        // at lock time.
        locker.EnterReadLock();
        try
        {
            return fieldReference;
        }
        finally
        {
            locker.ExitReadLock();
        }
    }

    /// <summary>
    /// Writes a value while locking the <paramref name="fieldReference"/>.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="locker"></param>
    /// <param name="fieldReference"></param>
    /// <param name="value"></param>
    public static void WritePropertyLocked<T>(this ReaderWriterLockSlim locker,
        ref T fieldReference, T value)
    {
        // The write lock is exclusive, so no reader sees the field mid-update under this lock.
        locker.EnterWriteLock();
        try
        {
            fieldReference = value;
        }
        finally
        {
            locker.ExitWriteLock();
        }
    }
}
