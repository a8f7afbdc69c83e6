/*
 * A reader/writer lock with timeouts, taken through lease structs that release it on Dispose; many
 * readers may hold it at once, but a writer holds it alone. A writer first passes a one-slot
 * semaphore, then raises writerCount under the shared monitor, which holds back new readers, and
 * waits for current readers to drain. Readers wait on the same monitor while writerCount is above
 * zero. Every wait is bounded by the caller's timeout and throws TimeoutException when it runs
 * out. The lock is not reentrant: a thread holding one kind of lease that asks for the other waits
 * on itself until its timeout.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common
{
    public sealed class ReaderAsyncWriterLock : IDisposable
    {
        /// <summary>
        /// Admits one writer at a time. writerCount is raised only after this semaphore is taken
        /// and lowered before it is released, so writerCount never exceeds 1.
        /// </summary>
        private readonly SemaphoreSlim writeSemaphore = new SemaphoreSlim(1, 1);
        private readonly object readWriteLock = new object();

        private int readerCount;
        private int writerCount;
        private bool isDisposed;

        // ---- scoped lease helpers ----

        public ReadLockLease EnterReadScope(TimeSpan timeout)
        {
            ThrowIfDisposed();
            EnterReadLock(timeout);
            return new ReadLockLease(this);
        }

        public WriteLockLease EnterWriteScope(TimeSpan timeout)
        {
            ThrowIfDisposed();
            EnterWriteLock(timeout);
            return new WriteLockLease(this);
        }

        /// <summary>
        /// Awaits write admission before entering the critical section so thread-affinity-sensitive
        /// work can run without blocking the calling thread. Throws TimeoutException if the semaphore
        /// is not acquired within the timeout, or if waiting for readers to drain exceeds the timeout.
        /// </summary>
        public async ValueTask<WriteLockLease> EnterWriteScopeAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            // Only the semaphore wait here is asynchronous. Inside EnterWriteLockAsync, the wait
            // for readers to drain runs synchronously under the monitor.
            await EnterWriteLockAsync(timeout, cancellationToken).ConfigureAwait(false);
            return new WriteLockLease(this);
        }

        public void Dispose()
        {
            lock (readWriteLock)
            {
                if (isDisposed) return;

                // Disposing while a lease is outstanding throws and leaves the lock usable. A
                // second Dispose after a successful one returns quietly.
                if (readerCount != 0 || writerCount != 0)
                    throw new InvalidOperationException("Cannot dispose while lock is held.");

                isDisposed = true;
            }

            writeSemaphore.Dispose();
        }

        // ---- internal enter/exit ----

        private void EnterReadLock(TimeSpan timeout)
        {
            var timeoutMs = ValidateTimeout(timeout);
            var watch = Stopwatch.StartNew();

            lock (readWriteLock)
            {
                ThrowIfDisposedUnderLock();

                // This is a loop, not an if: PulseAll wakes every waiter, and another writer may
                // raise writerCount again before this thread reacquires the monitor.
                while (writerCount > 0)
                {
                    // The remaining time is recomputed on each wake. Example: with a 100 ms
                    // timeout and a wake at 70 ms while a writer remains, the next Wait gets 30
                    // ms.
                    var remainingMs = timeoutMs - (int)watch.ElapsedMilliseconds;
                    if (remainingMs <= 0 || !Monitor.Wait(readWriteLock, remainingMs))
                        throw new TimeoutException("Timeout while waiting to enter read lock.");
                }

                readerCount++;
            }
        }

        private void ExitReadLock()
        {
            lock (readWriteLock)
            {
                if (readerCount <= 0)
                    throw new SynchronizationLockException("Read lock exit called without a matching enter.");

                readerCount--;
                // Only the last reader pulses, which wakes a writer waiting for the drain. Waiting
                // readers also wake, but they go back to waiting while writerCount is set.
                if (readerCount == 0)
                    Monitor.PulseAll(readWriteLock);
            }
        }

        private async Task EnterWriteLockAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            var timeoutMs = ValidateTimeout(timeout);
            // One budget covers both the semaphore wait and the reader drain. With a 100 ms
            // timeout, if the semaphore takes 70 ms, readers have 30 ms left to exit.
            var stopwatch = Stopwatch.StartNew();

            // Cancellation or a timeout here throws before the semaphore is held, so there is
            // nothing to undo.
            if (!await writeSemaphore.WaitAsync(timeout, cancellationToken).ConfigureAwait(false))
                throw new TimeoutException("Timeout while waiting for write semaphore.");

            var acquired = false;
            var writerCountIncremented = false;
            try
            {
                lock (readWriteLock)
                {
                    ThrowIfDisposedUnderLock();
                    cancellationToken.ThrowIfCancellationRequested();

                    // writerCount is raised before the drain, so from this point new readers block
                    // while current readers finish.
                    writerCount++;
                    writerCountIncremented = true;

                    while (readerCount > 0)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        var remainingMs = timeoutMs - (int)stopwatch.ElapsedMilliseconds;
                        if (remainingMs <= 0)
                            throw new TimeoutException("Timeout while waiting for readers to exit.");

                        // Waits in slices of at most 50 ms and ignores Wait's result, so the
                        // deadline and cancellation are rechecked. For example, 120 ms remaining
                        // becomes waits of 50, 50 and 20 ms before the timeout throws.
                        var waitSliceMs = Math.Min(remainingMs, 50);
                        Monitor.Wait(readWriteLock, waitSliceMs);
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    acquired = true;
                }
            }
            catch
            {
                lock (readWriteLock)
                {
                    // Undoes writerCount only if this call raised it and did not finish, then
                    // pulses so readers blocked on writerCount can retry.
                    if (!acquired && writerCountIncremented && writerCount > 0)
                    {
                        writerCount--;
                        Monitor.PulseAll(readWriteLock);
                    }
                }

                // Releasing on failure leaves the semaphore free for the next writer after a
                // timeout or cancellation.
                writeSemaphore.Release();
                throw;
            }
        }

        private void EnterWriteLock(TimeSpan timeout)
        {
            ThrowIfDisposed();
            var timeoutMs = ValidateTimeout(timeout);
            var stopwatch = Stopwatch.StartNew();

            if (!writeSemaphore.Wait(timeout))
                throw new TimeoutException("Timeout while waiting for write semaphore.");

            var acquired = false;
            var writerCountIncremented = false;
            try
            {
                lock (readWriteLock)
                {
                    ThrowIfDisposedUnderLock();
                    writerCount++;
                    writerCountIncremented = true;

                    while (readerCount > 0)
                    {
                        var remainingMs = timeoutMs - (int)stopwatch.ElapsedMilliseconds;
                        if (remainingMs <= 0 || !Monitor.Wait(readWriteLock, remainingMs))
                            throw new TimeoutException("Timeout while waiting for readers to exit.");
                    }
                    acquired = true;
                }
            }
            catch
            {
                lock (readWriteLock)
                {
                    if (!acquired && writerCountIncremented && writerCount > 0)
                    {
                        writerCount--;
                        Monitor.PulseAll(readWriteLock);
                    }
                }

                writeSemaphore.Release();
                throw;
            }
        }

        private void ExitWriteLock()
        {
            lock (readWriteLock)
            {
                if (writerCount <= 0)
                    throw new SynchronizationLockException("Write lock exit called without a matching enter.");

                writerCount--;
                Monitor.PulseAll(readWriteLock);
            }

            writeSemaphore.Release();
        }

        private static int ValidateTimeout(TimeSpan timeout)
        {
            // A zero timeout is allowed and means try once: a read enter then succeeds only if no
            // writer is present. Values above int.MaxValue ms are rejected because Monitor.Wait
            // takes int milliseconds.
            if (timeout < TimeSpan.Zero || timeout == Timeout.InfiniteTimeSpan)
                throw new ArgumentOutOfRangeException(nameof(timeout), "Timeout must be finite and non-negative.");

            if (timeout > TimeSpan.FromMilliseconds(int.MaxValue))
                throw new ArgumentOutOfRangeException(nameof(timeout), $"Timeout must be <= {int.MaxValue} ms.");

            return (int)timeout.TotalMilliseconds;
        }

        private void ThrowIfDisposed()
        {
            if (Volatile.Read(ref isDisposed))
                throw new ObjectDisposedException(nameof(ReaderAsyncWriterLock));
        }

        private void ThrowIfDisposedUnderLock()
        {
            if (isDisposed)
                throw new ObjectDisposedException(nameof(ReaderAsyncWriterLock));
        }

        public readonly struct ReadLockLease : IDisposable
        {
            /// <summary>
            /// owner is null in default(ReadLockLease), so disposing a default lease does nothing.
            /// </summary>
            private readonly ReaderAsyncWriterLock? owner;
            internal ReadLockLease(ReaderAsyncWriterLock owner)
            {
                this.owner = owner;
            }
            public void Dispose()
            {
                owner?.ExitReadLock();
            }
        }

        public readonly struct WriteLockLease : IDisposable, IAsyncDisposable
        {
            private readonly ReaderAsyncWriterLock? owner;
            internal WriteLockLease(ReaderAsyncWriterLock owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                owner?.ExitWriteLock();
            }

            /// <summary>
            /// Completes synchronously after the ordinary exit, which lets the lease be used with
            /// await using.
            /// </summary>
            public ValueTask DisposeAsync()
            {
                Dispose();
                return ValueTask.CompletedTask;
            }
        }
    }
}
