using System;

namespace Dratavo.Utilities
{
    /// <summary>
    /// Holds a lock until it is released or disposed.
    /// </summary>
    public interface ILockHolder : IDisposable
    {
        /// <summary>
        /// Releases the lock.
        /// </summary>
        void Release();
    }
}
