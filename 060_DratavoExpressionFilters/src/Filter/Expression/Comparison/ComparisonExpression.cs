using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Base abstract class for comparison expressions.
    /// </summary>
    public abstract class ComparisonExpression<T> : IFilterExpression
    {
        /// <inheritdoc />
        public abstract TResult Execute<TResult>(IExpressionVisitor<TResult> visitor);

        /// <summary>
        /// Initiates an instance of a comparison expression.
        /// </summary>
        /// <param name="operand">Operand to check.</param>
        /// <param name="filterComparisonOperator"><see cref="ComparisonOperators"/>.</param>
        /// <param name="value">Value to check against.</param>
        protected ComparisonExpression(String operand, ComparisonOperators filterComparisonOperator, T value)
        {
            // The operand and operator are validated here for every comparison type; the value is
            // never checked.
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

            Operand = operand;
            FilterComparisonOperator = filterComparisonOperator;
            // The value is stored as given, so a reference-typed value can be null.
            Value = value;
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
        /// Value to compare the column to.
        /// </summary>
        public T Value { get; }
    }
}
