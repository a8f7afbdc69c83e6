namespace Dratavo.IoT.Common.Extensions;

/// <summary>
/// Extensions methods for <see cref="SemaphoreSlim"/> class.
/// </summary>
public static class SemaphoreSlimExtensions
{
    /// <summary>
    /// Provides an asynchronous method to aquire and release a lock.
    /// </summary>
    /// <param name="locker">The semaphore.</param>
    /// <returns>An <see cref="IDisposable"/> object the can be used to release the lock on <paramref name="locker"/> when it is disposed.</returns>
    public static async Task<IDisposable> LockAsync(this SemaphoreSlim locker)
    {
        // The releaser is created only after the wait succeeds, so disposing it never releases a
        // slot that was not taken.
        await locker.WaitAsync().ConfigureAwait(false);
        return new SemaphoreSlimReleaser(locker);
    }

    /// <summary>
    /// Provides a method to aquire and release a lock.
    /// </summary>
    /// <returns>An <see cref="IDisposable"/> object the can be used to release the lock on <paramref name="locker"/> when it is disposed.</returns>
    public static IDisposable Lock(this SemaphoreSlim locker)
    {
        locker.Wait();
        return new SemaphoreSlimReleaser(locker);
    }

    /// <summary>
    /// Represents a semaphore that can be disposed and released.
    /// </summary>
    private class SemaphoreSlimReleaser : IDisposable
    {
        private SemaphoreSlim locker;

        public SemaphoreSlimReleaser(SemaphoreSlim locker)
        {
            this.locker = locker;
        }

        /// <summary>
        /// Releases the  lock on the resource and disposes. 
        /// </summary>
        public void Dispose()
        {
            // Each Dispose calls Release, so disposing the same releaser twice frees an extra
            // slot.
            locker.Release();
        }
    }
}
