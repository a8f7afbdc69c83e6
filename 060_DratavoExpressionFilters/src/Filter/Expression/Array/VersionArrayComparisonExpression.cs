/*
 * Array comparison over a set of Version values, either strict or non-strict; the alias keeps
 * Version from resolving to System.Version.
 */
using System.Collections.Immutable;
using Dratavo.ExpressionFilters.Filter.Operators;

using Version = Dratavo.ExpressionFilters.Core.Version.Version;

namespace Dratavo.ExpressionFilters.Filter.Expression.Array
{
    public sealed class VersionArrayComparisonExpression : ArrayComparisonExpression<Version>
    {
        public VersionArrayComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, IImmutableSet<Version> values)
            : base(operand, filterComparisonOperator, values)
        {
        }

        /// <summary>
        /// A null visitor throws; otherwise the result of the visitor's VersionArrayComparison is
        /// returned.
        /// </summary>
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }
            return visitor.VersionArrayComparison(this);
        }
    }
}
