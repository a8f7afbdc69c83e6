/*
 * A reader-writer lock in which readers block their thread while a writer waits asynchronously on
 * a one-slot semaphore. Only one writer gets past the semaphore at a time. That writer then blocks
 * inside the monitor until the active readers leave. Both counts are read and changed only under
 * _readWriteLock, and Monitor.Wait and PulseAll pass the turns between readers and the writer.
 * Each Enter call must be paired with its Exit call, and a holder must not enter again.
 */
namespace Dratavo.IoT.Common
{
    public sealed class ReaderAsyncWriterLock
    {
        private readonly SemaphoreSlim _writeSemaphore = new SemaphoreSlim(1, 1);
        private readonly object _readWriteLock = new object();
        private int _readerCount;
        private int _currentWritingCount;


        public void EnterReadLock()
        {
            lock (_readWriteLock)
            {
                // The count is checked again after each wake-up, because PulseAll wakes every
                // waiter whether or not the writer is done.
                while (_currentWritingCount > 0)
                {
                    Monitor.Wait(_readWriteLock);
                }

                _readerCount++;
            }
        }

        public void ExitReadLock()
        {
            lock (_readWriteLock)
            {
                _readerCount--;

                // Only the last reader out sends a pulse, which wakes a writer waiting for the
                // reader count to reach zero.
                if (_readerCount == 0)
                {
                    Monitor.PulseAll(_readWriteLock);
                }
            }
        }

        //It means we cannot use Recursion
        public async Task EnterWriteLockAsync(CancellationToken cancellationToken = default)
        {
            //Only 1 One can use _writeSemaphore
            await _writeSemaphore.WaitAsync(cancellationToken);
            
            lock (_readWriteLock)
            {
                // The writer is counted before it waits, so readers that arrive from now on block
                // even while earlier readers are still finishing.
                _currentWritingCount++;
                while (_readerCount > 0)
                {
                    Monitor.Wait(_readWriteLock);
                }
            }
        }

        public void ExitWriteLock()
        {
            lock (_readWriteLock)
            {
                _currentWritingCount--;

                // The pulse wakes the readers held back by the writer count. The semaphore is
                // released after the monitor is left, which lets the next queued writer in.
                Monitor.PulseAll(_readWriteLock);
            }
            _writeSemaphore.Release();
        }
    }
}
