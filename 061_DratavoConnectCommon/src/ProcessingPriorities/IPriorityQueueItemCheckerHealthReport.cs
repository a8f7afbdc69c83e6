/*
 * Turns one queued item of type T into a health-report description.
 */
using Dratavo.Connect.Common.HealthCheck;

namespace Dratavo.Connect.Common.ProcessingPriorities
{
    public interface IPriorityQueueItemCheckerHealthReport<T>
    {
        public PriorityQueueItemHealthReport CheckItem(T Item);
    }

}
