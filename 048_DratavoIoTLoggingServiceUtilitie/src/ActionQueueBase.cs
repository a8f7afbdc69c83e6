/*
 * Accepts items from any thread and passes each, in arrival order, to the subclass's Executor on
 * one background task that the constructor starts. Dispose stops new items from being accepted;
 * the worker drains what is already queued, then exits.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Dratavo.IoT.LoggingService.Utilities
{
    public abstract class ActionQueueBase<T> : IDisposable
    {
        private readonly BlockingCollection<T> blockingCollection = new BlockingCollection<T>();

        protected ActionQueueBase()
        {
            Task.Factory.StartNew(() =>
            {
                while (!blockingCollection.IsCompleted)
                {
                    try
                    {
                        // A timeout of -1 waits indefinitely. After Dispose, an empty queue makes
                        // TryTake return false, which ends the loop.
                        if (blockingCollection.TryTake(out var result, -1))
                        {
                            Executor(result);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        public void Append(T item)
        {
            if (blockingCollection.IsAddingCompleted)
            {
                return;
            }

            blockingCollection.Add(item);
        }

        protected abstract void Executor(T item);

        public void Dispose()
        {
            blockingCollection.CompleteAdding();
            GC.SuppressFinalize(this);
        }
    };
};
