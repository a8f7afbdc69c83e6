namespace Dratavo.Connect.Common;

/// <summary>
///     A fire-and-forget queue that processes items through registered event handlers.
/// </summary>
/// <typeparam name="T">The type of items processed from the queue.</typeparam>
public class AsyncBroadcastQueue<T> : IAsyncDisposable
{
    private readonly int queueLimit;
    private readonly TimeSpan? itemHandlerTimeout;
    private readonly LinkedList<T> queue = new();
    /// <summary>
    /// Maps each queued item to its node so a duplicate can be found and unlinked without a scan.
    /// It is null when no comparer is given.
    /// </summary>
    private readonly Dictionary<T, LinkedListNode<T>>? duplicationChecker;

    private Task? processingTask;
    private bool isProcessing;
    private bool isCancellationRequested;

    /// <summary>
    ///     Initializes a new instance of the <see cref="AsyncBroadcastQueue{T}"/> class.
    /// </summary>
    /// <param name="queueLimit">Maximum number of items the queue can hold.</param>
    /// <param name="duplicateItemEqualityComparer">If not null the queue will not allow enqueuing duplicate items.</param>
    /// <param name="itemHandlerTimeout">
    ///     If not null the queue will not wait for the handler to complete if it is taking longer than this value.
    ///     The handler is wrapped in a <see cref="Task.WhenAny(Task, Task)"/> with a delay matching this value.
    /// </param>
    public AsyncBroadcastQueue(
        int queueLimit,
        IEqualityComparer<T>? duplicateItemEqualityComparer,
        TimeSpan? itemHandlerTimeout = null)
    {
        this.queueLimit = queueLimit;
        this.itemHandlerTimeout = itemHandlerTimeout;

        if (duplicateItemEqualityComparer is not null)
        {
            duplicationChecker = new Dictionary<T, LinkedListNode<T>>(duplicateItemEqualityComparer);
        }
    }

    /// <summary>
    ///     Event fired when a new item is processed from the queue.
    /// </summary>
    public event Func<T, ValueTask>? OnNextItem;

    /// <summary>
    ///     Event fired when an exception occurs within <see cref="OnNextItem"/>.
    /// </summary>
    public event Action<T, Exception>? OnHandlerException;

    /// <summary>
    ///     Gets the number of items currently in the queue.
    /// </summary>
    public int Count
    {
        get
        {
            // Every field is read and written only under this lock.
            lock (queue)
            {
                return queue.Count;
            }
        }
    }

    /// <summary>
    ///     Gets a value indicating whether a completion has been requested on the queue.
    /// </summary>
    public bool IsCancellationRequested
    {
        get
        {
            lock (queue)
            {
                return isCancellationRequested;
            }
        }
    }

    /// <summary>
    ///     Adds an item to the queue without returning a result.
    /// </summary>
    /// <param name="item">Item to add to the queue.</param>
    /// <param name="replaceDelegate">Only used when a duplicate comparer has been provided. See <see cref="ReplaceDelegate{T}"/>.</param>
    /// <returns>True if the item was successfully enqueued, false otherwise.</returns>
    public bool TryEnqueue(T item, ReplaceDelegate<T>? replaceDelegate = null)
    {
        return TryEnqueue(item, out _, replaceDelegate);
    }

    /// <summary>
    ///     Adds an item to the queue and provides a detailed result.
    /// </summary>
    /// <param name="item">Item to add to the queue.</param>
    /// <param name="result">Result of the enqueue operation <see cref="EnqueueResult"/>.</param>
    /// <param name="replaceDelegate">Only used when a duplicate comparer has been provided. See <see cref="ReplaceDelegate{T}"/>.</param>
    /// <returns>True if the item was successfully enqueued, false otherwise.</returns>
    public bool TryEnqueue(T item, out EnqueueResult result, ReplaceDelegate<T>? replaceDelegate = null)
    {
        // Checked without the lock. Without subscribers an item would be dequeued with nobody to
        // receive it.
        if (OnNextItem is null)
        {
            result = EnqueueResult.NoSubscribers;
            return false;
        }

        lock (queue)
        {
            if (isCancellationRequested)
            {
                result = EnqueueResult.CancellationRequested;
                return false;
            }

            // This check runs before the duplicate lookup, so at the limit even a replacing
            // enqueue gets QueueFull. A limit of 0 or less rejects every item.
            if (queue.Count >= queueLimit)
            {
                result = EnqueueResult.QueueFull;
                return false;
            }

            var replaced = false;
            // A duplicate's node is removed and the new or merged item goes to the tail, so the
            // item loses its old place. Count stays the same.
            if (duplicationChecker is not null && duplicationChecker.Remove(item, out var existingNode))
            {
                // If the delegate returns false, the new item wins. For example, existing 3 and
                // new 5 with a delegate that outputs 8 and returns true queues 8.
                if (replaceDelegate is not null && replaceDelegate(existingNode.Value, item, out var resultItem))
                {
                    item = resultItem;
                }

                queue.Remove(existingNode);
                replaced = true;
            }

            // Safe to allocate a node here because we know we're not at the queue limit.
            // If the queue limit were 0 then we wouldn't even get here,
            // so we know things are in a good state and the queue will not be empty for this item.
            var node = queue.AddLast(item);
            duplicationChecker?.Add(item, node);

            // Monitor locks are re-entrant and ProcessQueueAsync sets isProcessing before its
            // first await, so a second enqueue during the same lock never starts a second loop.
            if (!isProcessing)
            {
                processingTask = ProcessQueueAsync();
            }

            result = replaced ? EnqueueResult.ReplacedDuplicateItem : EnqueueResult.AddedNewItem;
            return true;
        }
    }

