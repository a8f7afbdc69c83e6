using System;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.Connect.Common.Timers;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow
{
    /// <summary>
    /// Provides delay functionality for device workflows.
    /// </summary>
    internal class DeviceWorkFlowDelayService : IDisposable
    {
        /// <summary>
        /// Holds contextual data for delays that could have been cancelled with the CancellationToken given to the Delay method.
        /// </summary>
        private class DelayItemCancelContext
        {
            private readonly Common.Timers.TimeoutTimersCollection<DelayItem> timer;

            /// <summary>
            /// The actual delay item that is used for the delay.
            /// It is set while the DelayItemCancelContext is locked, after the cancellation registration.
            /// If the token is cancelled before it is set, the value is null and cancelling does nothing.
            /// </summary>
            public DelayItem DelayItem;

            /// <summary>
            /// Initializes a new DelayItemCancelContext.
            /// </summary>
            public DelayItemCancelContext(Common.Timers.TimeoutTimersCollection<DelayItem> timer)
            {
                this.timer = timer;
            }

            /// <summary>
            /// Cancels the underlying DelayItem.
            /// </summary>
            public void Cancel()
            {
                // Read once into a local so the null check and the two calls below use the same
                // item.
                DelayItem delayItem = DelayItem;
                if (delayItem != null)
                {
                    // Removed from the timer before cancelling so the expiry callback does not
                    // later try to complete an item whose task is already cancelled; if both race,
                    // TrySet* lets only the first result win.
                    timer.RemoveItem(delayItem);
                    delayItem.Cancel();
                }
            }
        }

        private readonly TimeoutTimersCollection<DelayItem> delayTimer;

        /// <summary>
        /// Initializes a new DeviceWorkFlowDelayService.
        /// </summary>
        public DeviceWorkFlowDelayService(string id, int delayTimerGranularitySec)
        {
            // Every expired item is completed by the timer's callback; items are grouped at
            // delayTimerGranularitySec resolution.
            delayTimer = new TimeoutTimersCollection<DelayItem>(id, new DefaultTimeTimerFactory(), delayItem => delayItem.Complete(), delayTimerGranularitySec);
            delayTimer.Init();
        }

        /// <summary>
        /// Represents a device workflow delay.
        /// </summary>
        private class DelayItem
        {
            private readonly TaskCompletionSource taskCompletionSource;
            private readonly CancellationTokenRegistration? cancellationTokenRegistration;

            /// <summary>
            /// Initializes a DelayItem.
            /// </summary>
            public DelayItem(TaskCompletionSource taskCompletionSource, CancellationTokenRegistration? cancellationTokenRegistration)
            {
                this.taskCompletionSource = taskCompletionSource;
                this.cancellationTokenRegistration = cancellationTokenRegistration;
            }

            /// <summary>
            /// Completes the delay and disposes the attached token registration.
            /// </summary>
            public void Complete()
            {
                // Disposing the registration on completion stops a later cancellation of the token
                // from touching an item that has already finished.
                cancellationTokenRegistration?.Dispose();
                taskCompletionSource.TrySetResult();
            }

            /// <summary>
            /// Cancels the delay.
            /// </summary>
            public void Cancel()
            {
                cancellationTokenRegistration?.Dispose();
                taskCompletionSource.TrySetCanceled();
            }
        }

        /// <summary>
        /// Delay for the given TimeSpan. The passed token could be used to cancel the wait.
        /// </summary>
        /// <remarks>
        /// For cancellation you should not reuse the CancellationToken for delays.
        /// The actual time a delay waits may be less than the given TimeSpan.
        /// The actual time may be incremented by stuff like delayTimerGranularitySec or timings may be inexact in general.
        /// Adding a delay with a zero or a negative value results in an immediate delay result.
        /// </remarks>
        public Task Delay(TimeSpan delay, CancellationToken cancellationToken)
        {
            TaskCompletionSource taskCompletionSource = new TaskCompletionSource();

            if (cancellationToken.CanBeCanceled)
            {
                DelayItemCancelContext delayItemCancelContext = new DelayItemCancelContext(delayTimer);
                // If the token is already cancelled, Register runs the callback synchronously on
                // this thread before returning; DelayItem is still null then, so Cancel does
                // nothing.
                CancellationTokenRegistration cancellationTokenRegistration = cancellationToken.Register(delayItemCanceler =>
                {
                    // Think twice before removing the lock around Cancel().
                    // Without it, the DelayItemCancelContext could be accessed concurrently while the DelayItem is being created.
                    // The DelayItemCancelContext is created before the delayItem to allow the delayItem to follow the RAII pattern.
                    // We lock when creating the delayItem and while Canceling
                    lock (delayItemCanceler)
                    {
                        ((DelayItemCancelContext)delayItemCanceler).Cancel();
                    }
                }, delayItemCancelContext); // the state argument keeps the lambda non-capturing and avoids a closure allocation
                // Holding the same lock the callback takes means a cancellation arriving now waits
                // until DelayItem is set and added to the timer, so it always finds an item to
                // remove.
                lock (delayItemCancelContext)
                {
                    // Re-checked under the lock because the token may have been cancelled between
                    // Register and here; the callback then ran while DelayItem was still null and
                    // did nothing, so this branch must cancel the task itself.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        delayItemCancelContext.DelayItem = new DelayItem(taskCompletionSource, cancellationTokenRegistration);
                        // A delay is truncated to whole milliseconds and cast to int, so 1.9 ms
                        // becomes 1 and spans beyond int.MaxValue milliseconds overflow the cast.
                        delayTimer.AddItem(delayItemCancelContext.DelayItem, (int)delay.TotalMilliseconds);
                    }
                    else
                    {
                        taskCompletionSource.TrySetCanceled();
                        cancellationTokenRegistration.Dispose();
                    }
                }
            }
            else
            {
                // Without a cancellable token there is nothing to race with, so the item goes
                // straight to the timer with no registration.
                delayTimer.AddItem(new DelayItem(taskCompletionSource, null), (int)delay.TotalMilliseconds);
            }

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Disposes the underlying resources.
        /// </summary>
        public void Dispose()
        {
            // Only the timer is disposed; pending tasks are neither completed nor cancelled here.
            delayTimer.Dispose();
        }
    }
}
