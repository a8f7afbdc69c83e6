using System.Collections.Generic;

using Dratavo.IoT.ManagementServer.Rules.Context.Actions;
using Dratavo.IoT.ManagementServer.Rules.Context.Selections;
using Dratavo.IoT.RuleEngine.RuleContext;

namespace Dratavo.IoT.ManagementServer.Rules.Context
{
    /// <summary>
    /// Rule context for the rules managed by the management plane.
    /// </summary>
    public class ManagementRuleContext : RuleContext, IManagementRuleContext
    {
        /// <summary>
        /// Selection contexts in a form of expressions.
        /// </summary>
        public IEnumerable<ISelectionContext> SelectionContexts { get; }

        /// <summary>
        /// Action contexts in a form of expressions.
        /// </summary>
        public IEnumerable<IBaseActionContext> ActionContexts { get; }

        /// <summary>
        /// Rule context representation of the rule managed by the management plane.
        /// </summary>
        /// <param name="selectionContexts"> Selection contexts in a form of expressions. </param>
        /// <param name="conditionContext"> Condition context in a form of expressions, events or selections. </param>
        /// <param name="actionContexts"> Action contexts in a form of expressions. </param>
        /// <param name="isTransitionRule">True if it is a transition rule. </param>
        public ManagementRuleContext(IEnumerable<ISelectionContext> selectionContexts, IConditionContext conditionContext, IEnumerable<IBaseActionContext> actionContexts, bool isTransitionRule) : base(conditionContext, isTransitionRule)
        {
            // Both sequences are stored as passed, without copying or enumerating. A lazy sequence
            // is therefore evaluated each time a consumer enumerates it, so callers should pass
            // materialized collections. The base constructor has already stored the condition
            // context and the transition flag by this point.
            SelectionContexts = selectionContexts;
            ActionContexts = actionContexts;
        }
    }
}
