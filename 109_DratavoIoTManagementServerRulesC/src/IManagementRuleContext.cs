using System.Collections.Generic;

using Dratavo.IoT.ManagementServer.Rules.Context.Actions;
using Dratavo.IoT.ManagementServer.Rules.Context.Selections;
using Dratavo.IoT.RuleEngine.RuleContext;

namespace Dratavo.IoT.ManagementServer.Rules.Context
{
    /// <summary>
    /// Interface for rule context for the rules managed by the management plane.
    /// </summary>
    public interface IManagementRuleContext : IRuleContext
    {
        /// <summary>
        /// Selection contexts in a form of expressions.
        /// </summary>
        IEnumerable<ISelectionContext> SelectionContexts { get; }

        /// <summary>
        /// Action contexts in a form of expressions.
        /// </summary>
        IEnumerable<IBaseActionContext> ActionContexts { get; }
    }
}
