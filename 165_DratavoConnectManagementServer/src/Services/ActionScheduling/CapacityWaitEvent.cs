using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// A simple class providing synchronizing queues functionality during increasing/decreasing of some resource capacity.
    /// It reassembles the functionality of <see cref="System.Threading.ManualResetEvent"/>, but doesn't block the thread.
    /// </summary>
    internal class CapacityWaitEvent : WaitEventBase
    {
        private object locker = new object();
        private TaskCompletionSource<bool> tcs;

        /// <summary>
        /// Locks the event, so <see cref="WaitAsync"/> will return not completed task.
        /// </summary>
        public void Lock()
        {
            // Any waiters on the previous lock are released first, then a new lock is set up.
            // Repeated Lock calls therefore wake earlier waiters instead of keeping them waiting.
            lock (locker)
            {
                if (tcs != null)
                {
                    tcs.SetResult(true);
                }
                // From here on, WaitAsync returns this new pending task until Unlock is called.
                tcs = new();
            }
        }

        /// <summary>
        /// Unlocks the event, so <see cref="WaitAsync"/> will return completed task.
        /// </summary>
        public void Unlock()
        {
            lock (locker)
            {
                if (tcs == null)
                {
                    return;
                }

                var localTcs = tcs;
                // SetResult runs continuations inline by default. Running it on the thread pool
                // keeps waiter code from executing inside this lock.
                Task.Run(() => localTcs.SetResult(true));
                // A null source means unlocked, so later waits complete at once.
                tcs = null;
            }
        }

        /// <summary>
        /// Returns a wait task which is associated with the event.
        /// </summary>
        /// <returns>Wait task.</returns>
        public override Task WaitAsync()
        {
            Task localTask;
            lock (locker)
            {
                localTask = tcs?.Task;
            }

            // When no lock is active, a completed task is returned.
            return localTask ?? Task.CompletedTask;
        }
    }
}
