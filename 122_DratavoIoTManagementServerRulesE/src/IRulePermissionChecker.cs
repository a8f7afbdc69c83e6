/*
 * Asynchronously prepares an action checker for a given set of devices, device groups and device
 * types.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2
{
    public interface IRulePermissionChecker
    {
        ValueTask<IActionChecker> PreLoadActionChecker(IReadOnlyCollection<int> deviceIds, IReadOnlyCollection<int> deviceGroupIds, IReadOnlyCollection<int> deviceTypeIds);
    }
}
