using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    /// <summary>
    /// The interface that is used for preloading RuleAction and ReportCategory permissions. 
    /// The goal is to avoid permission query for every single action in a rule, reducing server load time.
    /// </summary>
    public interface IRulePermissionChecker
    {
        /// <summary>
        /// Loads permissions once up front. The returned checker then answers each action without a
        /// fresh query.
        /// </summary>
        ValueTask<IActionChecker> PreLoadActionChecker(
            IReadOnlyCollection<int> deviceIds,
            IReadOnlyCollection<int> deviceGroupIds,
            IReadOnlyCollection<int> deviceTypeIds,
            IEnumerable<ActionWithInputs> actions);
    }
}
