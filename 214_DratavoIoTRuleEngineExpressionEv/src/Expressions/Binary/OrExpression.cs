namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Binary
{
    using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Logic;

    /// <summary>
    /// Represents an OR-expression.
    /// </summary>
    public class OrExpression : AbstractBinaryExpression, IOrExpression
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="expression1">The first component expression.</param>
        /// <param name="expression2">The second component expression.</param>
        internal OrExpression(IExpression expression1, IExpression expression2)
            : base(expression1, expression2)
        {
        }

        /// <summary>
        /// Evaluates the expression returning the result as a <see cref="TernaryLogic" />.
        /// </summary>
        /// <returns>The evaluation result.</returns>
        public override TernaryLogic Evaluate()
        {
            // Both operands are always evaluated, the first before the second, even when the first
            // result alone could decide the outcome, because the second result is computed before
            // Or is called.
            return this.FirstExpression.Evaluate().Or(this.SecondExpression.Evaluate());
        }
    }
}
