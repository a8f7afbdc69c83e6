/*
 * A three-way verdict on an action, and a checker that returns it for an action, a device set, a
 * device-type-to-group map and optional inputs.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    public enum ActionAllowance
    {
        Allowed,
        NotAllowed,
        NotAccessible
    }

    public interface IActionChecker
    {
        ActionAllowance IsActionAllowed(string actionId,
            IReadOnlyCollection<int> deviceIds,
            Dictionary<int, List<int>> deviceTypeIdToGroupIds,
            IReadOnlyDictionary<string, ActionInput> actionInputs = null);
    }
}
