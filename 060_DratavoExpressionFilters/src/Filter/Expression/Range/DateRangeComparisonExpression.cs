using System;

using Dratavo.ExpressionFilters.Core.Timestamp;
using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Range
{
    /// <summary>
    /// Represents a range date comparison.
    /// </summary>
    public sealed class DateRangeComparisonExpression : RangeExpression<Timestamp>
    {
        /// <summary>
        /// Both bounds are required, though either may be relative rather than exact.
        /// </summary>
        public DateRangeComparisonExpression(String operand, ComparisonOperators filterComparisonOperator, Timestamp minimal, Timestamp maximum) : base(operand, filterComparisonOperator, minimal, maximum)
        {
            if (minimal == null)
            {
                throw new ArgumentNullException(nameof(minimal));
            }

            if (maximum == null)
            {
                throw new ArgumentNullException(nameof(maximum));
            }

            // The ordering check runs only when both bounds are exact; a relative bound is
            // resolved only when the comparison runs.
            if (minimal.Exact == null || maximum.Exact == null)
            {
                // We don't need to perform the check since the given range could be relative and thus calculated when
                // the actual comparison happens.

                return;
            }

            // Equal exact bounds are allowed; only a minimum later than the maximum is rejected.
            if (minimal.Exact > maximum.Exact)
            {
                throw new ArgumentException($"Invalid range for date range comparison - '{minimal}' - '{maximum}'.");
            }
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.DateRange(this);
        }
    }
}
