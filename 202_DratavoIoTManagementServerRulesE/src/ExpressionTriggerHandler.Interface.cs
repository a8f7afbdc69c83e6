/*
 * Declares the contract for an expression trigger handler: callers subscribe to
 * ExpressionTriggerFired, call Start and Delete around its lifetime, and Evaluate yields a
 * nullable result plus a trigger id.
 */
using Dratavo.IoT.ManagementServer.Rules.Engine.Helpers;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions;
using Dratavo.IoT.RuleEngine.Rule;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Rules.Engine
{
    public delegate void ExpressionTriggerFiringHandler(RuleFiredEventArgs e);

    public interface IExpressionTriggerHandler
    {
        event ExpressionTriggerFiringHandler ExpressionTriggerFired;
        void ResetExpressionDirtyness();
        bool? Evaluate(out string triggerId);
        void Start();
        void Delete();
    }
}
