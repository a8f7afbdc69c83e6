/*
 * Gives queues one place to reach shared tools: the telemetry hub, the queue synchronization
 * context, the result tracker, the resource monitor and the container expiration logic.
 */
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public interface IQueuesToolsLocator
    {
        ActionSchedulerTeleHub TeleHub { get; }
        QueuesSynchronizationContext QueuesSyncContext { get; }
        IActionResultTracker ActionResultTracker { get; }
        IResourceMonitor ResourceMonitor { get; }
        IContainerExpirationLogic ContainerExpirationLogic { get; }
    }
}
