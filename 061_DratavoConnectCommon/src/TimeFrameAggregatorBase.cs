/*
 * Collects requests that arrive within a fixed time window and hands them to the subclass's Run in
 * batches, giving each caller a task that completes with its own result. Enqueue files each
 * argument under its batch in grouper and its pending task in taskCompletions, and the first
 * request after a flush schedules ProcessBatch after aggTimeFrameMs. ProcessBatch takes and clears
 * the batches under the lock, then calls Run outside it, and Run reports each argument through a
 * callback that removes and completes its task. A cancelled token removes and cancels its task
 * early. The grouper lock guards both dictionaries and the scheduling flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common
{
    public abstract class TimeFrameAggregatorBase<TKey, TArg, TRes>
    {
        private readonly int aggTimeFrameMs;
        /// <summary>
        /// Keyed through KeyEquals: requests whose pairs compare equal share one list, stored under
        /// the first request's pair, and become one Run call.
        /// </summary>
        private readonly Dictionary<(TKey, TArg), List<TArg>> grouper;
        /// <summary>
        /// Keyed through KeyArgEquals, which decides what counts as the same pending request; each
        /// entry holds the task and the cancellation registration to dispose when it completes.
        /// </summary>
        private readonly Dictionary<(TKey, TArg), (TaskCompletionSource<TRes>, CancellationTokenRegistration?)> taskCompletions;

        /// <summary>
        /// True from scheduling a flush until ProcessBatch takes the batches, so only one delayed
        /// flush is pending at a time.
        /// </summary>
        private bool isProcessScheduled;

        /// <param name="aggTimeFrameMs">Time delay to delay batched requests for</param>
        protected TimeFrameAggregatorBase(int aggTimeFrameMs)
        {
            this.aggTimeFrameMs = aggTimeFrameMs;
            this.grouper = new (new KeyComparer(this));
            this.taskCompletions = new (new ArgComparer(this));
        }

        protected abstract void Run(TKey action, IReadOnlyList<TArg> devices, Func<TArg, TRes, Exception, bool> callback);

        protected abstract bool KeyEquals((TKey, TArg) x, (TKey, TArg) y);

        protected abstract int KeyGetHashCode((TKey, TArg) obj);

        protected abstract bool KeyArgEquals((TKey, TArg) x, (TKey, TArg) y);

        protected abstract int KeyArgGetHashCode((TKey, TArg) obj);

        /// <param name="key">Type of request</param>
        /// <param name="arg">Request</param>
        /// <param name="cancellation">Optional, Suggested usage is for a cancellation time that matches the aggregated request timeout</param>
        public Task<TRes> Enqueue(TKey key, TArg arg, CancellationToken cancellation)
        {
            // A token that is already cancelled gets a cancelled task, and nothing is queued.
            if (cancellation.IsCancellationRequested)
            {
                return Task.FromCanceled<TRes>(cancellation);
            }

            lock (grouper)
            {
                // A request equal under KeyArgEquals to one still pending shares that task instead
                // of being queued twice.
                if (taskCompletions.TryGetValue((key, arg), out var taskCompletion))
                {
                    return taskCompletion.Item1.Task;
                }

                if (!grouper.TryGetValue((key, arg), out var requests))
                {
                    requests = new List<TArg>();
                    grouper.Add((key, arg), requests);
                }

                requests.Add(arg);

                CancellationTokenRegistration? registration = null;
                if (cancellation.CanBeCanceled)
                {
                    // If the token fires first, OnCancellation removes and cancels this task; the
                    // argument stays in its batch, so Run may still process it and the callback
                    // then finds nothing to complete.
                    registration = cancellation.Register(() => OnCancellation(key, arg, cancellation));
                }

                var tcs = new TaskCompletionSource<TRes>();
                taskCompletions.Add((key, arg), (tcs, registration));

                // Later requests within the window join the pending batches; with 50 ms, requests
                // at 0, 20 and 45 ms all reach the same ProcessBatch call, no earlier than 50 ms
                // after the first.
                if (!isProcessScheduled)
                {
                    isProcessScheduled = true;
                    Task.Delay(aggTimeFrameMs).ContinueWith(_ =>
                    {
                        ProcessBatch();
                    });
                }

                return tcs.Task;
            }
        }

        private void OnCancellation(TKey key, TArg arg, CancellationToken cancellation)
        {
            TaskCompletionSource<TRes> tcs = null;
            CancellationTokenRegistration? registration = null;

            lock (grouper)
            {
                if (taskCompletions.Remove((key, arg), out var taskCompletion))
                {
                    registration = taskCompletion.Item2;
                    tcs = taskCompletion.Item1;
                }
            }

            // Completion and disposal happen after the lock is released, so continuations of the
            // task do not run while it is held.
            tcs?.SetCanceled(cancellation);
            registration?.Dispose();
        }

        private void ProcessBatch()
        {
            List<KeyValuePair<(TKey, TArg), List<TArg>>> batches;
            lock (grouper)
            {
                // Copying and clearing under the lock lets new requests start a fresh batch and
                // schedule the next flush while this one runs.
                batches = grouper.Select(x => x).ToList();
                isProcessScheduled = false;
                grouper.Clear();
            }

            foreach (var batch in batches)
            {
                // Run is called outside the lock. If it throws, the tasks of that batch still
                // pending fail with the exception and the later batches still run.
                try
                {
                    Run(
                        batch.Key.Item1,
                        batch.Value,
                        (arg, result, error) =>
                        {
                            TaskCompletionSource<TRes> tcs = null;
                            CancellationTokenRegistration? registration = null;

                            lock (grouper)
                            {
                                // The task is found from the batch key plus the argument Run
                                // passes back; the callback returns false when that task was
                                // already completed, cancelled or never queued, so Run learns
                                // whether its result was delivered.
                                if (taskCompletions.Remove((batch.Key.Item1, arg), out var taskCompletion))
                                {
                                    registration = taskCompletion.Item2;
                                    tcs = taskCompletion.Item1;
                                }
                            }

                            if (error != null)
                            {
                                tcs?.SetException(error);
                            }
                            else
                            {
                                tcs?.SetResult(result);
                            }

                            registration?.Dispose();
                            return tcs != null;
                        });
                }
                catch (Exception ex)
                {
                    // Only tasks still in taskCompletions are failed; arguments Run already
                    // answered through the callback keep their results.
                    foreach (var arg in batch.Value)
                    {
                        TaskCompletionSource<TRes> tcs = null;
                        CancellationTokenRegistration? registration = null;

                        lock (grouper)
                        {
                            if (taskCompletions.Remove((batch.Key.Item1, arg), out var taskCompletion))
                            {
                                registration = taskCompletion.Item2;
                                tcs = taskCompletion.Item1;
                            }
                        }

                        tcs?.SetException(ex);
                        registration?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Adapts KeyEquals and KeyGetHashCode for grouper, so subclasses decide which requests
        /// share a batch.
        /// </summary>
        private class KeyComparer : IEqualityComparer<(TKey, TArg)>
        {
            private TimeFrameAggregatorBase<TKey, TArg, TRes> host;

            public KeyComparer(TimeFrameAggregatorBase<TKey, TArg, TRes> host)
            {
                this.host = host;
            }

            public bool Equals((TKey, TArg) x, (TKey, TArg) y)
            {
                return host.KeyEquals(x, y);
            }

            public int GetHashCode((TKey, TArg) obj)
            {
                return host.KeyGetHashCode(obj);
            }
        }

        /// <summary>
        /// Adapts KeyArgEquals and KeyArgGetHashCode for taskCompletions, deciding which requests
        /// are the same pending request.
        /// </summary>
        private class ArgComparer : IEqualityComparer<(TKey, TArg)>
        {
            private TimeFrameAggregatorBase<TKey, TArg, TRes> host;

            public ArgComparer(TimeFrameAggregatorBase<TKey, TArg, TRes> host)
            {
                this.host = host;
            }

            public bool Equals((TKey, TArg) x, (TKey, TArg) y)
            {
                return host.KeyArgEquals(x, y);
            }

            public int GetHashCode((TKey, TArg) obj)
            {
                return host.KeyArgGetHashCode(obj);
            }
        }
    }
}
