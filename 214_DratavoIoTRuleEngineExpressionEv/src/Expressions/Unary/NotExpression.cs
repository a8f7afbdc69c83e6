using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Logic;

namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Unary
{
    /// <summary>
    /// Represents a negated Expression.
    /// </summary>
    internal class NotExpression : Expression, INotExpression
    {
        /// <summary>
        /// Subscribes to the child so an update below raises this expression's event. The child's
        /// event then keeps a reference to this wrapper.
        /// </summary>
        internal NotExpression(IExpression expression)
        {
            Expression = expression;
            expression.ExpressionUpdated += ExpressionUpdate;
        }

        /// <summary>
        /// The base expression. This expression's value is inverted (ie, TRUE becomes FALSE, etc).
        /// </summary>
        public IExpression Expression { get; }

        /// <inheritdoc />
        public override TernaryLogic Evaluate()
        {
            return TernaryLogicExtensions.Not(Expression.Evaluate());
        }
    }
}
