/*
 * Holds a comparison of a named operand against a Boolean value and dispatches to the visitor's
 * BooleanComparison method, which supplies the result.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Represents a boolean comparison.
    /// </summary>
    public sealed class BooleanComparisonExpression : ComparisonExpression<Boolean>
    {
        /// <summary>
        /// All operand and operator validation happens in the base constructor, and any Boolean
        /// value is accepted.
        /// </summary>
        public BooleanComparisonExpression(String operand, ComparisonOperators filterComparisonOperator, Boolean value) : base(operand, filterComparisonOperator, value)
        {
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.BooleanComparison(this);
        }
    }
}
