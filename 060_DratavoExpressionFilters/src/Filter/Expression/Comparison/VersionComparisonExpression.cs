/*
 * Holds a comparison of a named operand against a Core.Version.Version value and dispatches to the
 * visitor's VersionComparison method, which gives the result.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Represents a version comparison.
    /// </summary>
    public sealed class VersionComparisonExpression : ComparisonExpression<Core.Version.Version>
    {
        /// <summary>
        /// The base constructor validates only the operand and the operator, and the Version value
        /// is stored as given.
        /// </summary>
        public VersionComparisonExpression(String operand, ComparisonOperators filterComparisonOperator, Core.Version.Version value) : base(operand, filterComparisonOperator, value)
        {
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VersionComparison(this);
        }
    }
}
