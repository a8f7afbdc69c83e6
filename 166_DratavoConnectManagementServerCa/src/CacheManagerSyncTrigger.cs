namespace Dratavo.Connect.ManagementServer.Cache
{
    /// <summary>
    /// Coordinates the sync loop with callers forcing a run: a trigger cuts the current delay short
    /// and the caller waits until the next run reports completion.
    /// </summary>
    internal class CacheManagerSyncTrigger
    {
        private object syncObj = new object();

        // Using RunContinuationsAsynchronously always as a general-purpose.
        // This way we can safely ignore if task result must be async or not

        // This one is used to signal automatic synchronization loop
        private bool somebodyWaitSynchronization;
        private TaskCompletionSource completionWaiter =
            new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        // This one is used to interrupt sleep
        private bool somebodyInterruptedDelay;
        private TaskCompletionSource delayCancellation =
            new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        // Waiters taken over by the run in progress
        private TaskCompletionSource runningWaiter;


        public async Task WaitAndRunSynchronizationAsync(int dbSyncFrequencyMs)
        {
            TaskCompletionSource interrupt;
            lock (syncObj)
            {
                if (somebodyInterruptedDelay)
                {
                    // Do not wait and start sync immediately
                    BeginRun();
                    return;
                }
                // Capture the current source under the lock, because the start of a run may
                // replace it once the interrupt has been consumed.
                interrupt = delayCancellation;
            }

            // Returns after the full period or as soon as a trigger completes the captured source,
            // whichever comes first.
            await Task.WhenAny(Task.Delay(dbSyncFrequencyMs), interrupt.Task);
            lock (syncObj)
            {
                BeginRun();
            }
        }

        // Called under the lock when a run starts: consumes the pending interrupt and takes over
        // the waiters registered so far, so later triggers wait for the next run.
        private void BeginRun()
        {
            if (somebodyInterruptedDelay)
            {
                somebodyInterruptedDelay = false;
                delayCancellation = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            runningWaiter = somebodyWaitSynchronization ? completionWaiter : null;
            if (somebodyWaitSynchronization)
            {
                somebodyWaitSynchronization = false;
                completionWaiter = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }

        /// <summary>
        /// This method is called from synchronizer so once it is done, we need to release everything that was
        /// waiting for this fact.
        /// </summary>
        public void CompleteSynchronization()
        {
            lock (syncObj)
            {
                // The interrupt was consumed when this run started, so a trigger arriving during
                // the run makes exactly one more run.
                if (runningWaiter == null)
                {
                    return;
                }

                // Handle long-time wait finishing
                runningWaiter.SetResult();
                runningWaiter = null;
            }
        }

        public async Task TriggerSynchronizationAndWaitAsync()
        {
            TaskCompletionSource completionWaiter;
            lock (syncObj)
            {
                // First interrupt
                if (!somebodyInterruptedDelay)
                {
                    somebodyInterruptedDelay = true;
                    delayCancellation.SetResult();
                }

                // Handle wait for long time
                somebodyWaitSynchronization = true;
                completionWaiter = this.completionWaiter;
            }

            await completionWaiter.Task;
        }
    }
}
