/*
 * Holds a comparison of a named operand against an Int64 value, and Execute routes it to the
 * visitor's LongComparison method, which gives the result.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Represents a long comparison.
    /// </summary>
    public sealed class LongComparisonExpression : ComparisonExpression<Int64>
    {
        /// <inheritdoc />
        public LongComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, Int64 value) : base(operand, filterComparisonOperator, value)
        {
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            // The visitor is rejected before dispatch if it is null.
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            // This goes to LongComparison, which is separate from EnumComparison even though both
            // types wrap an Int64.
            return visitor.LongComparison(this);
        }
    }
}
