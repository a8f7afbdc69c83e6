using System.Linq;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.ProcessingPriorities;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Provides functionality to check the health of an item within an action queue container.
    /// </summary>
    public class ActionQueueContainerChecker : IPriorityQueueItemCheckerHealthReport<ActionQueueContainer>
    {
        /// <summary>
        /// Checks the health state of the item in a priority queue and returns a detailed health report.
        /// </summary>
        /// <param name="item">
        /// The item to be checked, which may be null.
        /// </param>
        /// <returns>
        /// A <see cref="PriorityQueueItemHealthReport"/> object containing detailed information about
        /// the item's health status, including item name, priority, associated IDs, callback ID,
        /// general and resource capacities, container state, associated resource ID,
        /// required resource capacity, and failure description.
        /// </returns>
        public PriorityQueueItemHealthReport CheckItem(ActionQueueContainer? item)
        {
            // Caps the list copied into the report so a request with many associated ids keeps the
            // report small.
            const int associatedIdsMaxCount = 10;

            // Every field is null-propagated, so a null item yields a report with all fields null
            // rather than throwing.
            return new PriorityQueueItemHealthReport
            {
                ItemName = item?.ActionRequest?.RequestId,
                Priority = item?.Priority.ToString(),
                AssociatedIds = item?.ActionRequest?.AssociatedIds?.Take(associatedIdsMaxCount).ToList(),
                CallbackId = item?.ActionRequest?.Callback?.CallbackId,
                RequiredGeneralCapacity = item?.RequiredCapacity,
                AssociatedResourceId = item?.ActionRequest?.AssociatedResourceId.ToString(),
                RequiredResourceCapacity = item?.ResourceBasedConsumption?.RequiredCapacity,
                ContainerState = item?.State.ToString(),
                FailureDescription = item?.FailureDescription
            };
        }
    }
}
