using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// A simple class providing synchronizing queues functionality.
    /// It reassembles the functionality of <see cref="System.Threading.ManualResetEvent"/>, but doesn't block current thread.
    /// </summary>
    public class QueueWaitEvent : WaitEventBase
    {
        private object locker = new object();
        private TaskCompletionSource<bool> tcs;

        /// <summary>
        /// Locks the event, so <see cref="WaitAsync"/> will return not completed task. It has no affect if the event is already locked.
        /// </summary>
        public void Lock()
        {
            lock (locker)
            {
                // Keeps the existing pending task, so every waiter shares one lock until Unlock is
                // called.
                if (tcs == null)
                {
                    tcs = new();
                }
            }
        }

        /// <summary>
        /// Unlocks the event, so <see cref="WaitAsync"/> will return completed task.
        /// It has no affect if the event is already unlocked.
        /// </summary>
        public void Unlock()
        {
            lock (locker)
            {
                if (tcs != null)
                {
                    var localTcs = tcs;
                    // The field is cleared before completion is scheduled, so a WaitAsync call
                    // made afterwards gets a completed task.
                    tcs = null;
                    // Completing on the thread pool keeps waiter continuations from running inside
                    // this lock.
                    Task.Run(() => localTcs.SetResult(true));
                }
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

            // A null source means unlocked, so the returned task is already completed.
            return localTask ?? Task.CompletedTask;
        }
    }
}
