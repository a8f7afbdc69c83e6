/*
 * A request to fire a protocol action with its result handler; request ids can be added to it
 * through AddRequestIds.
 */
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using System.Collections.Generic;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions;

public interface IActionFiringRequest
{
    ActionResultCallback ResultHandler { get; }

    Action Action { get; }

    void AddRequestIds(IEnumerable<uint> requestIds);
}
