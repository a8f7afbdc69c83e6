using Dratavo.IoT.Common.HealthCheck;

namespace Dratavo.IoT.Common.ProcessingPriorities
{
    public interface IPriorityQueueItemCheckerHealthReport<T>
    {
        public PriorityQueueItemHealthReport CheckItem(T Item);
    }

}
