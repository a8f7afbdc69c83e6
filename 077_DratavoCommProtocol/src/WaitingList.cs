using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Tasks waiting for an item that matches their predicate; the first matching waiter gets
    /// the item, a waiter whose timeout expires fails with <see cref="TimeoutException"/>.
    /// </summary>
    internal sealed class WaitingList<T>
    {
        private readonly LinkedList<Waiter> waiters = new LinkedList<Waiter>();

        /// <summary>
        /// Completes waiters on the thread pool instead of inline, so the code awaiting an item never
        /// runs on the thread that offered it.
        /// </summary>
        public bool SetResultAsync { get; set; }

        /// <param name="timeout">Milliseconds; negative waits without limit.</param>
        public Task<T> Add(Func<T, bool> predicate, int timeout)
        {
            var waiter = new Waiter(predicate, SetResultAsync);
            LinkedListNode<Waiter> node;
            lock (waiters)
            {
                node = waiters.AddLast(waiter);
            }
            if (timeout >= 0)
            {
                waiter.Timer = new Timer(_ =>
                {
                    if (Remove(node))
                    {
                        waiter.Completion.TrySetException(new TimeoutException($"No reply within {timeout} ms"));
                    }
                }, null, timeout, Timeout.Infinite);
            }
            return waiter.Completion.Task;
        }

        /// <summary>
        /// Gives the item to the first waiter it matches; false when nobody waits for it.
        /// </summary>
        public bool IsWaiting(T item)
        {
            Waiter match = null;
            lock (waiters)
            {
                for (var node = waiters.First; node != null; node = node.Next)
                {
                    if (node.Value.Predicate(item))
                    {
                        match = node.Value;
                        waiters.Remove(node);
                        break;
                    }
                }
            }
            if (match == null)
            {
                return false;
            }
            match.Timer?.Dispose();
            match.Completion.TrySetResult(item);
            return true;
        }

        /// <summary>
        /// Cancels every waiter.
        /// </summary>
        public void Clear()
        {
            Waiter[] all;
            lock (waiters)
            {
                all = new Waiter[waiters.Count];
                waiters.CopyTo(all, 0);
                waiters.Clear();
            }
            foreach (var waiter in all)
            {
                waiter.Timer?.Dispose();
                waiter.Completion.TrySetCanceled();
            }
        }

        private bool Remove(LinkedListNode<Waiter> node)
        {
            lock (waiters)
            {
                if (node.List == null)
                {
                    return false;
                }
                waiters.Remove(node);
                return true;
            }
        }

        private sealed class Waiter
        {
            public Waiter(Func<T, bool> predicate, bool async)
            {
                Predicate = predicate;
                Completion = new TaskCompletionSource<T>(async ? TaskCreationOptions.RunContinuationsAsynchronously : TaskCreationOptions.None);
            }

            public Func<T, bool> Predicate { get; }
            public TaskCompletionSource<T> Completion { get; }
            public Timer Timer { get; set; }
        }
    }
}
