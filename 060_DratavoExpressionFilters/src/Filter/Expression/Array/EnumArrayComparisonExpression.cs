/*
 * Enum values are held as long, the same value type as LongArrayComparisonExpression, but dispatch
 * goes to EnumArrayComparison so the two stay apart.
 */
using System.Collections.Immutable;

using ComparisonOperators = Dratavo.ExpressionFilters.Filter.Operators.ComparisonOperators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Array
{
    public sealed class EnumArrayComparisonExpression : ArrayComparisonExpression<long>
    {
        public EnumArrayComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, IImmutableSet<long> values)
            : base(operand, filterComparisonOperator, values)
        {
        }

        /// <summary>
        /// A null visitor throws ArgumentNullException before dispatch.
        /// </summary>
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }
            return visitor.EnumArrayComparison(this);
        }
    }
}
