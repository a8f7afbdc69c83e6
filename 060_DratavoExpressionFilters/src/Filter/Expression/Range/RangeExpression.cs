using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Range
{
    /// <summary>
    /// Base abstract class for range expressions.
    /// </summary>
    /// <typeparam name="T">Type of the range bounds.</typeparam>
    public abstract class RangeExpression<T> : IFilterExpression
    {
        /// <inheritdoc />
        public abstract TResult Execute<TResult>(IExpressionVisitor<TResult> visitor);

        /// <summary>
        /// Initiates an instance of a range comparison expression.
        /// </summary>
        /// <param name="operand">Operand to check.</param>
        /// <param name="filterComparisonOperator"><see cref="ComparisonOperators"/>.</param>
        /// <param name="minimal">Minimum value of range.</param>
        /// <param name="maximum">Maximum value of range.</param>
        protected RangeExpression(String operand, ComparisonOperators filterComparisonOperator, T minimal, T maximum)
        {
            // Checks shared by every range type; the derived classes add the bound-order checks
            // after this runs.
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

            // Bounds are stored unchecked here; null and ordering checks depend on the derived
            // type.
            Operand = operand;
            FilterComparisonOperator = filterComparisonOperator;
            Minimal = minimal;
            Maximum = maximum;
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
        /// Minimum value of the range.
        /// </summary>
        public T Minimal { get; }

        /// <summary>
        /// Maximum value of the range.
        /// </summary>
        public T Maximum { get; }
    }
}
