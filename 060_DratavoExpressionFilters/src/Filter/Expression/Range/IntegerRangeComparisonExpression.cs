/*
 * Holds an Int32 range for a named operand and dispatches to the visitor's IntegerRange method.
 * The base constructor checks the operand and the operator first, and this constructor then
 * rejects a minimum above the maximum.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Range
{
    /// <summary>
    /// Represents a range integer comparison.
    /// </summary>
    public sealed class IntegerRangeComparisonExpression : RangeExpression<Int32>
    {
        public IntegerRangeComparisonExpression(String operand, ComparisonOperators filterComparisonOperator, Int32 minimal, Int32 maximum) : base(operand, filterComparisonOperator, minimal, maximum)
        {
            // Bounds are inclusive-equal safe: 10 to 10 passes, while 11 to 10 throws before the
            // expression can be used.
            if (minimal > maximum)
            {
                throw new ArgumentException($"Invalid range for integer range comparison - '{minimal}' - '{maximum}'.");
            }
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.IntegerRange(this);
        }
    }
}
