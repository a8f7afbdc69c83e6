using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions;

namespace Dratavo.IoT.RuleEngine.Triggers.Expressions
{
    /// <summary>
    /// Fires its rule when a watched condition on device data becomes true.
    /// </summary>
    internal interface IExpressionTrigger : ITrigger
    {
        /// <summary>
        /// Condition this trigger evaluates.
        /// </summary>
        IExpression Expression { get; }

        /// <summary>
        /// Evaluates the expression. Calls the listeners if the trigger evaluates to <c>true</c>
        /// </summary>
        /// <returns><c>true</c> if the source is <c>null</c> i.e. first event; otherwise, <c>false</c> for any subsequent calls to this function</returns>
        bool EvaluateAndTriggerIfTrue();
    }
}
