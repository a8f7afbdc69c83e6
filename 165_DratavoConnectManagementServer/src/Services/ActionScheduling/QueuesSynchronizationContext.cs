/*
 * Coordinates access to the queues with a one-slot SemaphoreSlim used as an async lock, plus one
 * shared wait event on which idle workers sleep. A worker that finds nothing to run calls
 * LockWorkers while holding the lock. Later unlocks by enqueuers, or calls to AskWorkersToMakeRun,
 * pulse that event and clear it, so the next idle round creates a fresh one. While an event is
 * active, TryLockQueuesByWorkerAsync hands it back instead of keeping the lock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public class QueuesSynchronizationContext
    {
        private WaitEvent? activeWaitEvent = null;
        private object waitEventLocker = new object();
        private SemaphoreSlim queuesLocker = new SemaphoreSlim(1, 1);

        public async Task LockQueuesAsync()
        {
            await this.queuesLocker.WaitAsync();
        }

        public void UnlockQueuesAndPulse()
        {
            // The lock is released before the pulse, so woken workers can take it.
            this.queuesLocker.Release();

            lock (this.waitEventLocker)
            {
                if (this.activeWaitEvent != null)
                {
                    var activeWaitEventTmp = this.activeWaitEvent;
                    this.activeWaitEvent = null;
                    activeWaitEventTmp.PulseThreadNotSafe();
                }
            }
        }

        public async Task<IWaitEvent?> TryLockQueuesByWorkerAsync()
        {
            await this.queuesLocker.WaitAsync();

            IWaitEvent? waitEvent = null;

            try
            {
                lock (this.waitEventLocker)
                {
                    waitEvent = this.activeWaitEvent;
                    return waitEvent;
                }
            }
            finally
            {
                // When an event is returned, the lock is released here; when null is returned, the
                // caller keeps the lock and must call UnlockQueuesByWorker.
                if (waitEvent != null)
                {
                    this.queuesLocker.Release();
                }
            }
        }

        public void UnlockQueuesByWorker()
        {
            this.queuesLocker.Release();
        }

        public IWaitEvent LockWorkers()
        {
            lock (this.waitEventLocker)
            {
                if (this.activeWaitEvent == null)
                {
                    // All idle workers get this same event, so one pulse reaches every one of
                    // them.
                    this.activeWaitEvent = new WaitEvent();
                }

                return this.activeWaitEvent;
            }
        }

        public void AskWorkersToMakeRun()
        {
            lock (this.waitEventLocker)
            {
                if (this.activeWaitEvent != null)
                {
                    var activeWaitEventTmp = this.activeWaitEvent;
                    this.activeWaitEvent = null;
                    activeWaitEventTmp.PulseThreadNotSafe();
                }
            }
        }
    }
}
