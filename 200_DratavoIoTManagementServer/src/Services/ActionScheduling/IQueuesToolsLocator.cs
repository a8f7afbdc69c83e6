using Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.IoT.ManagementServer.Services.ResourceManagement;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Shared services passed to queues so they need not be injected one by one.
    /// </summary>
    public interface IQueuesToolsLocator
    {
        ActionSchedulerTeleHub TeleHub { get; }

        QueuesSynchronizationContext QueuesSyncContext { get; }

        IActionResultTracker ActionResultTracker { get; }

        IResourceMonitor ResourceMonitor { get; }

        IContainerExpirationLogic ContainerExpirationLogic { get; }
    }
}
