using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.Extensions
{
    /// <summary>
    /// Provides lock extension methods for the SemaphoreSlim class.
    /// </summary>
    public static class SemaphoreSlimExtensions
    {
        /// <summary>
        /// Asynchronously acquires a lock on the specified SemaphoreSlim instance and returns a disposable object that
        /// releases the lock when disposed.
        /// </summary>
        /// <param name="locker">The SemaphoreSlim instance to lock. Cannot be null.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public static async Task<IDisposable> LockAsync(this SemaphoreSlim locker)
        {
            // If waiting fails or is cancelled, no releaser is created, so nothing is released for
            // a slot that was never taken.
            await locker.WaitAsync().ConfigureAwait(false);
            return new SemaphoreSlimReleaser(locker);
        }

        /// <summary>
        /// Asynchronously acquires a lock on the specified SemaphoreSlim instance using the provided cancellation
        /// token.
        /// </summary>
        /// <param name="locker">The SemaphoreSlim instance to lock.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the lock operation.</param>
        /// <returns>An IDisposable that releases the lock when disposed.</returns>
        public static async Task<IDisposable> LockAsync(this SemaphoreSlim locker, CancellationToken cancellationToken)
        {
            // Cancellation throws out of WaitAsync before the semaphore is entered, so the caller
            // never gets a releaser in that case.
            await locker.WaitAsync(cancellationToken).ConfigureAwait(false);
            return new SemaphoreSlimReleaser(locker);
        }

        /// <summary>
        /// Blocks the current thread until the semaphore is acquired.
        /// </summary>
        /// <param name="locker">The SemaphoreSlim instance to lock.</param>
        /// <returns>An IDisposable that releases the lock when disposed.</returns>
        public static IDisposable Lock(this SemaphoreSlim locker)
        {
            locker.Wait();
            return new SemaphoreSlimReleaser(locker);
        }

        /// <summary>
        /// Blocks the current thread until the semaphore is acquired.
        /// </summary>
        /// <param name="locker">The SemaphoreSlim instance to lock.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the lock operation.</param>
        /// <returns>An IDisposable that releases the lock when disposed.</returns>
        public static IDisposable Lock(this SemaphoreSlim locker, CancellationToken cancellationToken)
        {
            // This blocks the calling thread; a cancelled token throws before the semaphore is
            // entered.
            locker.Wait(cancellationToken);
            return new SemaphoreSlimReleaser(locker);
        }

        /// <summary>
        /// Returned by every Lock method so a using block releases exactly the slot it acquired.
        /// </summary>
        private sealed class SemaphoreSlimReleaser : IDisposable
        {
            private SemaphoreSlim _locker;

            public SemaphoreSlimReleaser(SemaphoreSlim locker)
            {
                _locker = locker;
            }

            public void Dispose()
            {
                // Swapping the field to null atomically means only the first Dispose call releases
                // the semaphore; repeated or concurrent calls do nothing.
                var locker = Interlocked.Exchange(ref _locker, null);
                locker?.Release();
            }
        }
    }
}
