/*
 * Array comparison over a set of int values; the base constructor checks operand, operator and
 * set.
 */
using System.Collections.Immutable;

using ComparisonOperators = Dratavo.ExpressionFilters.Filter.Operators.ComparisonOperators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Array
{
    public sealed class IntegerArrayComparisonExpression : ArrayComparisonExpression<int>
    {
        public IntegerArrayComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, IImmutableSet<int> values)
            : base(operand, filterComparisonOperator, values)
        {
        }

        /// <summary>
        /// A null visitor throws; otherwise the result of the visitor's IntegerArrayComparison is
        /// returned.
        /// </summary>
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }
            return visitor.IntegerArrayComparison(this);
        }
    }
}
