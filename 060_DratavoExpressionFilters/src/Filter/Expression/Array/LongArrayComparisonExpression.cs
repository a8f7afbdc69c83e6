/*
 * Array comparison over a set of long values; it shares its value type with the enum variant but
 * has its own visitor method.
 */
using System.Collections.Immutable;

using ComparisonOperators = Dratavo.ExpressionFilters.Filter.Operators.ComparisonOperators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Array
{
    public sealed class LongArrayComparisonExpression : ArrayComparisonExpression<long>
    {
        public LongArrayComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, IImmutableSet<long> values)
            : base(operand, filterComparisonOperator, values)
        {
        }

        /// <summary>
        /// A null visitor throws; otherwise LongArrayComparison produces the result.
        /// </summary>
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }
            return visitor.LongArrayComparison(this);
        }
    }
}
