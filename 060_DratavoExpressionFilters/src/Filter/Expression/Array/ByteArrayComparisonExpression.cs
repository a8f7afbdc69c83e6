/*
 * Array comparison over a set of byte values; operand, operator and set are validated by the base
 * constructor.
 */
using System.Collections.Immutable;

using ComparisonOperators = Dratavo.ExpressionFilters.Filter.Operators.ComparisonOperators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Array
{
    public sealed class ByteArrayComparisonExpression : ArrayComparisonExpression<byte>
    {
        public ByteArrayComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, IImmutableSet<byte> values)
            : base(operand, filterComparisonOperator, values)
        {
        }

        /// <summary>
        /// A null visitor throws; otherwise the visitor's ByteArrayComparison result is returned.
        /// </summary>
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }
            return visitor.ByteArrayComparison(this);
        }
    }
}
