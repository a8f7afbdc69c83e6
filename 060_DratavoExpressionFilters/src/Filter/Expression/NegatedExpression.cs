using System;

namespace Dratavo.ExpressionFilters.Filter.Expression
{
    /// <summary>
    /// Negated expression - Represents the negation of a expression.
    /// </summary>
    public sealed class NegatedExpression : IFilterExpression
    {
        /// <summary>
        /// A negation needs an expression to negate, so null throws.
        /// </summary>
        public NegatedExpression(IFilterExpression expression)
        {
            Expression = expression ?? throw new ArgumentNullException(nameof(expression));
        }

        /// <summary>
        /// Expression to be negated.
        /// </summary>
        public IFilterExpression Expression { get; }

        /// <inheritdoc />
        public T Execute<T>(IExpressionVisitor<T> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.Negated(this);
        }
    }
}
