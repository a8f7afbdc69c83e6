namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Binary
{
    /// <summary>
    /// Represents a binary operator (and, or) and the two expressional values it acts upon.
    /// </summary>
    public abstract class AbstractBinaryExpression : Expression, IBinaryExpression
    {
        /// <summary>
        /// Subscribes to both children. Passing the same expression twice subscribes it twice, so
        /// one update to it raises this event twice.
        /// </summary>
        protected AbstractBinaryExpression(IExpression expression1, IExpression expression2)
        {
            FirstExpression = expression1;
            SecondExpression = expression2;
            expression1.ExpressionUpdated += ExpressionUpdate;
            expression2.ExpressionUpdated += ExpressionUpdate;
        }

        /// <summary>
        /// The first of the two expressions.
        /// </summary>
        public IExpression FirstExpression { get; }

        /// <summary>
        /// The second of the two expressions.
        /// </summary>
        public IExpression SecondExpression { get; }

        /// <inheritdoc />
        public abstract override Logic.TernaryLogic Evaluate();
    }
}
