using Dratavo.IoT.Common.ResourceManagement;
using Dratavo.IoT.TransactionEngine.Communication;
namespace Dratavo.IoT.ManagementServer.Services.ResourceManagement;

/// <summary>
/// Holds resource conditions by origin and exposes snapshots of current consumption.
/// </summary>
public interface IResourceMonitor : IResourceTracker
{
    /// <summary>
    /// Removes conditions by origin; the plural overloads apply the same operation to each origin
    /// or condition in the sequence.
    /// </summary>
    void CleanCondition(ResourceConditionOrigins origin);
    void CleanConditions(IEnumerable<ResourceConditionOrigins> origins);
    void SetCondition(IResourceCondition condition);
    void SetConditions(IEnumerable<IResourceCondition> conditions);

    /// <summary>
    /// Returns an IResourcesState view of consumption, indexed by resource type.
    /// </summary>
    IResourcesState GetSnapshot();

    /// <summary>
    /// Consumes resources (ResourceTypeIds.MessageQueueCapacity and ResourceTypeIds.MessageMemoryUsage) for incoming queue message if required:
    /// - incoming message type is ActionResponse
    /// - ActionResponse has no corresponding IncomingWorkerQueueId in tracking dictionary, otherwise resources were already consumed against this queue Id
    /// </summary>
    /// <param name="incomingMessage">Incoming queue message.</param>
    void ConsumeResourcesForMsIncomingQueueMessageIfRequired(IncomingManagementServerMessage incomingMessage);

    /// <summary>
    /// Returns a text summary of every registered condition's state, for diagnostics.
    /// </summary>
    string AllConditionsState();
}
