/*
 * Array comparison over a set of short values; the base constructor checks operand, operator and
 * set.
 */
using System.Collections.Immutable;

using ComparisonOperators = Dratavo.ExpressionFilters.Filter.Operators.ComparisonOperators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Array
{
    public sealed class ShortArrayComparisonExpression : ArrayComparisonExpression<short>
    {
        public ShortArrayComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, IImmutableSet<short> values)
            : base(operand, filterComparisonOperator, values)
        {
        }

        /// <summary>
        /// A null visitor throws; otherwise the result of the visitor's ShortArrayComparison is
        /// returned.
        /// </summary>
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }
            return visitor.ShortArrayComparison(this);
        }
    }
}
