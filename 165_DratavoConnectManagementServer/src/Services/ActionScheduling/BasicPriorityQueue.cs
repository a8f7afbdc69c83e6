using Dratavo.Connect.Common.ProcessingPriorities;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Class <c>BasicPriorityQueue</c> represents a thread not safe priority queue which
    /// provides more convenient way to use peek/enqueue operations. In some cases peeked queue items
    /// should not be queried, eg. the item data was not obtained from the database.
    /// </summary>
    /// <remarks>
    /// The members of this class are not thread safe so it should be
    /// ensured by a caller that trying to dequeue an element that was obtained with a peek operation,
    /// another dequeue operation won't be called.
    /// </remarks>
    internal class BasicPriorityQueue : PriorityQueueThreadNotSafe<ActionQueueContainer>
    {
        /// <summary>
        /// Skips the items whose processing cannot be started and returns the first one that can,
        /// so a caller never receives an item it is not allowed to process.
        /// </summary>
        public override bool TryPeek(out PriorityQueueItem<ActionQueueContainer> resultItem)
        {
            while (base.TryPeek(out resultItem))
            {
                if (resultItem.Item.TryStartProcessing())
                {
                    return true;
                }

                // Removes the rejected head item. Otherwise the loop would peek the same item
                // forever.
                Dequeue(resultItem.Priority);
            }
            // The queue is empty or every item was rejected. All rejected items have been removed
            // by this point.
            resultItem = default;
            return false;
        }
    }
}
