using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Range
{
    /// <summary>
    /// Represents a filter expression checking whether the date variable is within a certain date range.
    /// </summary>
    public sealed class DateWithinComparisonExpression : IFilterExpression
    {
        /// <summary>
        /// Stores a count of range units, for example 3 with a day-like range type.
        /// </summary>
        public DateWithinComparisonExpression (
            String operand,
            ComparisonOperators filterComparisonOperator,
            Int32 count,
            DateRangeTypes rangeType)
        {
            if (String.IsNullOrWhiteSpace(operand))
            {
                throw new ArgumentException("Operand must be specified.");
            }

            if (filterComparisonOperator == ComparisonOperators.Unknown ||
                !Enum.IsDefined(typeof(ComparisonOperators), filterComparisonOperator))
            {
                throw new ArgumentException(
                    $"Comparison operator type '{filterComparisonOperator}' is not defined. ",
                    nameof(filterComparisonOperator));
            }

            // Zero passes this check; only negative counts are rejected, whatever the message
            // says.
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count), $"Date within expression must specified a positive integer as the interval.");
            }

            // The "_" member is rejected like any undefined value, so RangeType always holds a
            // real unit.
            if (rangeType == DateRangeTypes.Unknown || !Enum.IsDefined(typeof(DateRangeTypes), rangeType))
            {
                throw new ArgumentException(
                    $"Date range type '{rangeType}' is not defined. ",
                    nameof(rangeType));
            }

            Operand = operand;
            FilterComparisonOperator = filterComparisonOperator;
            Count = count;
            RangeType = rangeType;
        }

        /// <summary>
        /// Column name to compare the value to.
        /// </summary>
        public String Operand { get; }

        /// <summary>
        /// Comparison operator - <see cref="ComparisonOperators"/>.
        /// </summary>
        public ComparisonOperators FilterComparisonOperator { get; }

        /// <summary>
        /// The integer value representing the interval count.
        /// </summary>
        public Int32 Count { get; }

        /// <summary>
        /// The enum value representing the range.
        /// </summary>
        public DateRangeTypes RangeType { get; }

        /// <inheritdoc />
        public T Execute<T>(IExpressionVisitor<T> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.DateWithin(this);
        }
    }
}
