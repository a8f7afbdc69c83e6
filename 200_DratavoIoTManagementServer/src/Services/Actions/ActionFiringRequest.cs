using Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.IoT.ManagementServer.Services.Actions
{
    /// <summary>
    /// Contains all required information for scheduling and firing actions
    /// </summary>
    /// <param name="Action">An action to fire</param>
    /// <param name="ActionResultCallback">Called on action result (progress, completion, failure)</param>
    /// <param name="IdTracker">Tracks the list of devices that should receive this action</param>
    internal readonly record struct ActionFiringRequest(
        ProtocolDefinitions.Models.Actions.Action Action,
        ActionResultCallback ActionResultCallback,
        IDeviceIdTracker IdTracker
    );
}
