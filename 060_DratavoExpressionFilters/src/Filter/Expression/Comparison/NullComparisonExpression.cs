/*
 * Describes a check of whether a named operand is null or not null, and carries no comparison
 * value. Unlike the typed comparisons, it implements IFilterExpression directly, validates its own
 * arguments and dispatches to the visitor's NullComparison method.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Represents a nullability comparison.
    /// </summary>
    public sealed class NullComparisonExpression : IFilterExpression
    {
        public NullComparisonExpression(String operand, ComparisonOperators filterComparisonOperator)
        {
            // An operand name that is null, empty or only whitespace is rejected.
            if (String.IsNullOrWhiteSpace(operand))
            {
                throw new ArgumentException("Operand must be specified.", nameof(operand));
            }

            // Only IsNull and IsNotNull pass this check. Any other operator, including Unknown or
            // an undefined number, throws, so a visitor can count on getting one of the two.
            if (filterComparisonOperator != ComparisonOperators.IsNull
                && filterComparisonOperator != ComparisonOperators.IsNotNull)
            {
                throw new ArgumentException(
                    $"Comparison operator type '{filterComparisonOperator}' is not allowed for nullability check.. ",
                    nameof(filterComparisonOperator));
            }

            Operand = operand;
            FilterComparisonOperator = filterComparisonOperator;
        }

        /// <summary>
        /// Column name to compare the value to.
        /// </summary>
        public String Operand { get; }

        /// <summary>
        /// Comparison operator - Must be <see cref="ComparisonOperators.IsNotNull"/> or <see cref="ComparisonOperators.IsNull"/>.
        /// </summary>
        public ComparisonOperators FilterComparisonOperator { get; }

        /// <inheritdoc />
        public TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            // The visitor decides what a null or non-null operand means in its own output.
            return visitor.NullComparison(this);
        }
    }
}
