/*
 * Holds a comparison of a named operand against a byte value, and Execute double-dispatches to the
 * visitor's ByteComparison method, which produces the result.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Represents a byte comparison.
    /// </summary>
    public sealed class ByteComparisonExpression : ComparisonExpression<Byte>
    {
        public ByteComparisonExpression(String operand, ComparisonOperators filterComparisonOperator, Byte value) :
            base(operand, filterComparisonOperator, value)
        {
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            // A null visitor fails here with ArgumentNullException rather than with a
            // NullReferenceException on the call below.
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.ByteComparison(this);
        }
    }
}
