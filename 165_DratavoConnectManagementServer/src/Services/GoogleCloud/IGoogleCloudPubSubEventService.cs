using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using SActions = Dratavo.Connect.ProtocolDefinitions.Models.Actions;

namespace Dratavo.Connect.ManagementServer.Services.GoogleCloud;

/// <summary>
/// Builds Pub/Sub event messages from device data and action arguments, then reports the outcome
/// through the callback.
/// </summary>
public interface IGoogleCloudPubSubEventService
{
    /// <summary>
    /// Assembles and publishes an event message for a single device.
    /// </summary>
    /// <param name="device">The device that is the subject of the action and event</param>
    /// <param name="action">The GoogleCloudPubSub 'Publish event' action that fired and is done processing</param>
    /// <param name="callback">Callback that processes the action and returns action result</param>
    /// <returns>Async task of the action processing handler function that response with confirmation of Actions operation</returns>
    Task AssembleAndPublishEventAsync(IDevice device, SActions.Action action, ActionResultCallback callback);

    /// <summary>
    /// Assembles and publishes using <c>IGoogleCloudPubSubService.PublishAsync()</c> a print event message
    /// for multiple devices, where <c>IGoogleCloudPubSubService</c> is the client for the underlying service.
    /// </summary>
    /// <param name="devices">A set of devices that are the subject of the action and event</param>
    /// <param name="action">The GoogleCloudPubSub 'Publish event' action that fired and is done processing</param>
    /// <param name="callback">Callback that processes the action and returns action result</param>
    /// <returns>Async task of the action processing handler function that response with confirmation of Actions operation</returns>
    Task AssembleAndPublishEventAsync(IEnumerable<IDevice> devices, SActions.Action action, ActionResultCallback callback);

    /// <summary>
    /// For robot IoT event
    /// </summary>
    /// <param name="device">The IDevice object associated with the request</param>
    /// <param name="eventType">The event type: for now, only 'health-event'</param>
    /// <param name="actionArgs">The action arguments -- service name, customer name, location</param>
    /// <param name="callback">An optional callback function taking in a result string with default argument ''</param>
    Task AssembleAndPublishEventAsync(IDevice device, string eventType, Dictionary<string, string> actionArgs, ActionResultCallback callback);
}
