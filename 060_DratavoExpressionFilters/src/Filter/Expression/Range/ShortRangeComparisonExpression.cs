/*
 * Holds an Int16 range for a named operand and dispatches to the visitor's ShortRange method. The
 * base constructor checks the operand and the operator first, and this constructor then rejects a
 * minimum above the maximum.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Range
{
    /// <summary>
    /// Represents a range short comparison.
    /// </summary>
    public sealed class ShortRangeComparisonExpression : RangeExpression<Int16>
    {
        public ShortRangeComparisonExpression(String operand, ComparisonOperators filterComparisonOperator, Int16 minimal, Int16 maximum) : base(operand, filterComparisonOperator, minimal, maximum)
        {
            // Equal bounds pass: -3 to -3 is valid, while -2 to -3 throws, because -2 is greater.
            if (minimal > maximum)
            {
                throw new ArgumentException($"Invalid range for short range comparison - '{minimal}' - '{maximum}'.");
            }
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.ShortRange(this);
        }
    }
}
