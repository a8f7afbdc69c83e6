/*
 * Holds a comparison of a named operand against a string value, and Execute routes it to the
 * visitor's StringComparison method, which gives the result.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Represents a string comparison.
    /// </summary>
    public sealed class StringComparisonExpression : ComparisonExpression<String>
    {
        /// <summary>
        /// The base constructor does not check the value, so a null string is stored as it is.
        /// </summary>
        public StringComparisonExpression(String operand, ComparisonOperators filterComparisonOperator, String value) :
            base(
                operand,
                filterComparisonOperator,
                value)
        {
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.StringComparison(this);
        }
    }
}
