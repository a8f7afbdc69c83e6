/*
 * Holds a comparison of a named operand against a float value, and Execute routes it to the
 * visitor's FloatComparison method, which gives the result.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Represents a float comparison.
    /// </summary>
    public sealed class FloatComparisonExpression : ComparisonExpression<float>
    {
        public FloatComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, float value) : base(operand, filterComparisonOperator, value)
        {
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            // The visitor is checked for null before dispatch, in the same way as in the other
            // expression types.
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.FloatComparison(this);
        }
    }
}
