/*
 * Holds an Int64 range for a named operand and dispatches to the visitor's LongRange method. The
 * base constructor checks the operand and the operator first, and this constructor then rejects a
 * minimum above the maximum.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Range
{
    /// <summary>
    /// Represents a range long comparison.
    /// </summary>
    public sealed class LongRangeComparisonExpression : RangeExpression<Int64>
    {
        public LongRangeComparisonExpression(String operand, ComparisonOperators filterComparisonOperator, Int64 minimal, Int64 maximum) : base(operand, filterComparisonOperator, minimal, maximum)
        {
            // Equal bounds pass, so 0 to 0 is valid, while 1 to 0 throws.
            if (minimal > maximum)
            {
                throw new ArgumentException($"Invalid range for long range comparison - '{minimal}' - '{maximum}'.");
            }
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.LongRange(this);
        }
    }
}
