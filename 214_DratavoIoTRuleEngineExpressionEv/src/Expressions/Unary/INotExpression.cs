namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Unary
{
    /// <summary>
    /// Represents a negated Expression.
    /// </summary>
    public interface INotExpression : IExpression
    {
        /// <summary>
        /// The base expression. This expression's value is inverted (ie, TRUE becomes FALSE, etc).
        /// </summary>
        IExpression Expression { get; }
    }
}
