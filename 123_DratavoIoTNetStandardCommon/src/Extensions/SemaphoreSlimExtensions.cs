/*
 * Turns waiting on a SemaphoreSlim into a disposable handle, so a using block releases the
 * semaphore when it ends, even if the block throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.NetStandardCommon.Extensions
{
    public static class SemaphoreSlimExtensions
    {
        private class SemaphoreSlimReleaser : IDisposable
        {
            private SemaphoreSlim locker;

            public SemaphoreSlimReleaser( SemaphoreSlim locker ) 
            {
                this.locker = locker;
            }

            public void Dispose()
            {
                // Each Dispose call releases once, so the handle must be disposed exactly once.
                locker.Release();
            }
        }

        public static async Task<IDisposable> LockAsync( this SemaphoreSlim locker )
        {
            await locker.WaitAsync().ConfigureAwait( false );
            return new SemaphoreSlimReleaser( locker );
        }

        public static IDisposable Lock( this SemaphoreSlim locker )
        {
            locker.Wait();
            return new SemaphoreSlimReleaser( locker );
        }
    }
}
