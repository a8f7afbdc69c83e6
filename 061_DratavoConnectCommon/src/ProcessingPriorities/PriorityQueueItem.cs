/*
 * Pairs an item with its priority as a mutable value type, so assignment copies both fields.
 */
namespace Dratavo.Connect.Common.ProcessingPriorities
{
    public struct PriorityQueueItem<TItem>
    {
        public TItem Item;
        public Priorities Priority;

        public PriorityQueueItem(TItem item, Priorities priority)
        {
            Item = item;
            Priority = priority;
        }
    }
}
