/*
 * Pairs a protocol action with the callback that receives its result and a device id tracker. The
 * callback alone can be replaced later, and as a struct each copy holds its own callback.
 */
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Actions;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

using IProtocolAction = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

internal struct ActionFiringRequest(IProtocolAction action, ActionResultCallback actionResultCallback, IDeviceIdTracker idTracker)
{
    public IProtocolAction Action { get; } = action;

    public ActionResultCallback ActionResultCallback { get; set; } = actionResultCallback;

    public IDeviceIdTracker IdTracker { get; } = idTracker;
}
