using System;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Cache;

/// <summary>
/// A helper class for the <see cref="CacheManager"/> class, to handle the synchronization triggers.
/// This implementation allow waiting, passively, for the synchronization to end after trigger it.
/// </summary>
internal class CacheManagerSyncTrigger
{
    /// <summary>
    /// All flags and both completion sources are read and swapped only under this lock, so a
    /// trigger and a completion never see a half-reset state.
    /// </summary>
    private readonly object syncObj = new();
    /// <summary>
    /// Continuations run asynchronously so that SetResult, called inside the lock, never runs a
    /// waiter's code while the lock is held.
    /// </summary>
    private TaskCompletionSource completionWaiter = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private bool somebodyWaitSynchronization;

    private TaskCompletionSource delayCancellation =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    private bool somebodyInterruptedDelay;

    // Waiters taken over by the run in progress
    private TaskCompletionSource? runningWaiter;

    /// <summary>
    /// Wait for the synchronization delay with a <paramref name="dbSyncFrequencyMs" /> period,
    /// and continue running when the delay ends or when someone interrupt the delay to start the synchronization.
    /// </summary>
    public async Task WaitAndRunSynchronizationAsync(int dbSyncFrequencyMs)
    {
        TaskCompletionSource delayCancellationWaiter;

        lock (syncObj)
        {
            if (somebodyInterruptedDelay)
            {
                // avoid going inside the delay if somebody already interrupt the delay between loops.
                BeginRun();
                return;
            }

            delayCancellationWaiter = delayCancellation;
        }

        // The interrupt source is captured under the lock; a trigger that lands after the capture
        // still completes this same instance and ends the wait early.
        await Task.WhenAny(Task.Delay(dbSyncFrequencyMs), delayCancellationWaiter.Task);
        lock (syncObj)
        {
            BeginRun();
        }
    }

    // Called under the lock when a run starts: consumes the pending interrupt and takes over the
    // waiters registered so far, so later triggers wait for the next run.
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
    /// Indicate to someone triggering synchronization that the synchronization is complete.
    /// </summary>
    public void CompleteSynchronization()
    {
        lock (syncObj)
        {
            // The interrupt was consumed when this run started, so a trigger arriving during the
            // run makes exactly one more run.
            if (runningWaiter != null)
            {
                // notify that the synchronization is completed
                // Every caller that joined before this run started shares one source and is
                // released together by this single SetResult.
                runningWaiter.SetResult();
                runningWaiter = null;
            }
        }
    }

    /// <summary>
    /// Trigger synchronization and wait for the loop to complete before returning result.
    /// </summary>
    public async Task TriggerSynchronizationAndWaitAsync()
    {
        TaskCompletionSource waiter;

        lock (syncObj)
        {
            // wake up the synchronization manually only first time, to avoid multiple synchronizations if its already triggered.
            if (!somebodyInterruptedDelay)
            {
                somebodyInterruptedDelay = true;
                // SetResult runs only while the flag is false, and the flag is cleared together
                // with the source replacement, so it never hits an already-completed source.
                delayCancellation.SetResult();
            }

            // return async waiter
            somebodyWaitSynchronization = true;
            // Taken under the same lock as the flag, so a completion cannot replace the source
            // between setting the flag and reading it.
            waiter = completionWaiter;
        }

        await waiter.Task;
    }
}
