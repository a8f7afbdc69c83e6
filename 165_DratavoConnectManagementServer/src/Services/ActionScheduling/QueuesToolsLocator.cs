/*
 * Bundles the shared services of the scheduling layer so that one object can be handed to the
 * queue collection: telemetry, the queues synchronization context, the action result tracker, the
 * resource monitor and the container expiration logic. QueuesLayer builds it once, and the private
 * setters keep these references fixed after construction.
 */
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public class QueuesToolsLocator : IQueuesToolsLocator
    {
        /// <summary>
        /// May be null; callers reach it through null-conditional calls, so telemetry is skipped
        /// rather than failing.
        /// </summary>
        public ActionSchedulerTeleHub? TeleHub { get; private set; }
        public QueuesSynchronizationContext QueuesSyncContext { get; private set; }
        public IActionResultTracker ActionResultTracker { get; private set; }
        public IResourceMonitor ResourceMonitor { get; private set; }
        public IContainerExpirationLogic ContainerExpirationLogic { get; private set; }

        public QueuesToolsLocator(
            ActionSchedulerTeleHub? teleHub,
            QueuesSynchronizationContext queuesSyncContext,
            IActionResultTracker actionResultTracker,
            IResourceMonitor resourceMonitor,
            IContainerExpirationLogic containerExpirationLogic
            )
        {
            this.TeleHub = teleHub;
            this.QueuesSyncContext = queuesSyncContext;
            this.ActionResultTracker = actionResultTracker;
            this.ResourceMonitor = resourceMonitor;
            this.ContainerExpirationLogic = containerExpirationLogic;
        }
    }
}
