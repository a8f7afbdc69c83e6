/*
 * Holds a comparison of a named operand against an Int32 value, and Execute routes it to the
 * visitor's IntegerComparison method, which gives the result.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Represents a integer comparison.
    /// </summary>
    public sealed class IntegerComparisonExpression : ComparisonExpression<Int32>
    {
        /// <summary>
        /// Only the base constructor's operand and operator checks apply here, so every Int32 value
        /// is allowed.
        /// </summary>
        public IntegerComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, Int32 value) : base(operand, filterComparisonOperator, value)
        {
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.IntegerComparison(this);
        }
    }
}
