namespace Dratavo.Connect.Common;

/// <summary>
/// Only AddedNewItem and ReplacedDuplicateItem leave the item in the queue; the other three mean it was not
/// added.
/// </summary>
public enum EnqueueResult
{
    /// <summary>
    /// Item was successfully added to the queue
    /// </summary>
    AddedNewItem,

    /// <summary>
    /// Item was successfully added to the queue, replacing an existing item with the same sequenceId
    /// </summary>
    ReplacedDuplicateItem,

    /// <summary>
    /// Item was not added because the queue reached its maximum capacity
    /// </summary>
    QueueFull,

    /// <summary>
    /// Item was not added because cancellation was requested
    /// </summary>
    CancellationRequested,

    /// <summary>
    /// Item was not added because there are no active subscribers to the queue
    /// </summary>
    NoSubscribers
}
