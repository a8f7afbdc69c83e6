/*
 * Holds a comparison of a named operand against an enumeration held as its Int64 value, and
 * Execute routes it to the visitor's EnumComparison method.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Represents a enumeration comparison.
    /// </summary>
    public sealed class EnumComparisonExpression : ComparisonExpression<Int64>
    {
        /// <summary>
        /// The value arrives already as a number, and this type does no name lookup of its own.
        /// </summary>
        public EnumComparisonExpression(String operand, ComparisonOperators filterComparisonOperator, Int64 value) : base(operand, filterComparisonOperator, value)
        {
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.EnumComparison(this);
        }
    }
}
