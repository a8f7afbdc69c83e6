using System;

namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions
{
    /// <summary>
    /// Represents an expression object that can be resolved to a TernaryLogic value.
    /// </summary>
	public interface IExpression
    {
        /// <summary>
        /// Raised after a value beneath this expression is updated; read the new result with
        /// Evaluate.
        /// </summary>
        event EventHandler ExpressionUpdated;
        Logic.TernaryLogic Evaluate();
    }
}
