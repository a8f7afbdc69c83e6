/*
 * Decides whether an action may run on the given devices and device type groups, answering
 * allowed, not allowed or not accessible.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2
{
    public enum ActionAllowance
    {
        Allowed,
        NotAllowed,
        NotAccessible
    };

    public interface IActionChecker
    {
        ActionAllowance IsActionAllowed(string actionId, IReadOnlyCollection<int> deviceIds, Dictionary<int, List<int>> deviceTypeIdToGroupIds, IReadOnlyDictionary<string, ActionInput> actionInputs = null);
    }
}
