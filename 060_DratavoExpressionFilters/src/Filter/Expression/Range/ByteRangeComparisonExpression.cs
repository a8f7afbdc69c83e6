/*
 * Holds a byte range for a named operand and dispatches to the visitor's ByteRange method. The
 * base constructor checks the operand and the operator first, and this constructor then makes sure
 * the range is not inverted.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Range
{
    /// <summary>
    /// Represents a range byte comparison.
    /// </summary>
    public sealed class ByteRangeComparisonExpression : RangeExpression<Byte>
    {
        public ByteRangeComparisonExpression(String operand, ComparisonOperators filterComparisonOperator, Byte minimal, Byte maximum) : base(operand, filterComparisonOperator, minimal, maximum)
        {
            // Equal bounds are allowed: a minimum of 5 and a maximum of 5 pass, while a minimum of
            // 6 and a maximum of 5 throw.
            if (minimal > maximum)
            {
                throw new ArgumentException($"Invalid range for byte range comparison - '{minimal}' - '{maximum}'.");
            }
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.ByteRange(this);
        }
    }
}
