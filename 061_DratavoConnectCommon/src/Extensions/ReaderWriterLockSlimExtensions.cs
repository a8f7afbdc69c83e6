using System.Threading;

namespace Dratavo.Connect.Common.Extensions
{
    /// <summary>
    /// Adds extensions for ReaderWriterLockSlim.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        /// <summary>
        /// Locks the field, with a read lock, for the duration of the get.
        /// </summary>
        /// <typeparam name="T">The type of the field.</typeparam>
        /// <param name="locker">The <see cref="ReaderWriterLockSlim"/> reference.</param>
        /// <param name="fieldReference">The field reference.</param>
        /// <returns>The value assigned to the given generic field reference.</returns>
        public static T ReadPropertyLocked<T>(this ReaderWriterLockSlim locker, ref T fieldReference)
        {
            // Passing the field by ref reads the caller's own storage while the read lock is held,
            // so a multi-word value cannot be read halfway through a write.
            locker.EnterReadLock();
            try
            {
                return fieldReference;
            }
            finally
            {
                // The finally block releases the lock even if the read throws, so later writers
                // are not blocked forever.
                locker.ExitReadLock();
            }
        }

        /// <summary>
        /// Locks the field, with a write lock, for the duration of the assignment.
        /// </summary>
        /// <typeparam name="T">The type of the field.</typeparam>
        /// <param name="locker">The <see cref="ReaderWriterLockSlim"/> reference.</param>
        /// <param name="fieldReference">The field reference.</param>
        /// <param name="value">The value to set the field to.</param>
        public static void WritePropertyLocked<T>(this ReaderWriterLockSlim locker, ref T fieldReference, T value)
        {
            // Holding the write lock excludes every reader and writer while the caller's field is
            // assigned through the ref.
            locker.EnterWriteLock();
            try
            {
                fieldReference = value;
            }
            finally
            {
                // The lock is exited in finally so a failed assignment does not leave it held.
                locker.ExitWriteLock();
            }
        }
    }
}
