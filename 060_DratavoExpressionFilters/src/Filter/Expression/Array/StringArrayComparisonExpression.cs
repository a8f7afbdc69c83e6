/*
 * Array comparison over a set of strings; membership follows the comparer of the set the caller
 * supplies.
 */
using System.Collections.Immutable;

using ComparisonOperators = Dratavo.ExpressionFilters.Filter.Operators.ComparisonOperators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Array
{
    public sealed class StringArrayComparisonExpression : ArrayComparisonExpression<string>
    {
        public StringArrayComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, IImmutableSet<string> values)
            : base(operand, filterComparisonOperator, values)
        {
        }

        /// <summary>
        /// A null visitor throws; otherwise the result of the visitor's StringArrayComparison is
        /// returned.
        /// </summary>
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }
            return visitor.StringArrayComparison(this);
        }
    }
}
