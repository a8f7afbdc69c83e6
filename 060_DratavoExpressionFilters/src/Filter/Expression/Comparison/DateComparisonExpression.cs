/*
 * Holds a comparison of a named operand against a Timestamp value and passes itself to the
 * visitor's DateComparison method, leaving evaluation to the visitor.
 */
using System;

using Dratavo.ExpressionFilters.Core.Timestamp;
using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Represents a date comparison.
    /// </summary>
    public sealed class DateComparisonExpression : ComparisonExpression<Timestamp>
    {
        /// <summary>
        /// The base constructor checks the operand and the operator, and the Timestamp is stored as
        /// given.
        /// </summary>
        public DateComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, Timestamp value) : base(operand, filterComparisonOperator, value)
        {
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.DateComparison(this);
        }
    }
}
