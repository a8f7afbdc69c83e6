/*
 * Holds a comparison of a named operand against an Int16 value, and Execute routes it to the
 * visitor's ShortComparison method, which gives the result.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Represents a short comparison.
    /// </summary>
    public sealed class ShortComparisonExpression : ComparisonExpression<Int16>
    {
        /// <summary>
        /// Only the base constructor's operand and operator checks apply here, so every Int16 value
        /// is allowed.
        /// </summary>
        public ShortComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, Int16 value) : base(operand, filterComparisonOperator, value)
        {
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.ShortComparison(this);
        }
    }
}
