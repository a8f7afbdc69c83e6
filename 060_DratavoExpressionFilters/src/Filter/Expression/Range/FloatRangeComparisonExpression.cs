/*
 * Holds a float range for a named operand and dispatches to the visitor's FloatRange method. The
 * base constructor checks the operand and the operator first, and this constructor then rejects a
 * minimum above the maximum.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Range
{
    /// <summary>
    /// Represents a range float comparison.
    /// </summary>
    public sealed class FloatRangeComparisonExpression : RangeExpression<float>
    {
        public FloatRangeComparisonExpression(String operand, ComparisonOperators filterComparisonOperator, float minimal, float maximum) : base(operand, filterComparisonOperator, minimal, maximum)
        {
            // This uses plain float ordering, so 1.5 to 1.5 passes and 2.0 to 1.0 throws. A NaN
            // bound makes the test false, so it does not throw.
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

            return visitor.FloatRange(this);
        }
    }
}