    /// <summary>
    ///     Indicates that no new items will be accepted and waits for the existing queue to be processed.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token to stop waiting for the queue to drain.</param>
    /// <returns>A task that will complete when the drain is completed.</returns>
    public async ValueTask CompleteAndJoinAsync(CancellationToken cancellationToken = default)
    {
        Task? task;
        lock (queue)
        {
            isCancellationRequested = true;
            task = processingTask;
        }

        if (task is not null)
        {
            // Cancelling only stops this wait; processing continues.
            await task.WaitAsync(cancellationToken);
        }
    }

    /// <summary>
    ///     Waits for the queue to be processed at this moment.
    ///     Subsequent queue items enqueued after this call will not block.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token to stop waiting for the queue to drain.</param>
    /// <returns>A task that will complete when the drain is completed.</returns>
    public async ValueTask JoinCurrentQueueAsync(CancellationToken cancellationToken = default)
    {
        Task? task;
        lock (queue)
        {
            task = processingTask;
        }

        if (task is not null)
        {
            await task.WaitAsync(cancellationToken);
        }
    }

    /// <summary>
    ///     Removes all pending items from the queue and stops accepting new ones.
    /// </summary>
    /// <returns>A completed task.</returns>
    public ValueTask DisposeAsync()
    {
        lock (queue)
        {
            isCancellationRequested = true;
            // Pending items are dropped without being handled. A handler already running is not
            // awaited, and the loop stops at its next empty check.
            queue.Clear();
            duplicationChecker?.Clear();
        }

        return ValueTask.CompletedTask;
    }

    private void FireHandlerException(T item, Exception ex)
    {
        // A local copy keeps a concurrent unsubscribe from clearing the event between the null
        // check and the call.
        var handler = OnHandlerException;
        if (handler is not null)
        {
            // Exceptions from the exception handler are swallowed so the loop goes on to the next
            // handler and item.
            try
            {
                handler(item, ex);
            }
            catch
            {
                /* this space intentionally left blank */
            }
        }
    }

    private async Task ProcessQueueAsync()
    {
        lock (queue)
        {
            if (isProcessing)
            {
                return;
            }

            isProcessing = true;
        }

        // Handlers then run after TryEnqueue has returned and released the lock, not on the
        // enqueuing call.
        await Task.Yield();

        while (true)
        {
            T item;
            lock (queue)
            {
                if (queue.Count < 1) // Need to use count here instead of isCancellationRequested as that is orthogonal to the actual queue length.
                {
                    // Reset under the same lock TryEnqueue uses, so an item added right after the
                    // empty check starts a new loop and is never stranded.
                    isProcessing = false;
                    processingTask = null;
                    return;
                }

                item = queue.First!.Value;
                queue.RemoveFirst();
                // Dropped from the duplicate map before handling, so an equal item enqueued
                // meanwhile is added as new.
                duplicationChecker?.Remove(item);
            }

            var handler = OnNextItem;

            if (handler is not null)
            {
                // Each subscriber is invoked on its own, one after another, so one that throws or
                // times out does not skip the rest.
                var handlers = handler.GetInvocationList().OfType<Func<T, ValueTask>>();
                foreach (var deleg in handlers)
                {
                    // A timeout that is null, zero or negative waits for each handler without
                    // limit.
                    if (itemHandlerTimeout is not null && itemHandlerTimeout.Value > TimeSpan.Zero)
                    {
                        // Start the handler so we can wait, but the total execution time is controlled by `Task.WhenAny`.
                        // Also, we must start the task, by calling `deleg()`.
                        // Just because we don't await it directly doesn't mean we don't have to send off the operation...
                        Task handlerTask;
                        try
                        {
                            handlerTask = deleg(item).AsTask();
                        }
                        catch (Exception ex)
                        {
                            FireHandlerException(item, ex);
                            continue;
                        }

                        using var cts = new CancellationTokenSource(itemHandlerTimeout.Value);

                        var timeoutTask = Task.Delay(itemHandlerTimeout.Value, cts.Token);
                        var resultTask = await Task.WhenAny(handlerTask, timeoutTask);
                        if (resultTask == timeoutTask)
                        {
                            // Only throw the task timeout exception if the task timed out, not auto-cancelled.
                            // This way, if the actual task throws a cancellation exception it isn't confused with a task-timeout.
                            var exception = new TimeoutException($"Item handler timeout exceeded: {itemHandlerTimeout.Value.TotalMilliseconds}ms.");
                            // The timed-out handler keeps running unobserved and the next handler
                            // starts. A later failure of that handler is never reported.
                            FireHandlerException(item, exception);
                            continue;
                        }

                        // Stops the pending delay's timer once the handler has won the race.
                        cts.Cancel();

                        try
                        {
                            // The task has already completed. Awaiting it only surfaces its
                            // exception.
                            await handlerTask;
                        }
                        catch (Exception ex)
                        {
                            FireHandlerException(item, ex);
                        }
                    }
                    else
                    {
                        try
                        {
                            await deleg(item);
                        }
                        catch (Exception ex)
                        {
                            FireHandlerException(item, ex);
                        }
                    }
                }
            }
        }
    }
}
